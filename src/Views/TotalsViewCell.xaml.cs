/*
 * A list cell for a TotalsTimerItem with two actions. A score tap stops the shot timer and
 * broadcasts the bound item so a subscriber can open a score dialog. A picture tap stops a running
 * timer and takes a photo if the item has no attachments yet. That photo is saved under the
 * documents folder and recorded as an attachment, and then an image gallery for the item opens.
 */
using System;
using System.IO;

using Plugin.Media;
using Plugin.Media.Abstractions;

using CalroMex.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TotalsViewCell : ViewCell
    {
        public TotalsViewCell()
        {
            InitializeComponent();

            // Both tap commands pass this cell as the sender and null event args; neither handler
            // reads them.
            ScoreLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => OpenScoreDialog(this, null))
            });

            PictureLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => TakePicture(this, null))
            });
        }

        public void OpenScoreDialog(object sender, TappedEventArgs e)
        {
            // The timer script is cancelled and the timer stopped here without checking
            // IsTimerStarted, unlike TakePicture.
            App.ViewModelLocator.ShotTimer.CancelTimerScript();
            App.ViewModelLocator.ShotTimer.Stop(false);

            // The bound item is the message payload, so the subscriber knows which row's score to
            // edit.
            MessagingCenter.Send<object, object>(this, "OPEN_SCORE_DIALOG", BindingContext);
        }

        void ScoreButtonClicked(object sender, EventArgs args) => OpenScoreDialog(sender, null);
        void PhotosButtonClicked(object sender, EventArgs args) => TakePicture(sender, null);

        public async void TakePicture(object sender, TappedEventArgs e)
        {
            if (App.ViewModelLocator.ShotTimer.IsTimerStarted)
            {
                App.ViewModelLocator.ShotTimer.CancelTimerScript();
                App.ViewModelLocator.ShotTimer.Stop(false);
            }

            MediaFile photo = null;
            // The binding context must be a TotalsTimerItem; this cast is outside both try blocks.
            var context = (TotalsTimerItem)BindingContext;
            // A photo is taken only when the item has zero attachments; otherwise the gallery
            // opens directly.
            if (context.Attachments.Count < 1)
            {
                try
                {
                    photo = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                    {
                        PhotoSize = PhotoSize.Custom,
                        CustomPhotoSize = 10
                    });

                    // A null photo skips saving, but the gallery still opens below.
                    if (photo != null)
                    {
                        string path = string.Empty;
                        using (var ms = new MemoryStream())
                        {
                            using (var stream = photo.GetStream())
                            {
                                // The bytes are buffered in memory so the media file can be
                                // disposed before the output file is written.
                                stream.CopyTo(ms);
                            }
                            photo.Dispose();

                            // With no attachments the suffix is always "-1", e.g. StringNumber "4"
                            // gives a name ending "_4-1.jpg".
                            string fileName = $"{context.Time:yyyy-MM-dd}_" + context.StringNumber + "-" + (context.Attachments.Count + 1) + ".jpg";
                            path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), fileName);

                            System.IO.File.WriteAllBytes(path, ms.ToArray());
                        }

                        context.Attachments.Add(new Attachment()
                        {
                            Source = path,
                            Name = "Picture",
                            StringNumber = context.StringNumber,
                        });
                    }
                }
                catch
                {
                    // Any failure while capturing, copying or writing ends here, and the gallery
                    // still opens afterward.
                    await App.ViewModelLocator.DialogService.ShowError("There was a problem taking the picture. Please try again.", "Error", "OK");
                }
            }

            try
            {
                // Any exception from pushing the gallery page is caught and ignored.
                await App.Navigation.PushAsync(new ImageGalleryView(context));
            }
            catch { }
        }
    }
}
