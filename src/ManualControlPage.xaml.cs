/*
 * Relays user taps on a Xamarin.Forms page to the shared manual-control view model, and keeps the
 * screen in portrait while the page is visible. The constructor wires tappable labels to the
 * page's click handlers. List taps run scripts or single commands, and context menu items edit or
 * remove scripts. Add and edit actions open other pages, either modally or on the navigation
 * stack.
 */
using System;
using CalroMex.Models;
using CalroMex.Scripting;
using CalroMex.Services;
using CalroMex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ManualControlPage : ContentPage
    {
        private ManualControlViewModel _VM;
        /// <summary>
        /// Resolved once through DependencyService; the platform implementation does the actual
        /// locking and unlocking.
        /// </summary>
        private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        public ManualControlPage()
        {
            InitializeComponent();

            // Kept so later handlers reuse the locator's ManualControl instance without looking it
            // up again.
            _VM = App.ViewModelLocator.ManualControl;         

          
            // One empty EventArgs is shared by all five gesture commands, since none of those
            // handlers reads its arguments.
            EventArgs e = new EventArgs();

            // Labels act as buttons: each TapGestureRecognizer wraps a click handler in a Command
            // and passes the page as sender.
            ClearComboButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => this.ClearScriptCombosButton_Clicked(this, e))
            });

            AddComboButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => this.AddNewButton_Clicked(this, e))
            });

            ClearSingleButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => this.ClearSingleScriptButton_Clicked(this, e))
            });

            AddSingleButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => this.AddSingleScriptButton_Clicked(this, e))
            });

            StartDemoButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => this.StartDemoModeButton_Clicked(this, e))
            });




            // Portrait is forced here and again in OnAppearing, so the lock is reapplied each time
            // the page comes back into view.
            Orientation.ForcePortrait();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Orientation.ForcePortrait();
        }

        protected override void OnDisappearing()
        {
            // Releases the lock whenever the page leaves view; OnAppearing locks it again on
            // return.
            this.Orientation.UnlockOrientation();
            base.OnDisappearing();
        }

        private async void ScriptButtonsListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Items that are not a ScriptViewModel, or that have no Script, are skipped. The
            // selection is still cleared afterwards, so the same row can be tapped again.
            var script = (e.Item as ScriptViewModel)?.Script;
            if (script != null)
            {
                await App.ViewModelLocator.ManualControl.ExecuteScript(script);
            }

            ((ListView)sender).SelectedItem = null;

        }

        async void AddNewButton_Clicked(object sender, EventArgs e)
        {
            EditManualButtonViewModel Vm = new EditManualButtonViewModel();
            EditManualButtonPage page = new EditManualButtonPage()
            {
                BindingContext = Vm
            };

            // The editor gets a fresh EditManualButtonViewModel as its binding context and is
            // shown modally.
            await this.Navigation.PushModalAsync(page);
        }

        void SaveScriptsButton_Clicked(Object sender, EventArgs e)
        {
            _VM.SaveLists();
        }

        async void AddSingleScriptButton_Clicked(Object sender, EventArgs e)
        {
            await this.Navigation.PushModalAsync(new AddSingleScriptCommandsPage());
        }

        void ClearSingleScriptButton_Clicked(Object sender, EventArgs e)
        {
            _VM.SingleScriptCommands.Clear();
        }



        void ClearScriptCombosButton_Clicked(Object sender, EventArgs e)
        {
            _VM.ClearScriptCombos();
        }

        void SingleScript_FlowItemTapped(System.Object sender, ItemTappedEventArgs e)
        {


            // Direct cast, so any flow item that is not a SingleScriptBlock throws
            // InvalidCastException.
            SingleScriptBlock tappedBlock = (SingleScriptBlock)e.Item;

            // The check uses exact type equality, so subclasses of ShowColor never match. For the
            // light-off block, the script's color is set to R=G=B=0 in place before the command
            // runs.
            if (tappedBlock.Script.GetType() == typeof(ShowColor) && tappedBlock.Icon == "LightOff.png")
            {

                var colorchange = (ShowColor)tappedBlock.Script;
                colorchange.Color.R = 0;
                colorchange.Color.G = 0;
                colorchange.Color.B = 0;                
            }

            _VM.RunSingleScriptCommand.Execute (tappedBlock);
        }

        void StartDemoModeButton_Clicked (System.Object sender, System.EventArgs e)
        {
            
            // Running decides whether a tap stops demo mode or starts it.
            if (_VM.Running)
            {
                _VM.StopDemoModeScripts();
            }
            else
            {
                 _VM.RunDemoModeScripts();
            }
        }


        void DeleteMenuItem_Clicked(System.Object sender, System.EventArgs e)
        {
            var menuitem = (MenuItem)sender;
            // The menu item's CommandParameter must hold the row's ScriptViewModel; any other
            // value throws on the cast.
            _VM.RemoveControlScript.Execute((ScriptViewModel)menuitem.CommandParameter);
        }

        async void EditMenuItem_Clicked(System.Object sender, System.EventArgs e)
        {
            var vm = new EditScriptViewModel(((ScriptViewModel)((MenuItem)sender).CommandParameter).Script);
            var page = new EditScriptPage(vm);
            // GetResult runs when the editor page disappears, so the edits are collected when the
            // user navigates back.
            page.Disappearing += (s, a) => vm.GetResult();
            await this.Navigation.PushAsync(page);
        }
    }
}
