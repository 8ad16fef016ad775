/*
 * Sends recorded timer results to the web API: string totals go as JSON to SaveTotals, their photo
 * attachments as multipart posts to UploadPhoto, and shots as JSON batches to SaveShots. The two
 * public entry points differ only in how totals are sent, either one request for all of them or
 * one request per total. Both send shots only if the totals step succeeded. Each entry point
 * creates the shared HttpClient and reads settings first, so the private helpers must be reached
 * through them. The id returned by the latest totals post is kept in a field and used to build the
 * results URL after the shots upload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CalroMex.Services;
using CalroMex.ViewModels;
using Xamarin.Forms;

namespace CalroMex.Models
{
    public class ServerUpload
    {
        /// <summary>
        /// Base address that every endpoint path is appended to.
        /// </summary>
        private string apiAddress = Constants.BaseApiAddress;
        private ILogger log = DependencyService.Get<ILogger>();
        private GeneralSettingsViewModel _GeneralSettings;
        public string Url;
        private HttpClient client;
        /// <summary>
        /// Response body of the latest SaveTotals post on this instance. UploadShots appends it to
        /// the results URL, so it keeps an earlier value, or null, when no totals post ran this
        /// time.
        /// </summary>
        private String currentTotalId;
        
        /// <summary>
        /// Returns false for an empty list after sending a NO_ITEMS_FOUND_FOR_UPLOAD alert.
        /// Otherwise it returns true only if the totals step succeeds and, when there are unsent
        /// shots, the shots step succeeds too.
        /// </summary>
        public async Task<bool> UploadAsAGroup(ObservableCollection<TimerItem> Items)
        {
            _GeneralSettings = App.ViewModelLocator.GeneralSettings;
            client = new HttpClient();
            bool result;
            RTDevice device = new RTDevice()
            {
                DeviceID = _GeneralSettings.DeviceIdentifier,
                DeviceType = "Android"
            };
            
            if (Items.Count() == 0)
            {
                MessagingCenter.Send<object, AlertArgs>(this, "NO_ITEMS_FOUND_FOR_UPLOAD", new AlertArgs
                {
                    Title = "No strings found",
                    Message = "No strings were found for upload",
                    Cancel = "OK"
                });
                result = false;
            }
            else
            {
                // The string ids of all totals are sent, including totals already uploaded, while
                // only unsent totals are sent as items.
                var theTotals = Items.Where(i => i.GetType() == typeof(TotalsTimerItem)).ToList();
                var theGuids = new List<Guid>();
                foreach (var total in theTotals)
                {
                    theGuids.Add(total.StringID);
                }

                var theUnUploadedTotals = Items.Where(i => i.GetType() == typeof(TotalsTimerItem) && i.Uploaded == false).Cast<TotalsTimerItem>().ToList();
                // Shots are every non-total item not yet uploaded; UploadShots filters them
                // further by exact type.
                var theShots = Items.Where(i => i.GetType() != typeof(TotalsTimerItem) && i.Uploaded == false).ToList();

                if (theUnUploadedTotals != null)
                {
                    result = await UploadTotalsAsGroup(device, theUnUploadedTotals, theGuids);
                    // On success every total in Items is marked uploaded, not only those just
                    // sent. On failure none change and the shots step below is skipped.
                    foreach (var i in Items)
                    {
                        if (result && i.GetType() == typeof(TotalsTimerItem))
                        {
                            i.Uploaded = true;
                        }
                    }
                }
                else
                {
                    result = true;
                }
                
                if (result)
                {
                    if (theShots.Count > 0)
                    {
                        result = await UploadShots(theShots);
                        // Shots are marked only when every batch succeeded. A failure after some
                        // batches were accepted leaves all shots unmarked, so they are sent again
                        // on the next call.
                        foreach (var i in Items)
                        {
                            if (result && i.GetType() != typeof(TotalsTimerItem))
                            {
                                i.Uploaded = true;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            
            return result;

        }
        /// <summary>
        /// Same flow as UploadAsAGroup, but each unsent total is posted on its own; with no unsent
        /// totals the totals step counts as success.
        /// </summary>
        public async Task<bool> UploadIndividually(ObservableCollection<TimerItem> Items)
        {
            _GeneralSettings = App.ViewModelLocator.GeneralSettings;
            client = new HttpClient();
            bool result = false;
            RTDevice device = new RTDevice()
            {
                DeviceID = _GeneralSettings.DeviceIdentifier,
                DeviceType = "Android"
            };

            if (Items.Count() == 0)
            {
                MessagingCenter.Send<object, AlertArgs>(this, "NO_ITEMS_FOUND_FOR_UPLOAD", new AlertArgs
                {
                    Title = "No strings found",
                    Message = "No strings were found for upload",
                    Cancel = "OK"
                });
                result = false;
            }
            else
            {
                var theUnUploadedTotals = Items.Where(i => i.GetType() == typeof(TotalsTimerItem) && i.Uploaded == false).Cast<TotalsTimerItem>().ToList();
                var theShots = Items.Where(i => i.GetType() != typeof(TotalsTimerItem) && i.Uploaded == false).ToList();
                if (theUnUploadedTotals.Count > 0)
                {
                    result = true;
                    foreach (var t in theUnUploadedTotals)
                    {
                        // Each total records its own outcome, so a total that went through stays
                        // marked even when another fails. result turns false at the first failure,
                        // but the loop still tries the rest.
                        t.Uploaded = await UploadATotal(device, t);
                        result = result && t.Uploaded;
                    }
                    foreach (var i in Items)
                    {
                        if (result && i.GetType() == typeof(TotalsTimerItem))
                        {
                            i.Uploaded = true;
                        }
                    }
                }
                else
                {
                    result = true;
                }

                if (result)
                {
                    if (theShots.Count > 0)
                    {
                        result = await UploadShots(theShots);
                        foreach (var i in Items)
                        {
                            if (result && i.GetType() != typeof(TotalsTimerItem))
                            {
                                i.Uploaded = true;
                            }
                        }
                    }
                    else
                    {
                        result = true;
                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Posts one total with its OtherText as the group name, then uploads each of its
        /// attachments. Returns false if the post or any attachment upload threw.
        /// </summary>
        private async Task<bool> UploadATotal(RTDevice device, TotalsTimerItem theTotal)
        {
            bool succeeded = true;
            Uri absoluteUri = new Uri(apiAddress + "CalteLio/SaveTotals");
            RTInfo info = new RTInfo()
            {
                theHardware = device,
                groupName = theTotal.OtherText
            };
            // A new RTInfo has no items, so this builds a list holding only this total.
            if (info.items == null)
            {
                info.items = new List<TotalsTimerItem> { theTotal };
            }
            StringContent payload = new StringContent(JsonConvert.SerializeObject(info), Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(absoluteUri, payload);
                response.EnsureSuccessStatusCode();
                // The response body becomes the current total id used later for the results URL.
                currentTotalId = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                log.Debug(ex.ToString());
                succeeded = false;
            }

            // Attachments are sent even when the totals post failed; each photo carries the
            // total's StringID in the stringId form field.
            foreach (Attachment a in theTotal.Attachments)
            {

                string url = apiAddress + "CalteLio/UploadPhoto";

                var d = new NameValueCollection();
                d.Add("stringId", theTotal.StringID.ToString());
                try
                {
                    var response = await UploadFile(url,
                        new[] { a.Source },
                        d);
                    App.Logger.Debug(response.ToString());
                }
                catch (Exception ex)
                {
                    log.Debug(ex.ToString());
                    succeeded = false;
                }
            }

            return succeeded;
        }

        /// <summary>
        /// Sends all given totals in one SaveTotals post, using the group name from the shot timer
        /// view model and the given ids, then uploads every attachment of each total. An exception
        /// in the post or in any attachment upload makes the result false but does not stop the
        /// remaining uploads.
        /// </summary>
        private async Task<bool> UploadTotalsAsGroup(RTDevice device, List<TotalsTimerItem> theTotals, List<Guid> totalIds)
        {
            bool theResult = true;
            string groupName = App.ViewModelLocator.ShotTimer.GroupName;
            Uri absoluteUri = new Uri(apiAddress + "CalteLio/SaveTotals");
            RTInfo info = new RTInfo()
            {
                theHardware = device,
                items = theTotals,
                groupName = groupName,
                StringIds = totalIds
            };
            StringContent payload = new StringContent(JsonConvert.SerializeObject(info), Encoding.UTF8, "application/json");
            try
            {
                var response = await client.PostAsync(absoluteUri, payload);
                response.EnsureSuccessStatusCode();
                currentTotalId = await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                log.Debug(ex.ToString());
                theResult = false;
            }

            foreach (TotalsTimerItem total in theTotals)
            {
                foreach (Attachment a in total.Attachments)
                {

                    string url = apiAddress + "CalteLio/UploadPhoto";

                    var d = new NameValueCollection();
                    d.Add("stringId", total.StringID.ToString());
                    try
                    {
                        var response = await UploadFile(url,
                            new[] { a.Source },
                            d);
                        App.Logger.Debug(response.ToString());
                    }
                    catch (Exception ex)
                    {
                        log.Debug(ex.ToString());
                        theResult = false;
                    }
                }
            }

            return theResult;
        }
        /// <summary>
        /// Converts shots to UploadTimerItem records and posts them in batches of at most 20. Each
        /// server reply must parse as a nonzero integer; otherwise the method returns false at once
        /// and later batches are not sent.
        /// </summary>
        private async Task<bool> UploadShots(List<TimerItem> theShots)
        {
            int counter = 0;
            int upCounter = 0;
            Uri absoluteUri = new Uri(apiAddress + "CalteLio/SaveShots");
            string resultText = "";
            List<UploadTimerItem> upItems = new List<UploadTimerItem>();
            foreach (var s in theShots)
            {
                // The type checks are exact. ShotTimerItem copies all shot fields,
                // ParExpiredTimerItem copies only time since start, type and string id, and
                // ShotParExpiredTimerItem stores its ParShotCount as ShotNumber. An item of any
                // other type is counted but not added.
                if (s.GetType() == typeof(ShotTimerItem))
                {
                    ShotTimerItem sh = (ShotTimerItem)s;
                    UploadTimerItem up = new UploadTimerItem();
                    up.DecibelsDetected = sh.DecibelsDetected;
                    up.FallbackUsed = sh.FallbackUsed;
                    up.Sequence = sh.Sequence;
                    up.ShotNumber = sh.ShotNumber;
                    up.shotType = sh.shotType;
                    up.StringNumber = sh.StringNumber;
                    up.ThresholdWhenDetected = sh.ThresholdWhenDetected;
                    up.Time = sh.Time;
                    up.TimeSinceLastShot = sh.TimeSinceLastShot;
                    up.TimeSinceStart = sh.TimeSinceStart;
                    up.StringID = sh.StringID;
                    upItems.Add(up);
                }
                else
                {
                    if (s.GetType() == typeof(ParExpiredTimerItem))
                    {
                        ParExpiredTimerItem par = (ParExpiredTimerItem)s;
                        UploadTimerItem up = new UploadTimerItem();
                        up.TimeSinceStart = par.TimeSinceStart;
                        up.shotType = par.shotType;
                        up.StringID = par.StringID;
                        upItems.Add(up);
                    }
                    else
                    {
                        if (s.GetType() == typeof(ShotParExpiredTimerItem))
                        {
                            ShotParExpiredTimerItem par = (ShotParExpiredTimerItem)s;
                            UploadTimerItem up = new UploadTimerItem();
                            up.shotType = par.shotType;
                            up.StringID = par.StringID;
                            up.ShotNumber = par.ParShotCount;
                            upItems.Add(up);
                        }
                    }
                }
                
                // counter counts items seen overall and upCounter counts items in the current
                // batch. With 45 shots, posts happen after items 20, 40 and 45, each carrying the
                // batch built since the last post.
                counter++;
                upCounter++;
                if (counter == theShots.Count() || upCounter == 20)
                {
                    StringContent payload = new StringContent(JsonConvert.SerializeObject(upItems), Encoding.UTF8, "application/json");
                    try
                    {
                        var response = await client.PostAsync(absoluteUri, payload);
                        // The status code is not checked here; the reply text alone decides
                        // success below.
                        resultText = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception ex)
                    {
                        log.Debug(ex.ToString());
                        return false;
                    }

                    if (!int.TryParse(resultText, out int stringCount) || stringCount == 0)
                    {
                        return false;
                    }
                    upCounter = 0;
                    upItems = new List<UploadTimerItem>();
                }
                
            }
            
            // The results URL combines the base address with the id from the most recent totals
            // post.
            App.ViewModelLocator.ShotTimer.UploadUrl = Constants.BaseApiAddress + "CalteLio/Results/" + currentTotalId;
            return true;
        }

        /// <summary>
        /// Builds a multipart/form-data body in memory, sends it with HttpWebRequest and returns
        /// the response text. Exceptions from file access or the request reach the caller, which
        /// catches them.
        /// </summary>
        private async Task<string> UploadFile(string url, string[] filePaths,
                                   NameValueCollection formFields = null)
        {
            var lineEnd = "\r\n";
            var twoHyphens = "--";
            // The boundary is a fixed run of dashes plus the current tick count in hex, so it
            // differs between calls.
            var boundary = "----------------------------" + DateTime.Now.Ticks.ToString("x");

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.KeepAlive = false;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            req.Method = "POST";
            req.KeepAlive = true;

            byte[] boundaryBytes = Encoding.ASCII.GetBytes(lineEnd + twoHyphens + boundary + lineEnd);
            byte[] endBytes = Encoding.ASCII.GetBytes(lineEnd + twoHyphens + boundary + twoHyphens);

            // Each form field is written as CRLF, two hyphens, the boundary and CRLF, then its
            // Content-Disposition line, a blank line and the value. Files get the same delimiter
            // from boundaryBytes, then a header naming the field "file" with the full path as
            // filename. endBytes closes the body with the boundary followed by two hyphens.
            string formItemTemplate = lineEnd + twoHyphens + boundary + lineEnd + "Content-Disposition: form-data; name=\"{0}\";" + lineEnd + lineEnd + "{1}";
            string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"" + lineEnd +
                                        "Content-Type: application/octet-stream" + lineEnd +
                                        lineEnd;
            using (MemoryStream ms = new MemoryStream())
            {
                if (formFields != null)
                {
                    foreach (string key in formFields.Keys)
                    {
                        string formitem = string.Format(formItemTemplate, key, formFields[key]);
                        byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                        ms.Write(formitembytes, 0, formitembytes.Length);
                    }
                }


                for (int i = 0; i < filePaths.Length; i++)
                {
                    ms.Write(boundaryBytes, 0, boundaryBytes.Length);
                    string header = string.Format(headerTemplate, "file", filePaths[i]);
                    byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                    ms.Write(headerbytes, 0, headerbytes.Length);
                    // File content is copied in 1024-byte chunks directly after its header.
                    using (FileStream fs = new FileStream(filePaths[i], FileMode.Open, FileAccess.Read))
                    {
                        byte[] buffer = new byte[1024];
                        int bytesRead = 0;
                        while ((bytesRead = fs.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            ms.Write(buffer, 0, bytesRead);
                        }

                    }

                }
                ms.Write(endBytes, 0, endBytes.Length);

                // ContentLength is set from the finished body before the request stream is opened.
                req.ContentLength = ms.Length;
                using (var s = await req.GetRequestStreamAsync())
                {
                    ms.Position = 0;
                    // The whole body is copied into one array and written to the request stream in
                    // a single call.
                    byte[] tempBuffer = new byte[ms.Length];
                    ms.Read(tempBuffer, 0, tempBuffer.Length);
                    ms.Close();
                    s.Write(tempBuffer, 0, tempBuffer.Length);
                }
                using (WebResponse response = await req.GetResponseAsync())
                {
                    return await new System.IO.StreamReader(response.GetResponseStream()).ReadToEndAsync();
                }

            }
        }

    }

    /// <summary>
    /// Device identity nested inside RTInfo; Newtonsoft uses these property names as the JSON keys.
    /// </summary>
    public class RTDevice
    {
        public Guid DeviceID { set; get; }
        public string DeviceType { set; get; }
    }
    /// <summary>
    /// Request body for SaveTotals. Properties not assigned stay null, as StringIds does in the
    /// per-total post.
    /// </summary>
    public class RTInfo
    {
        public RTDevice theHardware { set; get; }
        public List<TotalsTimerItem> items { set; get; }
        public string groupName { get; set; }
        public List<Guid> StringIds { get; set; }
    }

}
