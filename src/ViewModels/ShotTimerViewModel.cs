/*
 * Runs a shot timer. Shots come from a phone ShotDetector, from an optional BluetoothShotDetector,
 * or from a replayed device log, and become ShotTimerItem rows in Items, grouped into strings that
 * each begin with a TotalsTimerItem row. Start opens or replaces a string through
 * CreateTotalsItem, and ExecuteTimerScript runs the start script. Detector events then pass
 * through Detector_ShotDetected or BluetoothDetector_DeviceDetectedShot into AddItem, AddToTotals
 * and the billboard. Most changes to Items are posted to the main thread under the static
 * ItemsLock. ItemsCollection_Changed copies additions and removals into DisplayItems, which the
 * list shows. Par rows, picture rows, bad-shot marks and string ranking all work on these two
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CalroMex.Models;
using CalroMex.Scripting;
using CalroMex.Services;
using Xamarin.Forms;

namespace CalroMex.ViewModels
{
    /// <summary>
    /// Holds all state for one timer session: which detector is active, the current string, the
    /// last start time, the previous shot, and the two item collections that every handler below
    /// reads and changes.
    /// </summary>
    public class ShotTimerViewModel : ViewModelBase
    {
        #region Constants

        const double AbsoluteQuiet = -160;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates <see cref="ShotTimerViewModel"/>.
        /// </summary>
        /// <param name="detector"></param>
        /// <param name="timerSettings"></param>
        /// <param name="scoreSettings"></param>
        /// <param name="generalSettings"></param>
        public ShotTimerViewModel(
            ShotDetector detector, TimerSettingsViewModel timerSettings,
            ScoreSettingsViewModel scoreSettings, GeneralSettingsViewModel generalSettings, CallTargetsViewModel callTargets, AccountPageViewModel account)
        {
            // The settings view models are kept as shared references and read again on every shot,
            // for anti-echo, par and start tone, so later changes to them apply without rebuilding
            // this object.
            _TimerSettings = timerSettings;
            _ScoreSettings = scoreSettings;
            _GeneralSettings = generalSettings;
            _Account = account;
            _CallTargets = callTargets;
            // Created here because ExecuteTimerScript and AnnounceOnStopAsync read its Token at
            // once. Those methods replace it only after it has been cancelled.
            _ScriptCancellation = new CancellationTokenSource();
            ShowingCountdownTimer = false;
            // Initialize members. 
            Items = new ObservableCollection<TimerItem>();
            // The phone detector is always subscribed here. SetupBluetoothShotDetection detaches
            // it when the device preference is Bluetooth, and RemoveBluetoothShotDetector attaches
            // it again.
            Detector = detector;
            Detector.ShotDetected += Detector_ShotDetected;
            DisplayItems = new ObservableCollection<TimerItem>();

            // Two fixed save modes, keyed by label, with a description as the value. The first
            // entry becomes the default selection, and SelectedSaveModeDescription reads the value
            // of the selected entry.
            SaveModes = new Dictionary<String, String>();
            SaveModes.Add("Save as Group", "Use this option when strings are related to each other (ie stage, shooter, etc)");
            SaveModes.Add("Save as Individual Strings", "Use this option when strings do not have anything in common.");
            _SelectedSaveMode = SaveModes.First();
            // Hook up events. 
            _ScoreSettings.PropertyChanged += ScoreSettings_PropertyChanged;
            // Every change to Items is copied into DisplayItems by ItemsCollection_Changed. Both
            // collections must therefore exist before the first item is added.
            Items.CollectionChanged += ItemsCollection_Changed;
            // Tapping an item rebuilds DisplayItems to honour the Expanded flags on the totals
            // rows. The two shot commands take the tapped ShotTimerItem as their parameter.
            ItemSelectedCommand = new Command(ExpandItemList);
            RemoveShotCommand = new Command<ShotTimerItem>(RemoveShotItem);
            MarkBadShotCommand = new Command<ShotTimerItem>(MarkBadShot);
            // Register for messages. 
            MessagingCenter.Subscribe<object, ObservableCollection<Attachment>>(this, "ADD_PICTURES", (o, s) =>
            {
                RecievePicList(o, s);
            });
            BillBoardViewShowing = false;
        }

        #endregion

        #region Events 


        /// <summary>
        /// Event raised when a shot is received.
        /// </summary>
        public event EventHandler<EventArgs> ShotConfirmed;

        #endregion

        #region Properties

        public GeneralSettingsViewModel GeneralSettings
        {

            get
            {

                return _GeneralSettings;

            }

        }

        #endregion

        #region Setup
        /// <summary>
        /// Attaches a Bluetooth detector once. A null detector, or a call while one is already
        /// attached, does nothing. When the preference is Bluetooth, the phone detector's handler
        /// is detached so the same shot is not counted twice. The Bluetooth detector's shots then
        /// go through the same Detector_ShotDetected path, and its other events go to
        /// device-specific handlers.
        /// </summary>
        public void SetupBluetoothShotDetection(BluetoothShotDetector detector)
        {
            if (detector == null) { return; }
            if (BluetoothDetector != null) { return; }
            if (GeneralSettings.TimerDevicePreference?.IsBluetooth == true)
            {
                Detector.ShotDetected -= Detector_ShotDetected;
            }
            BluetoothDetector = detector;
            // Settings store the gap in seconds; here it becomes a TimeSpan. For example,
            // ExpectedTimeBetweenShots 0.25 gives 250 ms.
            BluetoothDetector.AntiEchoTime = TimeSpan.FromSeconds(_TimerSettings.ExpectedTimeBetweenShots);
            // Gives the device the current start so it can place shots relative to it. After this,
            // the LastStartTime setter keeps the two in step.
            BluetoothDetector.StartTime = LastStartTime;
            _TimerSettings.BluetoothDetector = detector;
            BluetoothDetector.ShotDetected += Detector_ShotDetected;
            BluetoothDetector.LastShotAfterReconnect += BluetoothDetector_LastShotAfterReconnect;
            BluetoothDetector.ButtonUp += BluetoothDetector_ButtonUp;
            BluetoothDetector.ButtonDown += BluetoothDetector_ButtonDown;
            BluetoothDetector.DisconnectedLogReceived += BluetoothDetector_DisconnectedLogReceived;
            BluetoothDetector.PropertyChanged += BluetoothDetector_PropertyChanged;
            BluetoothDetector.DeviceDetectedShot += BluetoothDetector_DeviceDetectedShot;
            BluetoothDetector.BeepMessageRecieved += BluetoothDetector_BeepRecieved;
            // The connection settings raise the latest firmware version, so the same handler runs
            // the update check when either version becomes known.
            App.ViewModelLocator.ConnectionSettings.PropertyChanged += BluetoothDetector_PropertyChanged;
            // Start stays disabled while a recovery row is pending. RecoverShotTimeout turns it
            // back on.
            if (!AwaitingShotRecovery) { IsStartEnabled = true; }

            // Device settings are pushed from a background worker after a two-second wait, so the
            // calling thread is not held. Seconds become whole milliseconds: ParLow 1.5 is sent as
            // 1500.
            var update = new BackgroundWorker();
            update.DoWork += (s, e) =>
            {
                System.Threading.Thread.Sleep(2000);
                BluetoothDetector.SetThreshold((uint)_TimerSettings.BluetoothSensitivity);
                BluetoothDetector.SetAntiEcho((uint)(_TimerSettings.ExpectedTimeBetweenShots * 1000));
                // Par limits are sent only for time-based par modes. Shots and NoPar send zero for
                // both limits.
                if (_TimerSettings.ParMode != TimerParMode.Shots && _TimerSettings.ParMode != TimerParMode.NoPar)
                {
                    BluetoothDetector.SetParLow((uint)(_TimerSettings.ParLow * 1000));
                    BluetoothDetector.SetParHigh((uint)(_TimerSettings.ParHigh * 1000));
                }
                else
                {
                    BluetoothDetector.SetParLow(0);
                    BluetoothDetector.SetParHigh(0);
                }
                // The random start delay range goes to the device only when enabled; otherwise
                // both ends are zero.
                if (_TimerSettings.StartDelayEnabled)
                {
                    BluetoothDetector.SetDelayLow((uint)(_TimerSettings.StartDelayLow * 1000));
                    BluetoothDetector.SetDelayHigh((uint)(_TimerSettings.StartDelayHigh * 1000));
                }
                else
                {
                    BluetoothDetector.SetDelayLow(0);
                    BluetoothDetector.SetDelayHigh(0);
                }
                BluetoothDetector.SetFlashOnStart(_TimerSettings.EnableBluetoothFlashOnStart);
            };
            update.RunWorkerAsync();

            // Asks for the newest firmware version only if it is not yet known. A failure is
            // logged and does not stop setup.
            if (!App.ViewModelLocator.ConnectionSettings.LatestBluetoothShotDetectorFirmwareVersion.HasValue)
            {
                try
                {
                    App.ViewModelLocator.ConnectionSettings.GetLatestBluetoothFirmwareVersion();
                }
                catch (Exception ex)
                {
                    App.Logger.Debug(ex.ToString());
                }
            }
            // If a recovery row was added before this detector attached, this starts the 12 second
            // timeout that removes it.
            RecoverShotTimeout();

        }

        /// <summary>
        /// Reverses SetupBluetoothShotDetection. Each handler attached there is detached, and both
        /// detector references are cleared. The phone detector is then subscribed and started
        /// unless the preference still names a Bluetooth device.
        /// </summary>
        public void RemoveBluetoothShotDetector()
        {
            if (BluetoothDetector == null) { return; }
            BluetoothDetector.ShotDetected -= Detector_ShotDetected;
            BluetoothDetector.LastShotAfterReconnect -= BluetoothDetector_LastShotAfterReconnect;
            BluetoothDetector.ButtonUp -= BluetoothDetector_ButtonUp;
            BluetoothDetector.ButtonDown -= BluetoothDetector_ButtonDown;
            BluetoothDetector.DisconnectedLogReceived -= BluetoothDetector_DisconnectedLogReceived;
            BluetoothDetector.PropertyChanged -= BluetoothDetector_PropertyChanged;
            BluetoothDetector.DeviceDetectedShot -= BluetoothDetector_DeviceDetectedShot;
            BluetoothDetector.BeepMessageRecieved -= BluetoothDetector_BeepRecieved;
            BluetoothDetector = null;
            _TimerSettings.BluetoothDetector = null;
            App.ViewModelLocator.ConnectionSettings.PropertyChanged -= BluetoothDetector_PropertyChanged;
            if (GeneralSettings.TimerDevicePreference?.IsBluetooth != true)
            {
                Detector.ShotDetected += Detector_ShotDetected;
                Detector.Start();
            }
        }

        /// <summary>
        /// Only requests the device's disconnected log. The entries arrive later through
        /// DisconnectedLogReceived.
        /// </summary>
        public void FindMissingShots()
        {
            if (BluetoothDetector != null)
            {
                BluetoothDetector.GetDisconnectedLog();
            }
        }

        /// <summary>
        /// Prompts for an update only when both versions are known and the latest one is newer than
        /// the device's. A change to any other property is ignored.
        /// </summary>
        private void BluetoothDetector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FirmwareVersion" || e.PropertyName == "LatestBluetoothShotDetectorFirmwareVersion")
            {
                //notify user if there's an update
                if (App.ViewModelLocator.ConnectionSettings.LatestBluetoothShotDetectorFirmwareVersion != null
                    && BluetoothDetector.FirmwareVersion != null
                    && App.ViewModelLocator.ConnectionSettings.LatestBluetoothShotDetectorFirmwareVersion > BluetoothDetector.FirmwareVersion)
                {
                    App.PromptForBluetoothFirmwareUpdate();
                }
            }
        }

        /// <summary>
        /// Runs the update on a worker thread, which blocks on the task's Result. The outcome is
        /// shown in dialogs marshalled to the main thread. IsMicrophoneChanging is set before the
        /// worker starts and cleared in the completion handler on every path, so bound UI stays
        /// disabled for the whole update.
        /// </summary>
        public void PerformShotDetectorFirmwareUpgrade()
        {
            //do this on a background thread
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) =>
            {
                // An exception thrown by the update reaches the completion handler as e.Error, not
                // on this thread.
                e.Result = BluetoothDetector.PerformFirmwareUpdate(App.ViewModelLocator.ConnectionSettings.LatestBluetoothShotDetectorFirmwareUrl).Result;
            };

            worker.RunWorkerCompleted += (s, e) =>
            {
                // First, handle the case where an exception was thrown.
                if (e.Error != null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await App.ViewModelLocator.DialogService.ShowMessage("Error updating firmware: " + e.Error.ToString(), "Error Updating Firmware");
                    });
                }
                else
                {
                    // Finally, handle the case where the operation 
                    // succeeded.
                    var result = e.Result as BluetoothFirmwareUpdateResult;
                    // A missing result and a false Result both lead to the problem message.
                    if (result != null && result.Result)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ViewModelLocator.DialogService.ShowMessage("Your device's firmware has been updated. You may need to manually re-connect to it.", "Update Successful");
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await App.ViewModelLocator.DialogService.ShowMessage("There was a problem updating your device's firmware. " + result?.Errors ?? string.Empty, "Problem Updating");
                        });
                    }
                }
                // Runs after all three outcomes, so the UI is enabled again even after an error.
                IsMicrophoneChanging = false;
            };
            //disable UI
            IsMicrophoneChanging = true;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Replays each shot event from the device log through Detector_ShotDetected; other event
        /// types are skipped. While _ProcessingDeviceLog is true, that handler skips its started,
        /// before-start and duration checks, so logged shots are accepted even when the timer is
        /// stopped.
        /// </summary>
        private void BluetoothDetector_DisconnectedLogReceived(object sender, DisconnectedLogReceivedEventArgs e)
        {
            var events = BluetoothDetector.FindEventsInDisconnectedLog();
            if (events != null)
            {
                _ProcessingDeviceLog = true;
                foreach (var evt in events)
                {
                    if (evt is ShotDetectedEventArgs)
                    {
                        Detector_ShotDetected(BluetoothDetector, (ShotDetectedEventArgs)evt);
                    }
                }
                _ProcessingDeviceLog = false;
            }
        }

        /// <summary>
        /// Holding the button for at least one second while the timer runs cancels the script,
        /// stops the timer and makes the device chirp. Shorter presses are handled on release.
        /// </summary>
        private void BluetoothDetector_ButtonDown(object sender, BluetoothButtonDownEventArgs e)
        {
            if (_TimerSettings.DisableBluetoothButton) { return; }
            if (e.HasBeenDownForMilliseconds >= 1000 && IsTimerStarted)
            {
                CancelTimerScript();
                Stop();
                BluetoothDetector.Chirp();
            }
        }

        /// <summary>
        /// Releasing after less than one second starts the default timer script, because a null
        /// script makes ExecuteTimerScript build one. Longer presses do nothing here.
        /// </summary>
        private async void BluetoothDetector_ButtonUp(object sender, BluetoothButtonUpEventArgs e)
        {
            if (_TimerSettings.DisableBluetoothButton) { return; }
            if (e.ButtonPressDurationMilliseconds < 1000)
            {
                //start the timer
                await ExecuteTimerScript(null);
            }
        }

        /// <summary>
        /// Stores the device's string number on the newest totals row.
        /// BluetoothDetector_LastShotAfterReconnect compares against it to tell when the device has
        /// moved on to a new string.
        /// </summary>
        private void BluetoothDetector_BeepRecieved(object sender, BeepDetectedEventArgs e)
        {
            if (Items.Any(i => i is TotalsTimerItem))
            {
                var item = Items.Where(i => i is TotalsTimerItem).LastOrDefault();
                ((TotalsTimerItem)(item)).BluetoothDetectorStringNumber = e.StringNumber;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Passes every totals row, in the order they appear in Items.
        /// </summary>
        public TimerSummaryViewModel CreateSummary()
        {
            return new TimerSummaryViewModel(Items.Where(i => i is TotalsTimerItem).OfType<TotalsTimerItem>());
        }


        /// <summary>
        /// Builds a new list from the dictionary on every read.
        /// </summary>
        public List<KeyValuePair<String, String>> SaveModeList

        {

            get { return SaveModes.ToList(); }

        }


        public KeyValuePair<String, String> SelectedSaveMode

        {

            get { return _SelectedSaveMode; }

            set

            {

                // The selection changes only when the value differs. Listeners also get the
                // description property, because it is derived from the selection.
                if (EqualityComparer<KeyValuePair<String, String>>.Default.Equals(SelectedSaveMode, value)) { return; }

                if (value.Equals(_SelectedSaveMode)) { return; };

                _SelectedSaveMode = value;

                OnPropertyChanged("SelectedSaveMode");

                OnPropertyChanged("SelectedSaveModeDescription");

            }

        }

        public string SelectedSaveModeDescription
        {
            get
            {
                return SelectedSaveMode.Value;
            }
        }

        /// <summary>
        /// Both collections get the same treatment, because DisplayItems is not refreshed from
        /// Items when picture rows are added.
        /// </summary>
        public void RecievePicList(Object o, ObservableCollection<Attachment> attachments)
        {
            AddPictureToList(attachments, Items);
            AddPictureToList(attachments, DisplayItems);
        }

        /// <summary>
        /// Rebuilds one string's picture rows in list. All pictures are taken to belong to
        /// pics[0].StringNumber, and an empty pics does nothing. Any old preview rows of that
        /// string are removed, and the insert point becomes the place where the first of them
        /// stood. With no old rows, the insert point follows the string's last row. If the string
        /// has no rows at all, IndexOf returns -1 and the pictures go to the front.
        /// </summary>
        public void AddPictureToList(ObservableCollection<Attachment> pics, ObservableCollection<TimerItem> list)
        {
            var x = 0;
            if (pics.Count > 0)
            {
                var lastRowItems = list.Where(i => i is ImagesPreviewTimerItem && i.StringNumber == pics[0].StringNumber).Cast<ImagesPreviewTimerItem>().ToList();
                if (lastRowItems.Count > 0 && lastRowItems != null)
                {
                    var firstOne = true;
                    foreach (ImagesPreviewTimerItem row in lastRowItems)
                    {
                        if (firstOne)
                        {
                            // x is the row before the first old preview row, so inserting at x + 1
                            // puts new rows where the old ones began.
                            x = list.IndexOf(row) - 1;
                            firstOne = false;
                        }
                        list.Remove(row);
                    }
                }
                else
                {
                    x = list.IndexOf(list.Where(z => z.StringNumber == pics[0].StringNumber).LastOrDefault());
                }
                // Pictures are grouped three to a row. Seven pictures give rows for indexes 0 to
                // 2, 3 to 5 and 6, with LineItemNumber 0, 3 and 6. When the count is a multiple of
                // three, the last pass inserts nothing.
                for (int i = 0; pics.Count >= i; i += 3)
                {
                    if ((i + 3) <= pics.Count)
                    {
                        list.Insert(x + 1, new ImagesPreviewTimerItem
                        {
                            img3 = pics[i + 2].Source,
                            img1 = pics[i].Source,
                            img2 = pics[i + 1].Source,
                            StringNumber = pics[0].StringNumber,
                            Time = DateTime.Now,
                            LineItemNumber = i
                        });
                    }
                    else if ((i + 2) <= pics.Count)
                    {
                        list.Insert(x + 1, new ImagesPreviewTimerItem
                        {
                            img2 = pics[i + 1].Source,
                            img1 = pics[i].Source,
                            StringNumber = pics[0].StringNumber,
                            Time = DateTime.Now,
                            LineItemNumber = i
                        });
                    }
                    else if ((i + 1) <= pics.Count)
                    {
                        list.Insert(x + 1, new ImagesPreviewTimerItem
                        {
                            img1 = pics[i].Source,
                            StringNumber = pics[0].StringNumber,
                            Time = DateTime.Now,
                            LineItemNumber = i
                        });
                    }
                    // x moves to the string's last row, so the next picture row goes after the one
                    // just inserted.
                    x = list.IndexOf(list.Where(z => z.StringNumber == pics[0].StringNumber).LastOrDefault());
                }
            }
        }

        /// <summary>
        /// Toggles a shot's bad flag and rebuilds its string's totals. Marking a shot lowers the
        /// count and takes first and total time from the first and last unflagged shots, in Items
        /// order. Unmarking raises the count and widens those times to include the shot. For shots
        /// at 1.2, 2.0 and 2.8 s, marking 2.8 gives a count of 2, a first shot of 1.2 and a total
        /// of 2.0. Places are ranked again at the end.
        /// </summary>
        private void MarkBadShot(ShotTimerItem shot)
        {
            var totalItem = (TotalsTimerItem)Items.Where(t => t.GetType() == typeof(TotalsTimerItem)
            && t.StringNumber == shot.StringNumber).FirstOrDefault();
            var shotItems = Items.Where(i => i is ShotTimerItem && i.StringNumber == shot.StringNumber).Cast<ShotTimerItem>().ToList();
            if (!shot.BadShot)
            {
                shot.BadShot = true;
                totalItem.ShotCount -= 1;
                // With no good shots left, both times are zero and the two searches below find
                // nothing to change.
                if (totalItem.ShotCount == 0)
                {
                    totalItem.FirstShotTime = TimeSpan.Zero;
                    totalItem.TotalTime = TimeSpan.Zero;
                }
                for (int x = 0; x < shotItems.Count(); x++)
                {
                    if (!shotItems[x].BadShot)
                    {
                        totalItem.FirstShotTime = shotItems[x].TimeSinceStart;
                        break;
                    }
                }
                for (int x = shotItems.Count(); x > 0; x--)
                {
                    if (!shotItems[x - 1].BadShot)
                    {
                        totalItem.TotalTime = shotItems[x - 1].TimeSinceStart;
                        break;
                    }
                }
            }
            else
            {
                shot.BadShot = false;
                totalItem.ShotCount += 1;
                // When this is the only good shot, both times become its own before the min and
                // max checks below.
                if (totalItem.ShotCount == 1)
                {
                    totalItem.FirstShotTime = shot.TimeSinceStart;
                    totalItem.TotalTime = shot.TimeSinceStart;
                }
                if (totalItem.FirstShotTime > shot.TimeSinceStart)
                {
                    totalItem.FirstShotTime = shot.TimeSinceStart;
                }
                if (totalItem.TotalTime < shot.TimeSinceStart)
                {
                    totalItem.TotalTime = shot.TimeSinceStart;
                }
            }
            // StringAltered ends true if any shot in the string is still flagged.
            totalItem.StringAltered = false;
            foreach (var s in shotItems)
            {
                if (s.BadShot)
                {
                    totalItem.StringAltered = true;
                    break;
                }
            }
            RankStringTotals();
        }

        #endregion
        /// <summary>
        /// Deletes a shot and repairs its string. If it was the first shot, the next shot of the
        /// string after it becomes first. If it held the total time, the nearest earlier shot of
        /// the string supplies it. With no replacement the time becomes zero. The following shot
        /// takes over the removed split, and shot numbers in both collections are renumbered from 1
        /// in list order.
        /// </summary>
        private void RemoveShotItem(ShotTimerItem shot)
        {
            RemoveItem(shot);
            var itemIndex = Items.IndexOf(shot);
            var totalItem = (TotalsTimerItem)(Items.Where(t => t.GetType() == typeof(TotalsTimerItem)
            && t.StringNumber == shot.StringNumber).FirstOrDefault());
            if (totalItem.FirstShotTime == shot.TimeSinceStart)
            {
                var newFirstShot = Items.Skip(itemIndex + 1).OfType<ShotTimerItem>().FirstOrDefault(i => i.StringNumber == shot.StringNumber);
                if (newFirstShot != null)
                {
                    totalItem.FirstShotTime = newFirstShot.TimeSinceStart;
                }
                else
                {
                    totalItem.FirstShotTime = TimeSpan.Zero;
                }
            }
            if (totalItem.TotalTime == shot.TimeSinceStart)
            {
                var greatestShot = Items.Take(itemIndex).OfType<ShotTimerItem>().LastOrDefault(i => i.StringNumber == shot.StringNumber);
                if (greatestShot != null)
                {
                    totalItem.TotalTime = greatestShot.TimeSinceStart;
                }
                else
                {
                    totalItem.TotalTime = TimeSpan.Zero;
                }
            }
            // The next row takes on the removed split. For splits of 1.0, 0.5 and 0.4, removing
            // the middle shot makes the last split 0.9. The split is kept only when that row is a
            // shot.
            if (Items.Count() > itemIndex + 1 && Items[itemIndex + 1].GetType() == typeof(ShotTimerItem))
            {
                ((ShotTimerItem)Items[itemIndex + 1]).TimeSinceLastShot += shot.TimeSinceLastShot;
            }
            DisplayItems.Remove(shot);
            var shotNumber = 1;
            foreach (var item in Items)
            {
                if (item.StringNumber == shot.StringNumber && item.GetType() == typeof(ShotTimerItem))
                {
                    ((ShotTimerItem)item).ShotNumber = shotNumber;
                    shotNumber++;
                }
            }
            shotNumber = 1;
            foreach (var item in DisplayItems)
            {
                if (item.StringNumber == shot.StringNumber && item.GetType() == typeof(ShotTimerItem))
                {
                    ((ShotTimerItem)item).ShotNumber = shotNumber;
                    shotNumber++;
                }
            }
            // Raised because shot numbers shown in DisplayItems changed without any change to the
            // collection itself.
            OnPropertyChanged("DisplayItems");
        }


        /// <summary>
        /// Static, so shared by every instance of this class. AddItem, InsertItem, RemoveItem,
        /// ClearAllItems, GetItemCount, GetLastItemOfType, RankStringTotals,
        /// ScoreSettings_PropertyChanged and the recovery timeout hold it while they use Items.
        /// </summary>
        private static object ItemsLock = new object();
        /// <summary>
        /// One shared generator used by the random helpers at the end of the class.
        /// </summary>
        private static Random _Random = new Random();

        #region Private Members

        /// <summary>
        /// Expands or collapses the ItemsList.
        /// </summary>
        private void ExpandItemList()
        {
            // Builds a new DisplayItems from Items and replaces the old one. Totals rows are
            // always kept, and each one's Expanded flag decides whether the rows after it, up to
            // the next totals row, are copied. For T1 (expanded), s1, s2, T2 (collapsed), s3, the
            // result is T1, s1, s2, T2.
            bool foundCollapsed = false;
            ObservableCollection<TimerItem> _TempList = new ObservableCollection<TimerItem>();

            foreach (TimerItem shotItem in Items)
            {
                if (foundCollapsed == false)
                {
                    if (shotItem.GetType() != typeof(TotalsTimerItem))
                    {
                        _TempList.Add(shotItem);
                        foundCollapsed = false;
                    }
                }
                if (shotItem.GetType() == typeof(TotalsTimerItem))
                {
                    TotalsTimerItem _TotalsItem = (TotalsTimerItem)shotItem;
                    if (_TotalsItem.Expanded == false)
                    {
                        foundCollapsed = true;
                    }
                    else
                    {
                        foundCollapsed = false;
                    }
                    _TempList.Add(_TotalsItem);
                }
            }
            DisplayItems = _TempList;
            OnPropertyChanged("DisplayItems");
        }

        /// <summary>
        /// Handles changes that occur in the ItemsList.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void ItemsCollection_Changed(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // The work is posted to the main thread because items can be added from detector
            // threads. Additions are copied only while the newest totals row is expanded. Removals
            // are copied only for totals and par rows; callers that remove other rows also remove
            // them from DisplayItems themselves. Clear sends a Reset with Items empty, which takes
            // the branch that clears DisplayItems.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Items != null && Items.Count > 0 && args != null
                    && args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    TotalsTimerItem _LastTotalsItem = (TotalsTimerItem)Items.Where(i => i.GetType() == typeof(TotalsTimerItem)).LastOrDefault();

                    if (_LastTotalsItem != null && _LastTotalsItem.Expanded == true)
                    {
                        List<TimerItem> _AddedItems = new List<TimerItem>();
                        foreach (TimerItem item in args.NewItems)
                        {
                            _AddedItems.Add(item);
                        }
                        // Items are handled in Time order, so several items from one change stay
                        // in chronological order.
                        foreach (TimerItem item in _AddedItems.OrderBy(i => i.Time).ToList())
                        {
                            // The last time-par row is looked up again for each item, because
                            // earlier inserts in this loop can change DisplayItems.
                            var _Par = DisplayItems.Where(x => x.GetType() == typeof(ParExpiredTimerItem)).LastOrDefault();

                            TimerItem tempItem = item;

                            // Picture rows are skipped because AddPictureToList already puts them
                            // into DisplayItems.
                            if (tempItem.GetType() == typeof(ImagesPreviewTimerItem))
                            {
                                continue;
                            }
                            //find the latest shot item to insert this item after...
                            else if (_Par != null && tempItem.GetType() != typeof(TotalsTimerItem) && tempItem.GetType() != typeof(ShotParExpiredTimerItem))
                            {
                                // Rows later than the par row go to the end, and earlier or equal
                                // ones go just before it. With par at 3.0 s, a shot at 2.5 s that
                                // arrives late still shows above the par marker.
                                if (tempItem.Time > _Par.Time)
                                {
                                    DisplayItems.Add(tempItem);
                                }
                                else if (tempItem.Time <= _Par.Time)
                                {
                                    DisplayItems.Insert(DisplayItems.IndexOf(_Par), tempItem);
                                }
                            }
                            else if (tempItem.GetType() == typeof(ShotParExpiredTimerItem))
                            {
                                // A shot-par row goes right after the shot of its string whose
                                // number equals the expected shot count. If there is no such shot,
                                // IndexOf gives -1 and the row goes to the front.
                                var parshot = DisplayItems.Where(x => x.GetType() == typeof(ShotTimerItem) && x.StringNumber == tempItem.StringNumber).ToList().Cast<ShotTimerItem>().Where(x => x.ShotNumber == _ExpectedShotCount).LastOrDefault();
                                DisplayItems.Insert(DisplayItems.IndexOf(parshot) + 1, tempItem);
                            }
                            else
                            {
                                DisplayItems.Add(item);
                            }
                        }
                    }
                }
                else if (Items == null || Items.Count == 0)
                {
                    DisplayItems.Clear();
                }
                else if (Items != null && Items.Count > 0 && args != null
                    && args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    foreach (TimerItem item in args.OldItems)
                    {
                        if (item.GetType() == typeof(TotalsTimerItem) || item.GetType() == typeof(ParExpiredTimerItem))
                        {
                            DisplayItems.Remove(item);
                        }
                    }
                }

                // CanClear depends on DisplayItems, so it is raised after every change, whatever
                // branch ran.
                OnPropertyChanged("CanClear");
            });
        }

        /// <summary>
        /// Rebuilds the last shot the device reports after a reconnect, on the main thread. Nothing
        /// happens without a totals row. A pending recovery row is removed first. An event whose
        /// shot number and time match an existing shot is ignored, since the same report can arrive
        /// more than once. The split is measured from the latest shot of the newest string.
        /// </summary>
        private void BluetoothDetector_LastShotAfterReconnect(object sender, LastShotAfterReconnectEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (!Items.Any(i => i is TotalsTimerItem))
                {
                    return;
                }
                if (Items.Any(i => i is RecoverShotTimerItem))
                {
                    var waitingItem = Items.Where(i => i is RecoverShotTimerItem).FirstOrDefault();
                    Items.Remove(waitingItem);
                    DisplayItems.Remove(waitingItem);
                }
                if (Items.Any(i => i is ShotTimerItem)
                    && ((ShotTimerItem)Items.Where(i => i is ShotTimerItem && ((ShotTimerItem)i).ShotNumber == e.ShotNumber
                        && ((ShotTimerItem)i).TimeSinceStart == TimeSpan.FromSeconds(e.ShotTime)).FirstOrDefault()) != null)
                {
                    //we might recieve this event multiple times.. ignore stale events
                    return;
                }

                var lastShotTime = TimeSpan.Zero;
                var allTotals = Items.Where(i => i.GetType() == typeof(TotalsTimerItem)).ToList();
                var currentTotalItem = ((TotalsTimerItem)allTotals.OrderBy(i => i.StringNumber).LastOrDefault());
                var strNumber = currentTotalItem.StringNumber;
                var ShotItems = Items.Where(i => i.GetType() == typeof(ShotTimerItem) && i.StringNumber == currentTotalItem.StringNumber).ToList();
                if (ShotItems.Count > 0)
                {
                    ShotItems = ShotItems.OrderBy(i => i.Time).ToList();
                    lastShotTime = ((ShotTimerItem)ShotItems.LastOrDefault()).TimeSinceStart;
                }
                // With the last shot at 4.2 s and a reported 5.0 s, the split is 0.8 s. When the
                // string has no earlier shot, the split is zero rather than the full time.
                var t = TimeSpan.FromSeconds(e.ShotTime) - lastShotTime;
                if (lastShotTime == TimeSpan.Zero)
                {
                    t = TimeSpan.Zero;
                }
                // The device has moved past the string recorded on the newest totals row, so a new
                // string is opened. CreateTotalsItem posts its row to the main thread; awaiting
                // the delay gives up this thread so that queued add can run before the shot.
                // strNumber is raised locally to point at the new string.
                if (currentTotalItem.BluetoothDetectorStringNumber != null && e.StringNumber > currentTotalItem.BluetoothDetectorStringNumber)
                {
                    CreateTotalsItem(false);
                    t = TimeSpan.Zero;
                    strNumber++;
                    await Task.Delay(250);
                }
                var newItem = new ShotTimerItem
                {
                    DecibelsDetected = 0,
                    Sequence = GetItemCount() + 1,
                    ThresholdWhenDetected = 0,
                    Time = LastStartTime.AddSeconds(e.ShotTime),
                    TimeSinceStart = TimeSpan.FromSeconds(e.ShotTime),
                    StringNumber = strNumber,
                    ShotNumber = e.ShotNumber,
                    FallbackUsed = false,
                    shotType = "shot",
                    StringID = _StringID,
                    Uploaded = false,
                    TimeSinceLastShot = t
                };
                AddItem(newItem);
                AddToTotals(newItem);
                PreviousShot = newItem;
                // Keeps local numbering in step with the device, so a later phone-path shot
                // continues from this number.
                LastShotNumber = e.ShotNumber;
            });
        }

        /// <summary>
        /// Enters the recovery state, disables Start and appends a waiting recovery row to the
        /// newest string. If no string exists yet, one is opened first. A string gets only one
        /// recovery row. The row goes away when the device reports its last shot, or when
        /// RecoverShotTimeout runs.
        /// </summary>
        public async void AddRecoverShotToList()
        {
            AwaitingShotRecovery = true;
            IsStartEnabled = false;
            if (!Items.Any(i => i is TotalsTimerItem))
            {
                CreateTotalsItem(false);
                // CreateTotalsItem posts its row to the main thread, so the lookup below waits
                // until the row has had a chance to land.
                await Task.Delay(250); //wait for the item to get added
            }
            var TotalItems = Items.Where(i => i.GetType() == typeof(TotalsTimerItem)).ToList();
            TotalItems.OrderBy(i => i.StringNumber);
            // lastTotal is the last totals row in Items order.
            var lastTotal = TotalItems.LastOrDefault() as TotalsTimerItem;
            if (Items.Any(i => i is RecoverShotTimerItem && i.StringNumber == lastTotal.StringNumber)) { return; }
            var rcvItem = new RecoverShotTimerItem
            {
                StringNumber = lastTotal.StringNumber,
                StringID = lastTotal.StringID,
                Uploaded = false,
                Sequence = GetItemCount() + 1,
                shotType = "recover",
                Time = DateTime.Now,
                IsWaiting = true
            };
            AddItem(rcvItem);
        }

        /// <summary>
        /// Does nothing unless a recovery row exists. Otherwise, after 12 seconds it removes every
        /// recovery row, and also the newest string's totals row if that string has no shots. It
        /// then leaves the recovery state and enables Start. The wait runs inside the worker's
        /// async handler; the removal is posted to the main thread.
        /// </summary>
        private void RecoverShotTimeout()
        {
            if (!Items.Any(i => i is RecoverShotTimerItem))
            {
                return;
            }
            var worker = new BackgroundWorker();
            worker.DoWork += async (s, e) =>
            {
                await Task.Delay(12 * 1000);
                Device.BeginInvokeOnMainThread(() =>
                {
                    lock (ItemsLock)
                    {
                        if (Items.Any(i => i is RecoverShotTimerItem))
                        {
                            var recoverItems = Items.Where(i => i is RecoverShotTimerItem).ToList();
                            var lastTotal = (TotalsTimerItem)Items.Where(i => i is TotalsTimerItem).LastOrDefault();
                            foreach (var item in recoverItems)
                            {
                                Items.Remove(item);
                                DisplayItems.Remove(item);
                            }
                            //we created a totals item, so remove that too (unless it has shots in it)
                            if (lastTotal?.ShotCount == 0)
                            {
                                Items.Remove(lastTotal);
                                DisplayItems.Remove(lastTotal);
                            }
                        }
                    }
                    // These run even if the rows were already gone, so the recovery state always
                    // ends.
                    AwaitingShotRecovery = false;
                    IsStartEnabled = true;
                });
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// True only while BluetoothDetector_DisconnectedLogReceived replays log entries. It
        /// relaxes the checks in Detector_ShotDetected.
        /// </summary>
        private bool _ProcessingDeviceLog = false;

        /// <summary>
        /// Handles a shot timed by the device itself, and only while the timer runs. The first such
        /// shot in a string stores the device's string number on the newest totals row. Time is
        /// LastStartTime plus the device's shot time, and the shot number comes from the device.
        /// Detector_ShotDetected instead counts locally. No split check is made here; the anti-echo
        /// value was sent to the device during setup.
        /// </summary>
        private void BluetoothDetector_DeviceDetectedShot(object sender, DeviceDetectedShotEventArgs e)
        {
            if (!IsTimerStarted)
            {
                return;
            }
            var newItem = new ShotTimerItem();
            try
            {
                //add to teh list

                var currentTotalItem = ((TotalsTimerItem)Items.Where(i => i.GetType() == typeof(TotalsTimerItem)).LastOrDefault());
                if (!currentTotalItem.BluetoothDetectorStringNumber.HasValue)
                {
                    currentTotalItem.BluetoothDetectorStringNumber = e.StringNumber;
                }

                newItem = new ShotTimerItem()
                {
                    DecibelsDetected = 0,
                    Sequence = GetItemCount() + 1,
                    ThresholdWhenDetected = 0,
                    Time = LastStartTime.Add(e.ShotTime),
                    TimeSinceStart = e.ShotTime,
                    StringNumber = ((TotalsTimerItem)Items.Where(i => i is TotalsTimerItem).LastOrDefault()).StringNumber,
                    ShotNumber = e.ShotNumber,
                    FallbackUsed = false,
                    shotType = "shot",
                    StringID = _StringID,
                    Uploaded = false
                };

                if (PreviousShot != null)
                {
                    App.Logger.Debug("Previous shot's time was: " + PreviousShot.Time.ToString("MM/dd/yyyy hh:mm:ss.ff tt"));
                    // The split is the wall-clock gap to PreviousShot, which may have come from
                    // either path.
                    newItem.TimeSinceLastShot = newItem.Time - PreviousShot.Time;
                }
                else
                {
                    App.Logger.Debug("No previous shot");
                    newItem.TimeSinceLastShot = TimeSpan.FromSeconds(0);
                }
                PreviousShot = newItem;
                // Par placement follows the same rule as in Detector_ShotDetected. A shot after
                // par time when a par row exists, or within par time when none exists yet, is
                // appended. A shot within par time when the par row already exists is inserted at
                // that row's index, so it appears above the marker. With par 3 s, a shot at 2.9 s
                // that arrives after the par row is inserted before it.
                if (_TimerSettings.ParEnabled || (_TimerSettings.ParMode != TimerParMode.NoPar && _TimerSettings.RepeatEnabled))
                {
                    //are we within the par window
                    var lastParItem = GetLastItemOfType<ParExpiredTimerItem>(i => i is ParExpiredTimerItem && i.StringNumber == ((TotalsTimerItem)Items.Where(a => a is TotalsTimerItem).LastOrDefault()).StringNumber);
                    if (((newItem.TimeSinceStart > TimeSpan.FromSeconds(_ParTime)) && lastParItem != null)
                        || ((newItem.TimeSinceStart <= TimeSpan.FromSeconds(_ParTime)) && lastParItem == null))
                    {
                        App.Logger.Debug("Adding item to Items collection when par is enabled.");
                        AddItem(newItem);

                    }
                    else if ((newItem.TimeSinceStart <= TimeSpan.FromSeconds(_ParTime)) && lastParItem != null)
                    {
                        App.Logger.Debug("Inserting item to Items collection when par is enabled.");
                        InsertItem(newItem, Items.IndexOf(lastParItem));
                    }
                    else if ((newItem.TimeSinceStart > TimeSpan.FromSeconds(_ParTime)) && lastParItem == null)
                    {
                        App.Logger.Debug("Something is broken. Adding item even though no par was found.");
                        AddItem(newItem);
                    }
                }
                else
                {
                    App.Logger.Debug("Adding item to Items collection.");
                    AddItem(newItem);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as having no totals row yet, drops the shot before totals or
                // the billboard are touched.
                App.Logger.Debug(ex.ToString());
                return;
            }
            AddToTotals(newItem);
            AddToBillboardView(newItem);
            OnPropertyChanged("BillboardTotal");

        }

        #region Command Handlers

        /// <summary>
        /// One path for phone shots, Bluetooth shot events and replayed device-log shots. Outside a
        /// log replay, it drops shots while stopped, shots stamped before the start, and phone
        /// detections that last no longer than the required duration. After a phone start, the
        /// first sound is treated as the start tone. Anti-echo, par placement, totals and billboard
        /// follow.
        /// </summary>
        private void Detector_ShotDetected(object sender, ShotDetectedEventArgs e)
        {

            var newItem = new ShotTimerItem();
            try
            {
                var requiredDuration = App.ViewModelLocator.AdvancedSettings.RequiredShotDuration;

                var phoneDetector = sender as ShotDetector;

                if (!_ProcessingDeviceLog)
                {
                    // The duration check applies only when the sender is a ShotDetector; Bluetooth
                    // events skip it.
                    if (!IsTimerStarted || e.TimeOfShot < LastStartTime || (e.DurationOfShot.TotalSeconds <= requiredDuration && phoneDetector != null)) { return; }
                }
                var timeSinceReset = e.TimeOfShot - LastStartTime;
                bool usedFallback = false;
                // If the timer started at 10:00:00.000, a sound at .300 is the start tone. It
                // moves LastStartTime and is not recorded. A sound at .700 is kept as a shot with
                // FallbackUsed set, and the start becomes the audio player's start time.
                // TimeSinceStart still uses timeSinceReset, which was computed before that change.
                if (WaitingForStartTone && timeSinceReset.TotalSeconds < 0.5)
                {
                    LastStartTime = e.TimeOfShot;
                    WaitingForStartTone = false;
                    // Start raised mic sensitivity for the tone. It returns to the user's value
                    // once the tone is matched or given up on.
                    _TimerSettings.RestoreUserSensitivityAfterStartTone();
                    return;
                }
                else if (WaitingForStartTone && timeSinceReset.TotalSeconds >= 0.5)
                {
                    usedFallback = true;
                    WaitingForStartTone = false;
                    LastStartTime = App.AudioPlayer.LastSoundStartedAt;
                    _TimerSettings.RestoreUserSensitivityAfterStartTone();
                }

                //if this is an audible sound match.. don't log is if it was picked up during our start tone
                if (phoneDetector != null && !App.ViewModelLocator.AdvancedSettings.DetectShotsDuringStartTone)
                {
                    // Phone detections within the start tone's length after the start are ignored.
                    // Bluetooth shots use a fixed 0.3 s window instead.
                    if ((e.TimeOfShot - LastStartTime).TotalSeconds <= _TimerSettings.StartTone.DurationSeconds)
                    {
                        App.Logger.Debug("Shot occurred during shot tone.");
                        return;
                    }
                }
                else if (phoneDetector == null && !App.ViewModelLocator.AdvancedSettings.DetectShotsDuringStartTone)
                {
                    if ((e.TimeOfShot - LastStartTime).TotalSeconds <= 0.3)
                    {
                        App.Logger.Debug("Bluetooth shot occurred during shot tone.");
                        return;
                    }
                }

                App.Logger.Debug("Heard new shot at " + e.TimeOfShot.ToString("MM/dd/yyyy hh:mm:ss.ff tt"));

                // The number is LastShotNumber + 1, but LastShotNumber only increases after the
                // shot is added. A rejected sound therefore uses no number.
                newItem = new ShotTimerItem
                {
                    DecibelsDetected = e.DecibelReading,
                    Sequence = GetItemCount() + 1,
                    ThresholdWhenDetected = e.DecibelThreshold,
                    Time = e.TimeOfShot,
                    TimeSinceStart = timeSinceReset,
                    StringNumber = ((TotalsTimerItem)Items.Where(i => i is TotalsTimerItem).LastOrDefault()).StringNumber,
                    ShotNumber = LastShotNumber + 1,
                    FallbackUsed = usedFallback,
                    shotType = "shot",
                    StringID = _StringID,
                    Uploaded = false
                };

                if (PreviousShot != null)
                {
                    App.Logger.Debug("Previous shot's time was: " + PreviousShot.Time.ToString("MM/dd/yyyy hh:mm:ss.ff tt"));
                    newItem.TimeSinceLastShot = newItem.Time - PreviousShot.Time;
                    // With an expected gap of 0.25 s, a previous shot at 2.00 s and a new one at
                    // 2.10 s, the gap is 0.10 s and the new one is dropped. PreviousShot does not
                    // move, so the next sound is still measured from 2.00 s.
                    if (newItem.TimeSinceLastShot.TotalSeconds < _TimerSettings.ExpectedTimeBetweenShots)
                    {
                        App.Logger.Debug("Anti-echo triggered.");
                        return;
                    }
                }
                else
                {
                    App.Logger.Debug("No previous shot");
                    newItem.TimeSinceLastShot = TimeSpan.FromSeconds(0);
                }

                PreviousShot = newItem;


                // Same par rule as in BluetoothDetector_DeviceDetectedShot. It applies when par is
                // on, or when repeat mode runs with any par mode.
                if (_TimerSettings.ParEnabled || (_TimerSettings.ParMode != TimerParMode.NoPar && _TimerSettings.RepeatEnabled))
                {
                    //are we within the par window
                    var lastParItem = GetLastItemOfType<ParExpiredTimerItem>(i => i is ParExpiredTimerItem && i.StringNumber == ((TotalsTimerItem)Items.Where(a => a is TotalsTimerItem).LastOrDefault()).StringNumber);
                    if (((newItem.TimeSinceStart > TimeSpan.FromSeconds(_ParTime)) && lastParItem != null)
                        || ((newItem.TimeSinceStart <= TimeSpan.FromSeconds(_ParTime)) && lastParItem == null))
                    {
                        App.Logger.Debug("Adding item to Items collection when par is enabled.");
                        AddItem(newItem);

                    }
                    else if ((newItem.TimeSinceStart <= TimeSpan.FromSeconds(_ParTime)) && lastParItem != null)
                    {
                        App.Logger.Debug("Inserting item to Items collection when par is enabled.");
                        InsertItem(newItem, Items.IndexOf(lastParItem));
                    }
                    else if ((newItem.TimeSinceStart > TimeSpan.FromSeconds(_ParTime)) && lastParItem == null)
                    {
                        App.Logger.Debug("Something is broken. Adding item even though no par was found.");
                        AddItem(newItem);
                    }
                }
                else
                {
                    App.Logger.Debug("Adding item to Items collection.");
                    AddItem(newItem);
                }
            }
            catch (Exception ex)
            {
                // A failure here, such as having no totals row, drops the shot without using a
                // shot number.
                App.Logger.Debug(ex.ToString());
                return;
            }

            LastShotNumber++;
            AddToTotals(newItem);
            AddToBillboardView(newItem);
            OnPropertyChanged("BillboardTotal");
        }

        /// <summary>
        /// Creates the billboard on first use and zeroes every field. AddToBillboardView relies on
        /// FirstShotTime being zero to capture the next first shot.
        /// </summary>
        public void ZeroOutBillboard()
        {
            if (BillboardTotal == null)
            {
                BillboardTotal = new BillBoardTotalItem();
            }
            BillboardTotal.NumberOfShots = 0;
            BillboardTotal.StringNumber = 0;
            BillboardTotal.TotalTime = TimeSpan.Zero;
            BillboardTotal.FirstShotTime = TimeSpan.Zero;
            BillboardTotal.TimeColor = "";
            OnPropertyChanged("BillboardTotal");
        }

        /// <summary>
        /// Shows a countdown value in the billboard's time field. The other billboard fields are
        /// left unchanged.
        /// </summary>
        public void CountDownBillboard(double time)
        {
            if (BillboardTotal == null)
            {
                BillboardTotal = new BillBoardTotalItem();
            }
            BillboardTotal.TotalTime = TimeSpan.FromSeconds((time));
            OnPropertyChanged("BillboardTotal");
        }

        /// <summary>
        /// Only exact ShotTimerItem instances update the billboard. The first shot time is captured
        /// while the field is still zero. The shot count shown is the shot's own number, not a
        /// running count. Total time is this shot's time since start.
        /// </summary>
        private void AddToBillboardView(TimerItem item)
        {
            if (BillboardTotal == null)
            {
                BillboardTotal = new BillBoardTotalItem();
            }
            if (item.GetType() != typeof(ShotTimerItem)) { return; }
            var lItem = (ShotTimerItem)item;
            if (BillboardTotal.FirstShotTime == TimeSpan.Zero)
            {
                BillboardTotal.FirstShotTime = lItem.TimeSinceStart;
            }

            BillboardTotal.NumberOfShots = lItem.ShotNumber;
            BillboardTotal.StringNumber = lItem.StringNumber;
            BillboardTotal.TotalTime = lItem.TimeSinceStart;
        }

        /// <summary>
        /// Called when properties are changed on the ScoreSettings instance.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScoreSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A new score type is copied to every totals row, and places are ranked again, because
            // the ranking order depends on the type the rows share.
            if (e.PropertyName == nameof(ScoreSettingsViewModel.ScoreType))
            {
                lock (ItemsLock)
                {
                    foreach (var item in Items.Where(i => i is TotalsTimerItem))
                    {
                        ((TotalsTimerItem)item).ScoreType = _ScoreSettings.ScoreType;
                    }
                }
                RankStringTotals();
            }
        }

        #endregion

        /// <summary>
        /// Creates a new TotalsTimerItem.
        /// </summary>
        private void CreateTotalsItem(bool replaced)
        {
            // Each string gets a new StringID. The rows created after this copy it from _StringID.
            _StringID = Guid.NewGuid();
            // Numbering starts at 1 when no totals row exists, advances otherwise, and stays the
            // same when replaced is true. If Start removes an empty string 2, the new row is
            // string 2 again.
            if (Items.Where(i => i.GetType() == typeof(TotalsTimerItem)).LastOrDefault() == null)
            {
                CurrentString = 1;
            }
            else if (!replaced)
            {
                CurrentString++;
            }
            var newItem = new TotalsTimerItem
            {
                StringNumber = CurrentString,
                Time = LastStartTime,
                StartDate = DateTime.UtcNow,
                Sequence = GetItemCount() + 1,
                ScoreType = ScoringType.None,
                Expanded = true,
                StringID = _StringID,
                Uploaded = false,
                ScoreSchema = ScoringSchema.CreateNewSchema(Newtonsoft.Json.JsonConvert.SerializeObject(App.ViewModelLocator.ScoreSettings.SelectedScoringSchema), true)
            };
            // The row is added on the main thread. The billboard is reset straight away to show
            // the new string number.
            Device.BeginInvokeOnMainThread(() =>
            {
                AddItem(newItem);
            });
            ZeroOutBillboard();
            BillboardTotal.StringNumber = newItem.StringNumber;
            OnPropertyChanged("BillboardTotal");
        }

        /// <summary>
        /// Starts the timer. 
        /// </summary>
        public void Start()
        {
            // Ignored while Start is disabled, for example during shot recovery or a firmware
            // update.
            if (!IsStartEnabled)
            {
                return;
            }

            // Raises mic sensitivity to the start-tone level. Detector_ShotDetected restores the
            // user's value once the tone is matched or given up on.
            _TimerSettings.MicSensitivity = _TimerSettings.StartToneSensitivity;

            // Per-string shot state is reset so numbering and splits begin fresh.
            LastShotNumber = 0;
            PreviousShot = null;
            IsTimerStarted = true;
            LastStartTime = DateTime.Now;
            App.Logger.Debug("Timer start time: " + LastStartTime.ToString("MM/dd/yyyy hh:mm:ss.fff tt"));
            // A Bluetooth device times its own start, so no start tone is awaited. With the phone,
            // the next sound is treated as the tone.
            if (BluetoothDetector != null)
            {
                WaitingForStartTone = false;
                BluetoothDetector.Start();
            }
            else
            {
                WaitingForStartTone = true;
            }

            var lastItem = Items.LastOrDefault();

            // An empty list always opens string 1.
            if (lastItem == null)
            {
                CreateTotalsItem(false);
                return;
            }

            try
            {

                // Without repeat mode, an unused string is reused. If the last row is a totals row
                // with no shots, it is removed and opened again with the same number. Pressing
                // Start twice without firing leaves one string.
                if (_TimerSettings.RepeatEnabled == false)
                {
                    if (lastItem.GetType() == typeof(TotalsTimerItem))
                    {
                        TotalsTimerItem lastTotalsItem = (TotalsTimerItem)lastItem;
                        if (lastTotalsItem.ShotCount < 1)
                        {
                            // Start was hit multiple times in a string.
                            // Replace empty string with the new time.
                            Items.Remove(lastTotalsItem);
                            CreateTotalsItem(true);
                            return;
                        }
                        CreateTotalsItem(false);
                        return;
                    }
                    else if (lastItem.GetType() == typeof(ParExpiredTimerItem))
                    {
                        //if there's more than just the original totals item, and at least one shot created, create a new string
                        if (Items.ToList().Where(i => i.StringNumber == lastItem.StringNumber).ToList().Count > 2)
                        {
                            CreateTotalsItem(false);
                            return;
                        }
                        else
                        {
                            Items.Remove(lastItem);
                            Items.Remove(Items.Last());
                            CreateTotalsItem(true);
                            return;
                        }
                    }
                    else
                    {
                        CreateTotalsItem(false);
                        return;
                    }
                }
                else
                {
                    CreateTotalsItem(false);
                    return;
                }
            }

            catch
            {
                // Any failure while deciding still opens a new string, so Start always gives shots
                // a totals row to land in.
                CreateTotalsItem(false);
            }

        }

        /// <summary>
        /// Stops the timer. 
        /// </summary>
        public async void Stop(bool announceIfRequired = true)
        {
            // Clears the running and countdown state; that is all it does to the detectors. The
            // optional announcement is awaited afterwards.
            IsTimerStarted = false;
            ShowingCountdownTimer = false;
            CountDownTimerValue = "";

            if (_TimerSettings.AnnounceMode == AnnouncementMode.OnTimerStop && announceIfRequired)
            {
                await AnnounceOnStopAsync();
            }
        }





        /// <summary>
        /// Says a phrase depending on the <see cref="AnnouncementMetric"/>.
        /// </summary>
        /// <returns></returns>
        async Task AnnounceOnStopAsync()
        {
            // Builds a script with one block for the chosen metric and runs it with the shared
            // token. The token is renewed first if it was cancelled. A metric not listed here
            // gives an empty script. Errors are only logged.
            if (_ScriptCancellation.IsCancellationRequested)
            {
                _ScriptCancellation = new CancellationTokenSource();
            }
            // Create a script.
            var script = new Script();
            if (_TimerSettings.AnnounceMetric == AnnouncementMetric.CurrentStringTotalRawTime)
            {
                script.Blocks.Add(new AnnounceTotalTime());
            }
            else if (_TimerSettings.AnnounceMetric == AnnouncementMetric.CurrentStringFirstShotTime)
            {
                script.Blocks.Add(new AnnounceFirstShotTime());
            }
            else if (_TimerSettings.AnnounceMetric == AnnouncementMetric.CurrentStringNumberOfShotBeforePar)
            {
                script.Blocks.Add(new AnnounceShotCountBeforePar());
            }
            else if (_TimerSettings.AnnounceMetric == AnnouncementMetric.AllStringsTotalRawTime)
            {
                script.Blocks.Add(new AnnounceAllStringsTotalTime());
            }
            try
            {
                await script.Execute(cancellationToken: _ScriptCancellation.Token);
            }
            catch (Exception ex)
            {
                App.Logger.Debug("Error in AnnounceOnStopAsync: " + ex.ToString());
            }
        }

        /// <summary>
        /// Handles Volume Button Press 
        /// </summary>
        /// <param name="button">button pressed</param>
        public void HandleVolumeButtonPress(VolumeButton button)
        {

            // Any button other than VolumeUp uses the volume-down action.
            if (button == VolumeButton.VolumeUp)
            {
                PerformVolumeButtonAction(_TimerSettings.VolumeUpAction);
            }
            else
            {
                PerformVolumeButtonAction(_TimerSettings.VolumeDownAction);
            }

        }

        private void PerformVolumeButtonAction(VolumeButtonAction action)
        {
            switch (action)
            {
                case VolumeButtonAction.StartTimer:
                    App.Logger.Event(LoggerEventName.VolumeUsedToStartTimer);
                    // The script runs on the thread pool, so the caller is not held while it runs.
                    // Actions not listed here do nothing.
                    Task.Run(async () => { await ExecuteTimerScript(null); });
                    break;
                case VolumeButtonAction.StopTimer:
                    Stop();
                    break;
            }
        }

        /// <summary>
        /// Clears the Items list. 
        /// </summary>
        public void Clear()
        {
            //deleted temp pics 
            foreach (var total in Items.Where(i => i is TotalsTimerItem))
            {
                // Each attachment's Source is used as a file path. A failed delete is logged, and
                // the remaining files are still tried.
                if (((TotalsTimerItem)total).Attachments.Count > 0)
                {
                    foreach (var pic in ((TotalsTimerItem)total).Attachments)
                    {
                        try
                        {
                            System.IO.File.Delete(pic.Source);
                        }
                        catch (Exception ex)
                        {
                            App.Logger.Debug("Error deleting pic - " + ex.ToString());
                        }
                    }
                }
            }

            IsTimerStarted = false;
            // Items is cleared on the main thread. ItemsCollection_Changed then clears
            // DisplayItems as well.
            ClearAllItems();
            CurrentString = 0;
            PreviousShot = null;
            if (BluetoothDetector != null)
            {
                BluetoothDetector.ClearDisconnectedLog();
            }
        }

        /// <summary>
        /// Disposes the countdown timer on the passed script
        /// </summary>
        /// <param name="script"></param>
        public void DisposeTimer(Script script)
        {
            // Only the first CountDownBlock in the script is disposed.
            if (script.Blocks.Where(i => i.GetType() == typeof(CountDownBlock)).Any())
            {
                var timer = script.Blocks.Where(i => i.GetType() == typeof(CountDownBlock)).FirstOrDefault() as CountDownBlock;
                timer.DisposeCountdownTimer();
            }
        }

        public async Task ExecuteTimerScript(Script script = null)
        {
            // Runs a timer script with the shared cancellation token, which is renewed first if it
            // was cancelled. DisposeTimer is registered on the token, so cancelling also stops any
            // countdown.
            if (_ScriptCancellation.IsCancellationRequested)
            {
                _ScriptCancellation = new CancellationTokenSource();
            }
            // The lambda captures the script variable, not its current value. When script is null
            // here, the callback still sees the script assigned below.
            _ScriptCancellation.Token.Register(() => { DisposeTimer(script); });
            if (script == null)
            {
                // Without a script, the factory builds one. Its par time and expected shot count
                // are saved for par rows and shot-par placement.
                var _ScriptArgs = ScriptFactory.MakeTimerScript(BluetoothDetector != null);
                _ParTime = _ScriptArgs.ParTime;
                script = _ScriptArgs.Script;
                _ExpectedShotCount = _ScriptArgs.ExpectedShotCount;
                if (BluetoothDetector != null)
                {
                    if (_TimerSettings.ParMode == TimerParMode.Time || _TimerSettings.ParMode == TimerParMode.TimeOrShots || _TimerSettings.ParMode == TimerParMode.TimeAndShots)
                    {
                        // Time-based par modes send the par in milliseconds, so 2.5 s becomes
                        // 2500. All other modes send zero.
                        BluetoothDetector.ParTimeMilliseconds = (uint)(_ScriptArgs.ParTime * 1000);
                    }
                    else
                    {
                        BluetoothDetector.ParTimeMilliseconds = 0;
                    }
                }
            }
            //timer simulations
            if (script.Blocks.Where(i => i.GetType() == typeof(Beep) || i.GetType() == typeof(BeepForDuration)).Any())
            {
                // Changes the script passed in: once a beep block is present, every message block
                // is dropped.
                script.Blocks.RemoveAll(i => i.GetType() == typeof(MessageBlock));
            }

            try
            {
                //if the script has an external device configured, pass the deviceid.. otherwise don't.
                if (script.Parameters.Any(i => i is DeviceIdScriptParameter))
                {
                    // The device id parameter's value is cast straight to Guid and passed to
                    // Execute.
                    var deviceId = (Guid)script.Parameters.Where(i => i is DeviceIdScriptParameter).First().Value;
                    await script.Execute(deviceId, _ScriptCancellation.Token);
                }
                else
                {
                    await script.Execute(cancellationToken: _ScriptCancellation.Token);
                }
            }
            catch (Exception ex)
            {
                App.Logger.Debug("Error in ExecuteTimerScript: " + ex.ToString());
            }
        }

        /// <summary>
        /// Cancellation also disposes the countdown through the callback registered in
        /// ExecuteTimerScript. An exception from Cancel is only logged.
        /// </summary>
        public void CancelTimerScript()
        {
            try
            {
                _ScriptCancellation.Cancel();
            }
            catch (Exception ex)
            {
                App.Logger.Debug("Error in CancelTimerScript: " + ex.ToString());
            }
        }

        /// <summary>
        /// Adds a Par Time Expired item to the list
        /// </summary>
        public void ShowParTimeExpired()
        {
            // The par row is stamped at LastStartTime plus the par seconds, in the current string.
            // InjectParItem places it in time order.
            var parItem = new ParExpiredTimerItem
            {
                Sequence = GetItemCount() + 1,
                Time = LastStartTime.AddSeconds(_ParTime),
                TimeSinceStart = TimeSpan.FromSeconds(_ParTime),
                StringNumber = CurrentString,
                shotType = "timePar",
                StringID = _StringID,
                Uploaded = false
            };
            InjectParItem(parItem);
        }

        public void ShowShotParReached()
        {
            // Stamped with the time of the last accepted shot, and records the expected shot count
            // the par was based on.
            var parItem = new ShotParExpiredTimerItem
            {
                Sequence = GetItemCount() + 1,
                Time = PreviousShot.Time,
                StringNumber = CurrentString,
                shotType = "shotPar",
                StringID = _StringID,
                ParShotCount = _ExpectedShotCount,
                Uploaded = false
            };
            InjectParItem(parItem);
        }

        /// <summary>
        /// Hands the whole Items collection, every string and row type, to the uploader.
        /// </summary>
        public async Task<Boolean> UploadStringsAsAGroup()
        {
            var uploader = new ServerUpload();
            return await uploader.UploadAsAGroup(Items);
        }

        public async Task<Boolean> UploadStringsIndividually()
        {
            var uploader = new ServerUpload();
            return await uploader.UploadIndividually(Items);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// On the main thread, finds the totals row of the item's string. With no such row, the
        /// item is removed again. For a shot, the total time becomes its time since start and the
        /// count becomes its shot number; shot 1 also sets the first shot time. Shot 3 at 4.1 s
        /// gives a count of 3 and a total of 4.1 s. Places are then ranked again.
        /// </summary>
        private void AddToTotals(TimerItem item)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var totalItem = GetLastItemOfType<TotalsTimerItem>(i => i is TotalsTimerItem && ((TotalsTimerItem)i).StringNumber == item.StringNumber);
                if (totalItem == null)
                {
                    RemoveItem(item);
                    return;
                }

                if (item is ShotTimerItem)
                {
                    ShotTimerItem shot = (ShotTimerItem)item;
                    totalItem.TotalTime = shot.TimeSinceStart;
                    if (shot.ShotNumber == 1)
                    {
                        // First shot received.
                        totalItem.FirstShotTime = shot.TimeSinceStart;
                    }
                    totalItem.ShotCount = shot.ShotNumber;

                    //trigger re-ordering the list after a shot is detected
                    RankStringTotals();
                }
            });
        }

        /// <summary>
        /// Gets the last timer item of type T in the Items collection that matches the search.
        /// </summary>
        /// <typeparam name="T">type of item to find</typeparam>
        /// <returns></returns>
        T GetLastItemOfType<T>(Func<TimerItem, bool> search) where T : TimerItem
        {
            // A null search returns the last item of type T. Otherwise the search filters first.
            lock (ItemsLock)
            {
                if (search == null)
                {
                    return Items.LastOrDefault(i => i is T) as T;
                }
                return Items.Where(search).LastOrDefault(i => i is T) as T;
            }
        }


        /// <summary>
        /// Same as GetLastItemOfType, but reads DisplayItems and does not take ItemsLock.
        /// </summary>
        T GetLastItemOfTypeFromDisplay<T>(Func<TimerItem, bool> search) where T : TimerItem
        {
            if (search == null)
            {
                return DisplayItems.LastOrDefault(i => i is T) as T;
            }
            return DisplayItems.Where(search).LastOrDefault(i => i is T) as T;

        }

        void InjectParItem(TimerItem parItem)
        {
            // Par time was reached before any timer item.
            TimerItem itemToAddParTimeBefore = Items.Where(i => i.Time > parItem.Time).FirstOrDefault();
            // Finds the first row whose Time is later than the par row's and inserts before it,
            // which keeps Items in time order. With shots at 2.0 s and 3.5 s and par at 3 s, the
            // par row lands before the 3.5 s shot. If no row is later, it is appended.
            int index = Items.IndexOf(itemToAddParTimeBefore);
            if (itemToAddParTimeBefore != null)
            {
                InsertItem(parItem, index);
            }
            else
            {
                AddItem(parItem);
            }
        }

        void AddItem<T>(T newItem) where T : TimerItem
        {
            // The add is posted to the main thread. ShotConfirmed fires at once on the calling
            // thread, so a handler can run before the shot is in Items.
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (ItemsLock)
                {
                    Items.Add(newItem);
                }
            });
            // Only an exact ShotTimerItem raises ShotConfirmed; par, totals and other rows do not.
            if (newItem.GetType() == typeof(ShotTimerItem) && ShotConfirmed != null)
            {
                ShotConfirmed(this, new EventArgs());
            }
        }

        void InsertItem<T>(T item, int index) where T : TimerItem
        {
            // The index comes from Items at the time of the call, before the posted insert runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (ItemsLock)
                {
                    Items.Insert(index, item);
                }
            });
            if (item.GetType() == typeof(ShotTimerItem) && ShotConfirmed != null)
            {
                ShotConfirmed(this, new EventArgs());
            }
        }

        void RemoveItem<T>(T item) where T : TimerItem
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (ItemsLock)
                {
                    // The Contains check means removing an item that is not present, such as one
                    // removed twice, does nothing.
                    if (Items.Contains(item)) { Items.Remove(item); }
                }
            });
        }

        int GetItemCount()
        {
            // Used for Sequence numbers, which are the count at creation time plus one.
            int count = 0;
            lock (ItemsLock)
            {
                count = Items.Count;
            }
            return count;
        }

        void ClearAllItems()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (ItemsLock)
                {
                    Items.Clear();
                }
            });
        }

        public void RankStringTotals()
        {
            // Places are set for every totals row. If all rows share one score type, that type
            // decides the order; mixed types fall back to raw total time. Hit factor ranks highest
            // first. Time plus penalties and raw time rank lowest first. Raw totals of 5.2, 4.8
            // and 6.0 s get places 2, 1 and 3.
            Device.BeginInvokeOnMainThread(() =>
            {
                lock (ItemsLock)
                {
                    List<TotalsTimerItem> _AllTotalItems = Items.Where(i => i is TotalsTimerItem).Cast<TotalsTimerItem>().ToList();
                    if (_AllTotalItems.Any())
                    {
                        ScoringType _CurrentScoreType = _AllTotalItems[0].ScoreType;
                        foreach (TotalsTimerItem _Total in _AllTotalItems)
                        {
                            if (_Total.ScoreType != _CurrentScoreType)
                            {
                                _CurrentScoreType = ScoringType.None;
                                break;
                            }
                        }

                        if (_CurrentScoreType == ScoringType.PointsWithHitFactor)
                        {
                            _AllTotalItems = _AllTotalItems.OrderByDescending(t => t.HitFactor).ToList();
                        }
                        else if (_CurrentScoreType == ScoringType.TimePlusPenalties)
                        {
                            _AllTotalItems = _AllTotalItems.OrderBy(t => t.TotalWithPenalties).ToList();
                        }
                        else
                        {
                            _AllTotalItems = _AllTotalItems.OrderBy(t => t.TotalTime).ToList();
                        }

                        var place = 1;
                        foreach (var i in _AllTotalItems)
                        {
                            i.Place = place;
                            place += 1;
                        }
                    }
                }
            });
        }

        #endregion

        #region Helpers

        static double GetRandomDouble(double minimum, double maximum)
        {
            // Scales NextDouble, which lies in [0, 1), into [minimum, maximum).
            return _Random.NextDouble() * (maximum - minimum) + minimum;
        }

        static int GetRandomInt(int minimum, int maximum)
        {
            // The maximum is exclusive, as Random.Next defines it.
            return _Random.Next(minimum, maximum);
        }

        #endregion

        #region Fields

        public Command ItemSelectedCommand;

        public Command RemoveShotCommand;

        public Command MarkBadShotCommand;

        /// <summary>
        /// Set by CreateTotalsItem for each new string. Shot, par and recovery rows created
        /// afterwards copy it.
        /// </summary>
        Guid _StringID;

        /// <summary>
        /// Par time in seconds from the last built script. It is used for par rows and par
        /// placement.
        /// </summary>
        double _ParTime;

        /// <summary>
        /// Shot count from the last built script. Shot-par rows and their display position use it.
        /// </summary>
        int _ExpectedShotCount;

        bool _IsTimerStarted, _IsStartEnabled, _IsTimerWaiting, _IsMicrophoneChanging, _Uploading;

        DateTime _LastStartTime;

        int _LastShotNumber;

        bool _WaitingForStartTone;

        private int _CurrentString;

        private string _GroupName;

        ShotDetector _Detector;

        BluetoothShotDetector _BluetoothDetector;

        ObservableCollection<TimerItem> _Items;

        ObservableCollection<TimerItem> _DisplayItems;

        Dictionary<String, String> _SaveModes;

        CancellationTokenSource _ScriptCancellation;

        TimerSettingsViewModel _TimerSettings;

        ScoreSettingsViewModel _ScoreSettings;

        GeneralSettingsViewModel _GeneralSettings;

        AccountPageViewModel _Account;

        CallTargetsViewModel _CallTargets;

        bool _ShowingCountdownTimer;

        bool _AwaitingShotRecovery;

        string _CountDownTimerValue;

        string _UploadUrl;

        private bool _BillBoardViewShowing;

        BillBoardTotalItem _BillboardTotal;

        ShotTimerItem _PreviousShot;

        KeyValuePair<String, String> _SelectedSaveMode;

        #endregion

        #region Properties

        /// <summary>
        /// Private; only the constructor and the Bluetooth setup code use it.
        /// </summary>
        ShotDetector Detector
        {
            get => _Detector;
            set
            {
                if (Equals(_Detector, value))
                {
                    return;
                }

                _Detector = value;

                OnPropertyChanged();
            }
        }

        public BluetoothShotDetector BluetoothDetector
        {
            get => _BluetoothDetector;
            private set
            {
                if (Equals(_BluetoothDetector, value))
                {
                    return;
                }

                _BluetoothDetector = value;

                OnPropertyChanged();
            }
        }

        public ObservableCollection<TimerItem> Items
        {
            get => _Items;
            private set
            {
                if (Equals(Items, value))
                {
                    return;
                }

                _Items = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CanClear is raised too, because it is computed from DisplayItems.
        /// </summary>
        public ObservableCollection<TimerItem> DisplayItems
        {
            get => _DisplayItems;
            private set
            {
                if (Equals(DisplayItems, value))
                {
                    return;
                }

                _DisplayItems = value;

                OnPropertyChanged(nameof(CanClear));

                OnPropertyChanged();
            }
        }



        public Dictionary<String, String> SaveModes

        {

            get => _SaveModes;

            private set

            {

                if (Equals(SaveModes, value))

                {

                    return;

                }



                _SaveModes = value;
                // SaveModeList is derived from this dictionary, so it is raised as well.
                OnPropertyChanged(nameof(SaveModeList));

                OnPropertyChanged();

            }

        }

        public bool IsTimerStarted

        {

            get => _IsTimerStarted;

            set

            {

                if (value == _IsTimerStarted) { return; }

                _IsTimerStarted = value;

                // ShowStopButton depends on this flag, so it is raised as well.
                OnPropertyChanged(nameof(IsTimerStarted));
                OnPropertyChanged(nameof(ShowStopButton));

            }

        }

        public bool IsStartEnabled
        {
            get => _IsStartEnabled;

            set
            {
                if (value == _IsStartEnabled) { return; }

                _IsStartEnabled = value;

                OnPropertyChanged(nameof(IsStartEnabled));

                // Disabling Start while the timer runs also stops it, except during shot recovery.
                if (value == false && IsTimerStarted == true && AwaitingShotRecovery == false)
                {
                    Stop();
                }
            }
        }

        public bool IsTimerWaiting
        {
            get => _IsTimerWaiting;

            set
            {
                if (value == _IsTimerWaiting) { return; }

                _IsTimerWaiting = value;

                OnPropertyChanged(nameof(IsTimerWaiting));
            }
        }

        public bool IsMicrophoneChanging
        {
            get => _IsMicrophoneChanging;

            set
            {
                if (value == _IsMicrophoneChanging) { return; }

                _IsMicrophoneChanging = value;
                OnPropertyChanged(nameof(IsMicrophoneChanging));
            }
        }

        /// <summary>
        /// Returns true if any <see cref="TimerItem"/> is present in the list.
        /// </summary>
        public bool CanClear => DisplayItems.Any() && AwaitingShotRecovery == false;

        public bool Uploading
        {
            get => _Uploading;

            set
            {
                if (value == _Uploading) { return; }

                _Uploading = value;
                OnPropertyChanged(nameof(Uploading));
            }
        }

        public DateTime LastStartTime
        {
            get => _LastStartTime;
            set
            {
                if (value == _LastStartTime) { return; }
                _LastStartTime = value;
                // Keeps an attached device's start time in step with every change here.
                if (BluetoothDetector != null) { BluetoothDetector.StartTime = value; }
                OnPropertyChanged();
            }
        }

        public int LastShotNumber
        {
            get => _LastShotNumber;
            set
            {
                if (value == _LastShotNumber) { return; }
                _LastShotNumber = value;
                OnPropertyChanged();
            }
        }

        public bool WaitingForStartTone
        {
            get => _WaitingForStartTone;
            set
            {
                if (value == _WaitingForStartTone) { return; }

                _WaitingForStartTone = value;
                OnPropertyChanged(nameof(WaitingForStartTone));
            }
        }

        public int CurrentString
        {
            get => _CurrentString;
            set
            {
                if (value == _CurrentString) { return; }

                _CurrentString = value;
                OnPropertyChanged(nameof(CurrentString));
            }
        }

        public string GroupName
        {
            get => _GroupName;
            set
            {
                if (value == _GroupName) { return; }

                _GroupName = value;
                OnPropertyChanged(nameof(GroupName));
            }
        }

        public bool ShowStopButton
        {
            get
            {
                // Shown while timing or counting down, and hidden during shot recovery.
                return (_IsTimerStarted || _ShowingCountdownTimer) && !_AwaitingShotRecovery;
            }
        }

        public bool ShowingCountdownTimer
        {
            get
            {
                return _ShowingCountdownTimer;
            }
            set
            {
                if (value == _ShowingCountdownTimer) { return; }

                _ShowingCountdownTimer = value;
                OnPropertyChanged(nameof(ShowingCountdownTimer));
                // ShowStopButton is derived from this flag and is raised with it.
                OnPropertyChanged(nameof(ShowStopButton));
            }
        }

        public bool AwaitingShotRecovery
        {
            get
            {
                return _AwaitingShotRecovery;
            }
            set
            {
                if (value == _AwaitingShotRecovery) { return; }

                _AwaitingShotRecovery = value;
                // CanClear and ShowStopButton both read this flag, so they are raised with it.
                OnPropertyChanged(nameof(CanClear));
                OnPropertyChanged(nameof(AwaitingShotRecovery));
                OnPropertyChanged(nameof(ShowStopButton));
            }
        }

        public string CountDownTimerValue
        {
            get
            {
                return _CountDownTimerValue;
            }
            set
            {
                if (value == _CountDownTimerValue) { return; }

                _CountDownTimerValue = value;
                OnPropertyChanged(nameof(CountDownTimerValue));
            }
        }

        public string UploadUrl
        {
            get
            {
                return _UploadUrl;
            }
            set
            {
                if (value == _UploadUrl) { return; }

                _UploadUrl = value;
                OnPropertyChanged(nameof(UploadUrl));
            }
        }

        public bool BillBoardViewShowing

        {

            get => _BillBoardViewShowing;

            set

            {

                if (value == _BillBoardViewShowing) { return; }

                _BillBoardViewShowing = value;

                OnPropertyChanged(nameof(BillBoardViewShowing));

            }

        }

        public BillBoardTotalItem BillboardTotal
        {

            get => _BillboardTotal;

            set

            {

                if (Equals(_BillboardTotal, value))

                {

                    return;

                }



                _BillboardTotal = value;

                OnPropertyChanged(nameof(BillboardTotal));

            }

        }

        /// <summary>
        /// The last accepted shot. Splits and anti-echo are measured from it, and Start clears it.
        /// </summary>
        ShotTimerItem PreviousShot
        {

            get => _PreviousShot;

            set

            {

                if (Equals(_PreviousShot, value))

                {

                    return;

                }



                _PreviousShot = value;

                OnPropertyChanged(nameof(PreviousShot));

            }

        }

        #endregion
    }
}
