/*
 * Lets the user build a list of script blocks by tapping items in a list, then hands that list to
 * the page's view model. Each new pick is added to a private collection and shown as a tappable
 * icon in a stack. Tapping an icon removes it and the script at the same position, so picks and
 * icons must stay in matching order. Done passes the collection on, if anything was picked, and
 * closes the modal page. Cancel only closes it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CalroMex.Scripting;
using CalroMex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddSingleScriptCommandsPage : ContentPage
    {
        ObservableCollection<ScriptBlock> _scripts;

        public AddSingleScriptCommandsPage()
        {
            InitializeComponent();

            var args = new EventArgs();
            // The labels act as buttons: a tap calls the same handlers and shares one empty
            // EventArgs.
            DoneButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => DoneButton_Clicked(this, args))
            });

            CancelButtonLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => CancelButton_Clicked(this, args))
            });
        }

        ObservableCollection<ScriptBlock> scripts
        {
            get
            {
                return _scripts;
            }
            set
            {
                // Assigning the same collection again raises no change notice.
                if (Equals(scripts, value))
                {
                    return;
                }
                _scripts = value;
                OnPropertyChanged(nameof(scripts));
            }
        }

        void AllSingleScriptsList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises this handler again with null, and the null check
            // ignores that call.
            var script = (ScriptBlock)e.SelectedItem;
            if (script != null)
            {
                if (scripts == null)
                {
                    scripts = new ObservableCollection<ScriptBlock>();
                }
                // A script picked twice gets only one entry and one icon.
                if (!scripts.Contains(script))
                {
                    scripts.Add(script);

                    var img = new Image
                    {
                        Source = script.IconFile
                    };
                    img.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command<Image>((i) => RemoveSelectedScript(i)),
                        CommandParameter = img
                    });
                    SelectedScriptsStack.Children.Add(img);

                }
                ((ListView)sender).SelectedItem = null;
            }
        }

        void RemoveSelectedScript(Image img)
        {
            var childIndex = SelectedScriptsStack.Children.IndexOf(img);
            // Removal goes by position, not value: the third icon has index 2, so the third script
            // is removed.
            scripts.RemoveAt(childIndex);
            SelectedScriptsStack.Children.Remove(img);
        }

        async void DoneButton_Clicked(object sender, EventArgs e)
        {
            // BindingContext must be a ManualControlViewModel, or this cast throws.
            var vm = (ManualControlViewModel)BindingContext;
            if (scripts != null)
            {
                vm.AddSingleScript(scripts);
            }

            await Navigation.PopModalAsync();
        }

        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Any error from closing the page is ignored here.
            try
            {
                await Navigation.PopModalAsync();
            }
            catch
            {
            }
        }
    }
}
