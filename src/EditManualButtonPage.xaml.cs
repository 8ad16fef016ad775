/*
 * Shows a modal page whose Done and Cancel labels act as buttons through tap recognizers. Done
 * hands the page to the bound EditManualButtonViewModel's AddManualScriptCommand, then closes the
 * modal, while Cancel only closes it. BindingContext must hold that view model before Done is
 * tapped, or the cast throws.
 */
using System;
using CalroMex.Controls;
using CalroMex.ViewModels;
using CalroMex.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlFilePath("EditManualButtonPage.xaml")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditManualButtonPage : ContentPage
    {
        public EditManualButtonPage()
        {
            InitializeComponent();

            EventArgs arg = new EventArgs();

            // Labels have no click event, so each tap recognizer calls its handler directly with
            // one shared empty EventArgs.
            DoneButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    DoneButton_Clicked(this, arg);
                })
            });

            CancelButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    CancelButton_Clicked(this, arg);
                })
            });
        }

        async void DoneButton_Clicked(object sender, System.EventArgs e)
        {
            EditManualButtonViewModel vm = (EditManualButtonViewModel)BindingContext;
            vm.AddManualScriptCommand.Execute(this);
            // The modal is popped only after Execute returns.
            await App.Navigation.PopModalAsync();
        }

        async void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            await App.Navigation.PopModalAsync();
        }
    }
}
