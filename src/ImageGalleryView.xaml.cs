/*
 * Shows and manages the photos attached to one timer total. The page binds to the total it is
 * given and lists its Attachments in a flow grid. Camera photos are saved as JPEG files in the
 * documents folder and added to that same collection. The delete button switches all attachments
 * between a browse mode, where a tap opens a carousel, and a selection mode, where taps mark items
 * and a second press deletes the marked ones after confirmation. Leaving the page either removes
 * the total's preview item from the shot timer when no photos remain, or sends the collection as
 * "ADD_PICTURES" and then pops the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using CalroMex.Services;
using Xamarin.Essentials;
using CalroMex.Models;
using Plugin.Media;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImageGalleryView : ContentPage
	{
        /// <summary>
        /// Fetched once from DependencyService, so every later call relies on an implementation
        /// being registered.
        /// </summary>
        IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        public ImageGalleryView (TotalsTimerItem total)
		{
            InitializeComponent();
            
            BindingContext = total;

            ToolbarItems.Add(new ToolbarItem("", "help.png", () => { OpenHelpPage(); }));

            // The grid shows the same collection that the handlers below edit, so added and
            // removed photos appear without rebinding.
            ImageListView.FlowItemsSource = total.Attachments;
            ImageListView.FlowColumnExpand = DLToolkit.Forms.Controls.FlowColumnExpand.None;

            TakePhotoButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => TakePhotoButton_Clicked(this, new EventArgs()))
            });

            DeletePhotoButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => DeletePhotoButton_Clicked(this, new EventArgs()))
            });

            // Portrait is forced here and released in OnDisappearing, so the lock lasts only while
            // the page is shown.
            Orientation.ForcePortrait();
        }

        void OpenHelpPage()
        {
            // IsBluetooth is nullable: true opens the Bluetooth manual, while false or null opens
            // the audio-jack manual.
            if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.manuals.example/manual-bluetooth-shot-timer/#photos"));
            }
            else if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false || App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == null)
            {
                Device.OpenUri(new Uri("http://www.manuals.example/manual-audio-jack-shot-timer/#photos"));
            }
        }

        protected override void OnDisappearing()
        {
            Orientation.UnlockOrientation();
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            BackImage_Tapped(this, EventArgs.Empty);
            // Returning true cancels the default back navigation, so BackImage_Tapped does the
            // cleanup or messaging before it pops the page itself.
            return true;
        }

        async void TakePhotoButton_Clicked(object sender, EventArgs e)
        {
            TotalsTimerItem total = (TotalsTimerItem)BindingContext;

            // In Plugin.Media, a Custom size of 10 scales the photo to 10 percent. The result is
            // null when the user cancels.
            var photo = await CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions() { PhotoSize = Plugin.Media.Abstractions.PhotoSize.Custom, CustomPhotoSize = 10 });

            if (photo != null)
            {
                using (var memoryStream = new MemoryStream())
                {
                    // The bytes are copied into memory first so the photo can be disposed before
                    // the file is written.
                    using (var stream = photo.GetStream())
                    {
                        stream.CopyTo(memoryStream);
                    }
                    photo.Dispose();

                    // The numbering starts at the attachment count plus one and climbs until the
                    // name is free. With two attachments and StringNumber 3, it tries
                    // "<date>_3-3.jpg" first and then "_3-4.jpg" if that file exists.
                    var number = total.Attachments.Count;
                    string fileName, filePath;
                    do
                    {
                        number++;
                        fileName = string.Format("{0:yyyy-MM-dd}_" + total.StringNumber.ToString() + "-" + number.ToString(), total.Time) + ".jpg";
                        filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
                    }
                    while (File.Exists(filePath));
                    File.WriteAllBytes(filePath, memoryStream.ToArray());

                    total.Attachments.Add(new Attachment
                    {
                        Source = filePath,
                        Name = "Picture",
                        StringNumber = total.StringNumber
                    });
                }
            }
        }

        async void BackImage_Tapped(object sender, EventArgs e)
        {
            TotalsTimerItem total = (TotalsTimerItem)BindingContext;

            if(total.Attachments.Count < 1)
            {
                // An empty gallery drops the matching preview entry from both Items and
                // DisplayItems. The match needs the exact type and the same StringNumber.
                TimerItem item = App.ViewModelLocator.ShotTimer.Items.Where(x => x.GetType() == typeof(ImagesPreviewTimerItem) && x.StringNumber == total.StringNumber).FirstOrDefault();
                TimerItem display = App.ViewModelLocator.ShotTimer.DisplayItems.Where(x => x.GetType() == typeof(ImagesPreviewTimerItem) && x.StringNumber == total.StringNumber).FirstOrDefault();
                App.ViewModelLocator.ShotTimer.Items.Remove(item);
                App.ViewModelLocator.ShotTimer.DisplayItems.Remove(display);
            }
            else
            {
                // When photos remain, any subscriber to "ADD_PICTURES" receives the whole
                // collection.
                MessagingCenter.Send<object, ObservableCollection<Attachment>>(this, "ADD_PICTURES", total.Attachments);
            }

            await Navigation.PopAsync();
        }

        async void FlowItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item != null)
            {
                Attachment item = (Attachment)e.Item;

                // Selectable marks selection mode: a tap there toggles the mark, otherwise it
                // opens the carousel.
                if (!item.Selectable)
                {
                    await Navigation.PushModalAsync(new CarouselImageView((TotalsTimerItem)BindingContext));
                }
                else
                {
                    item.Selected = !item.Selected;
                }
            }
        }

        async void DeletePhotoButton_Clicked(object sender, EventArgs e)
        {
            TotalsTimerItem total = (TotalsTimerItem)BindingContext;

            if(total.Attachments.Count > 0)
            {
                // The first attachment stands for the whole mode, because every handler toggles
                // all items together.
                if (total.Attachments[0].Selectable)
                {
                    List<Attachment> attach = new List<Attachment>();

                    foreach (Attachment item in total.Attachments)
                    {
                        if (item.Selected)
                        {
                            attach.Add(item);
                        }
                    }

                    // Marked items are gathered into a separate list because removing from
                    // Attachments while enumerating it would throw.
                    if (attach.Count > 0)
                    {
                        bool answer = await DisplayAlert("Confirm Delete", "Are you sure you want to delete?", "OK", "Cancel");
                        if (answer)
                        {
                            foreach (Attachment item in attach)
                            {
                                total.Attachments.Remove(item);
                            }

                            foreach (Attachment item in total.Attachments)
                            {
                                // After a delete, the remaining items go back to browse mode.
                                // Cancelling the alert leaves selection mode on.
                                item.Selectable = !item.Selectable;
                            }

                            DeletePhotoButtonLabel.Text = "Delete Photos";
                        }
                    }
                    else
                    {
                        // Pressing "Done" with nothing marked just leaves selection mode.
                        DeletePhotoButtonLabel.Text = "Delete Photos";
                        foreach (Attachment item in total.Attachments)
                        {
                            item.Selectable = !item.Selectable;
                        }
                    }

                    
                }
                else
                {
                    // Entering selection mode relabels the button so the next press ends it.
                    DeletePhotoButtonLabel.Text = "Done";
                    foreach (Attachment item in total.Attachments)
                    {
                        item.Selectable = !item.Selectable;
                    }
                }
            }

            
        }
    }
}
