/*
 * Edits a custom score schema through a view model taken from the page's binding context, keeping
 * the screen in portrait while the page is shown. The add and remove factor buttons forward to
 * view-model commands. On disappearing, the page creates the schema, then marks a custom picker on
 * an earlier page, whose type the constructor flag picks.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.CodeDom.Compiler;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditCustomScorePage : ContentPage
    {
        private Services.IOrientationHandler Orientation = DependencyService.Get<Services.IOrientationHandler>();
        ViewModels.ScoreSettingsViewModel _vm;
        bool _ReturnToScorePage;
        public EditCustomScorePage (bool returnToScorePage)
		{
			InitializeComponent ();
            _vm = (ViewModels.ScoreSettingsViewModel)BindingContext;
            _ReturnToScorePage = returnToScorePage;
            Orientation.ForcePortrait();
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, and before the picker update, so the earlier page sees
            // the new schema.
            _vm.CreateCustomSchemaCommand.Execute(this);
            if (_ReturnToScorePage)
            {
                // The exact type match skips subclasses, and FirstOrDefault yields null if none is
                // stacked.
                var ScorePage = (ScoreTotalPage)Navigation.NavigationStack.Where(p => p.GetType() == typeof(ScoreTotalPage)).FirstOrDefault();
                if (ScorePage != null)
                {
                    ScorePage.SetPickerToCustom();
                }
            }
            else
            {
                var ScorePage = (ScoreSettingsPage)Navigation.NavigationStack.Where(p => p.GetType() == typeof(ScoreSettingsPage)).FirstOrDefault();
                if (ScorePage != null)
                {
                    ScorePage.SetPickerToCustom();
                }
            }
            // Releases the portrait lock set in the constructor.
            Orientation.UnlockOrientation();
            base.OnDisappearing();
        }

        private void AddFactorButton_Clicked(object sender, EventArgs e)
        {
            _vm.AddFactorCommand.Execute(this);
        }

        private void RemoveFactorButton_Clicked(object sender, EventArgs e)
        {
            _vm.RemoveFactorCommand.Execute(this);
        }
    }
}
