/*
 * Lets the user choose how recorded strings are saved and, when saving as a group, name the group
 * with help from a suggestion list. The mode picker shows or hides the group name controls.
 * Focusing the name entry hides the other controls and shows suggestions, which are filtered again
 * on each text change; losing focus restores the controls. Saving uploads through the shared shot
 * timer view model when the account is logged in, otherwise opens the account page, and then
 * stores a non-blank group name for later suggestions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalroMex.Controls;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SavingOptionsPage : ContentPage
    {
        public SavingOptionsPage()
        {
            // The page binds to the same shot timer instance that the save handler reads and
            // updates.
            BindingContext = App.ViewModelLocator.ShotTimer;
            InitializeComponent();

            this.ToolbarItems.Add(new ToolbarItem("", "help.png", () => { OpenHelpPage(); }));
        }

        void SaveModePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            // Items must be KeyValuePair<string,string> or this cast throws; a key matching
            // neither mode name leaves visibility unchanged.
            var mode = (KeyValuePair<string, string>)picker.SelectedItem;
            if (mode.Key == "Save as Group")
            {
                GroupNameEntry.IsVisible = true;
                TitleStack.IsVisible = true;
            }
            else if (mode.Key == "Save as Individual Strings")
            {
                GroupNameEntry.IsVisible = false;
                TitleStack.IsVisible = false;
            }
        }

        void OpenHelpPage()
        {
            var isBluetooth = App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth;
            // IsBluetooth is nullable, so null opens the same audio jack manual as false.
            if (isBluetooth == true)
                Device.OpenUri(new Uri("http://www.shot-timer-help.example/manual-bluetooth-shot-timer/#saving"));
            else if (isBluetooth == false || isBluetooth == null)
                Device.OpenUri(new Uri("http://www.shot-timer-help.example/manual-audio-jack-shot-timer/#saving"));
        }

        void GroupNameEntry_Focused(object sender, FocusEventArgs e)
        {
            SetAutoCompleteDataSource(GroupNameEntry.Text);
            // Hides the picker and titles while typing so the suggestion list has room;
            // GroupNameEntry_Unfocused shows them again.
            SaveModePicker.IsVisible = false;
            ModeLabel.IsVisible = false;
            TitleStack.IsVisible = false;
            TitleLabel.IsVisible = false;
        }

        void SetAutoCompleteDataSource(string search)
        {
            if (App.ViewModelLocator.GeneralSettings.AutoCompleteFields != null
                    && App.ViewModelLocator.GeneralSettings.AutoCompleteFields.Any())
            {
                // A blank search lists every stored field; otherwise it matches case-insensitive
                // substrings, so "cl" matches "Club Match". If no fields are stored, the list
                // keeps its earlier visibility.
                if (String.IsNullOrWhiteSpace(search))
                {
                    AutoCompleteList.ItemsSource = App.ViewModelLocator.GeneralSettings.AutoCompleteFields;
                }
                else
                {
                    AutoCompleteList.ItemsSource = App.ViewModelLocator.GeneralSettings.AutoCompleteFields
                                                                .Where(x => !String.IsNullOrWhiteSpace(x) && x.ToLower().Contains(search.ToLower()))
                                                                .ToList();
                }

                AutoCompleteList.IsVisible = true;
            }
        }

        void GroupNameEntry_Unfocused(object sender, FocusEventArgs e)
        {
            SaveModePicker.IsVisible = true;
            ModeLabel.IsVisible = true;
            TitleStack.IsVisible = true;
            TitleLabel.IsVisible = true;
            AutoCompleteList.IsVisible = false;
        }

        void GroupNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetAutoCompleteDataSource(e.NewTextValue);
        }

        void AutoCompleteList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = ((ListView)sender);
            // Setting the entry text raises TextChanged, which filters the list again. Clearing
            // SelectedItem lets the same item be picked twice, and the null event this raises is
            // skipped here.
            if (e.SelectedItem != null)
                GroupNameEntry.Text = (string)e.SelectedItem;

            AutoCompleteList.IsVisible = false;
            listView.SelectedItem = null;
        }

        async void SaveToolbarItem_Clicked(object sender, EventArgs e)
        {
            var shotTimer = App.ViewModelLocator.ShotTimer;
            // The flag stays true across the awaited upload below.
            shotTimer.Uploading = true;
            if (App.ViewModelLocator.Account.LoggedIn)
            {
                // Attempt Upload
                if (shotTimer.SelectedSaveMode.Key == "Save as Group")
                {
                    // The view model takes the name from the entry, not from a binding, right
                    // before the group upload.
                    shotTimer.GroupName = GroupNameEntry.Text;
                    var result = await shotTimer.UploadStringsAsAGroup();
                    CheckUploadResult(result);
                }
                else if (shotTimer.SelectedSaveMode.Key == "Save as Individual Strings")
                {
                    var result = await shotTimer.UploadStringsIndividually();
                    CheckUploadResult(result);
                }
            }
            else
                await this.Navigation.PushAsync(new AccountPage(false));

            // This runs whatever the upload result. Contains is case-sensitive, so "Club" and
            // "club" are both kept.
            if (!String.IsNullOrWhiteSpace(GroupNameEntry.Text) && !App.ViewModelLocator.GeneralSettings.AutoCompleteFields.Contains(GroupNameEntry.Text))
                App.ViewModelLocator.GeneralSettings.AutoCompleteFields.Add(GroupNameEntry.Text);

            shotTimer.Uploading = false;
        }

        async void CheckUploadResult(bool result)
        {
            if (result)
            {
                await DisplayAlert("Upload complete", "Save successful.", "OK");
                App.ViewModelLocator.ShotTimer.Uploading = false;
                await this.Navigation.PopAsync();
            }
            else
            {
                await DisplayAlert("Upload failed", "Save failed", "OK");
                App.ViewModelLocator.ShotTimer.Uploading = false;
            }
        }
    }
}
