/*
 * Lets the user score one timer total by entering a count for each factor of a chosen scoring
 * schema, plus free "other" text with autocomplete suggestions. The constructor loads the total's
 * schema, or a copy of the view model's selected one, and sets the picker. Picker changes rebuild
 * the stepper rows through the view model. Stepper events keep the factor counts and the view
 * model's ScoredHits in step. When the page disappears, the score, schema and text are written
 * back to the total and the shot timer totals are re-ranked.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalroMex.Models;
using CalroMex.Services;
using CalroMex.Views;
using Newtonsoft.Json;
using CalroMex.Converters;
using Plugin.Media.Abstractions;
using Plugin.Media;
using CalroMex.Controls;

namespace CalroMex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScoreTotalPage : ContentPage
	{

		#region SERVICES
		/// <summary>
		/// Used to force portrait in the constructor and to unlock orientation again in
		/// OnDisappearing.
		/// </summary>
		IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();
        #endregion

        #region FIELDS
        /// <summary>
        /// The item being scored; SetScore writes ScoreValue, ScoreSchema and OtherText back onto
        /// it.
        /// </summary>
        TotalsTimerItem total;
        /// <summary>
        /// Working schema whose factor counts the steppers edit.
        /// </summary>
        ScoringSchema schema;
        /// <summary>
        /// Earlier schema whose counts FillValues copies, by position, into a newly picked schema.
        /// </summary>
        ScoringSchema tempSchema;
        private ViewModels.ScoreSettingsViewModel vm;
        #endregion

        #region CONSTRUCTORS
        public ScoreTotalPage(TotalsTimerItem Total)
        {
            vm = App.ViewModelLocator.ScoreSettings;

            InitializeComponent();
            total = Total;

            var toolbarItem = new ToolbarItem()
            {
                Command = new Command(() => OpenHelpPage()),
                Text = "",
                Icon = "help.png"
            };

            this.ToolbarItems.Add(toolbarItem);

            // Is null when the total has not been scored yet, so the next branch builds a schema
            // from a JSON copy of the view model's selected schema rather than from that object
            // itself.
            schema = (ScoringSchema)total.ScoreSchema;

            if (schema == null)
            {
                schema = ScoringSchema.CreateNewSchema(JsonConvert.SerializeObject(vm.SelectedScoringSchema), true);
            }

            // Starts as the same reference as schema, so the first FillValues copies each count
            // onto itself.
            tempSchema = schema;
            vm.ScoredHits = 0;
            // Sums the counts of scored-hit factors only, e.g. A count 3 and C count 2 (scored)
            // plus Miss count 1 (not scored) gives 5.
            CountScoredHits();
            total.ScoreType = schema.ScoreType;
            // Matching is by name, so the selection is null when no schema has that name;
            // PopulateElements, which builds the steppers, is reached only through the picker's
            // SelectedIndexChanged handler.
            SchemaPicker.SelectedItem = FindSelectedSchema();
            OtherTextEntry.Text = total.OtherText;
            Orientation.ForcePortrait();
        }

        #endregion

        #region METHODS
        private void OpenHelpPage()
        {
            // IsBluetooth is compared with true, false and null, so an unset preference opens the
            // same manual section as false.
            if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.shot-timer-vendor.example/manual-bluetooth-shot-timer/#scoring"));
            }
            else if (App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == false || App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth == null) { 
                Device.OpenUri(new Uri("http://www.shot-timer-vendor.example/manual-audio-jack-shot-timer/#scoring"));
            }
        }

        private void CountScoredHits()
        {
            vm.ScoredHits = 0;

            foreach (ScoringFactor sf in schema.Factors)
            {
                if (sf.ScoredHit)
                {
                    vm.ScoredHits += sf.Count;
                }
            }
        }

        /// <summary>
        /// SetScore copies vm.OtherText to the total, then the entry text overwrites it; ranking
        /// runs last so it sees the new ScoreValue.
        /// </summary>
        protected override void OnDisappearing()
        {
            Orientation.UnlockOrientation();
            base.OnDisappearing();
            SetScore();
            total.OtherText = OtherTextEntry.Text;
            App.ViewModelLocator.ShotTimer.RankStringTotals();
        }

        private ScoringSchema FindSelectedSchema()
        {
            return vm.ScoringSchemas.Where(s => s.Name == schema.Name).FirstOrDefault();
        }

        /// <summary>
        /// Only EditableStepper children advance the index, and copying stops at the shorter factor
        /// list: earlier counts [4, 1, 0] into a two-factor schema set the steppers to 4 and 1.
        /// </summary>
        private void FillValues()
        {
            if (schema.Factors.Count > 0)
            {
                int index = 0;
                int total = 0;

                foreach (var f in FactorsStack.Children)
                {
                    if (f.GetType() == typeof(Views.EditableStepper))
                    {
                        Views.EditableStepper stepper = (Views.EditableStepper)f;

                        if (index < tempSchema.Factors.Count && index < schema.Factors.Count)
                        {
                            stepper.Value = tempSchema.Factors[index].Count;
                            schema.Factors[index].Count = tempSchema.Factors[index].Count;
                            total += (int)stepper.Value;
                            index++;
                        }
                    }
                }

                // Recounted from scratch because the copied counts replace whatever was there.
                CountScoredHits();
            }
        }

        private void PopulateElements()
        {
            if (schema != null)
            {
                int count = 1;

                // The view model adds stepper rows to FactorsStack, so this runs on the main
                // thread, and FillValues must follow so the steppers already exist.
                Device.BeginInvokeOnMainThread(() =>
                {
                    vm.PopulateScoringSchemaElements(schema, FactorsStack, Stepper_ValueChanged, Stepper_SimpleMinusButtonClicked, Stepper_SimplePlusButtonClicked, Stepper_SubtractionButtonClicked, Stepper_AdditionButtonClicked, count);
                    FillValues();
                    vm.OtherText = total.OtherText;
                    if (count >= 0)
                    {
                        // Gives the view model a callback that opens the custom schema editor from
                        // this page.
                        vm.OpenCustomScorePageFunction = new Action(() => this.OpenCustomScoreSchemaPage(this, new EventArgs()));
                    }

                    count++;
                });
            }
        }

        private void Stepper_ValueChanged(object sender, ValueChangedArgs e)
        {
            Views.EditableStepper ed = (Views.EditableStepper)sender;
            // StepperID is a 1-based string, so "1" maps to Factors[0]; this relies on the
            // steppers being numbered in factor order.
            schema.Factors[int.Parse(ed.StepperID) - 1].Count = (int)ed.Value;
            CountScoredHits();
        }

        private void Stepper_SimpleMinusButtonClicked(object sender, ValueChangedArgs e)
        {
            Views.EditableStepper ed = (Views.EditableStepper)sender;
        }

        private void Stepper_SimplePlusButtonClicked(object sender, ValueChangedArgs e)
        {
            Views.EditableStepper ed = (Views.EditableStepper)sender;
        }

        private void Stepper_SubtractionButtonClicked(object sender, ValueChangedArgs e)
        {
            Views.EditableStepper ed = (Views.EditableStepper)sender;
            // Read before the count changes so ScoredHits is adjusted incrementally instead of
            // recounted.
            bool isScoredHit = schema.Factors[int.Parse(ed.StepperID) - 1].ScoredHit;

            // Decrements only when the stepper is not below -1 and the value actually changed.
            if (ed.Value > -1 && e.OldValue != e.NewValue)
            {
                schema.Factors[int.Parse(ed.StepperID) - 1].Count--;

                if (isScoredHit)
                {
                    vm.ScoredHits--;
                }
            }
        }

        private void Stepper_AdditionButtonClicked(object sender, ValueChangedArgs e)
        {
            Views.EditableStepper ed = (Views.EditableStepper)sender;
            bool isScoredHit = schema.Factors[int.Parse(ed.StepperID) - 1].ScoredHit;
            // Unlike subtraction, addition always increments the count.
            schema.Factors[int.Parse(ed.StepperID) - 1].Count++;

            if (isScoredHit)
            {
                vm.ScoredHits++;
            }
        }

        private void SetScore()
        {
            total.OtherText = vm.OtherText;

            // Non-blank text is added to the shared suggestion list once; an exact match already
            // present is skipped.
            if (!string.IsNullOrWhiteSpace(OtherTextEntry.Text) && !App.ViewModelLocator.GeneralSettings.AutoCompleteFields.Contains(OtherTextEntry.Text))
            {
                App.ViewModelLocator.GeneralSettings.AutoCompleteFields.Add(OtherTextEntry.Text);
            }

            App.ViewModelLocator.ScoreSettings.OtherText = "";

            total.ScoreValue = 0;

            //'Hit factor (simple)' and 'Time plus penalties (simple)'
            if (schema.Name == "Hit factor (simple)" || schema.Name == "Time plus penalties (simple)")
            {
                foreach (var v in FactorsStack.Children)
                {
                    if (v.GetType() == typeof(Views.EditableStepper))
                    {
                        Views.EditableStepper ed = (Views.EditableStepper)v;
                        total.ScoreValue = ed.Value;
                    }
                }
            }

            else
            {
                // Other schemas sum value times count, e.g. 5×3 + 3×2 + (-10)×1 = 11.
                foreach (ScoringFactor sf in schema.Factors)
                {
                    total.ScoreValue += sf.Value * sf.Count;
                }
            }

            total.ScoreSchema = schema;
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any exception from popping is caught, and the handler simply returns.
                await Navigation.PopAsync();
            }
            catch
            {
                return;
            }
        }

        private async void OpenCustomScoreSchemaPage(object sender, EventArgs e)
        {
            try
            {
                await App.Navigation.PushAsync(new EditCustomScorePage(true));
            }
            catch
            {
                return;
            }
        }

        public void SetPickerToCustom()
        {
            // Relies on the custom schema being the last entry in the list.
            SchemaPicker.SelectedIndex = vm.ScoringSchemas.Count - 1;
        }

        private void SchemaPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (schema != null)
            {
                Picker p = (Picker)sender;

                // Custom and the two simple schemas are never kept as the count source, so passing
                // through them keeps the counts of the schema before them.
                if (schema.Name != "Custom" && schema.Name != "Time plus penalties (simple)" && schema.Name != "Hit factor (simple)")
                {
                    tempSchema = schema;
                }

                // Builds the new working schema from a JSON copy of the picked item, so later
                // edits go to that copy.
                schema = ScoringSchema.CreateNewSchema(JsonConvert.SerializeObject((ScoringSchema)p.SelectedItem), false);
                total.ScoreType = schema.ScoreType;
                PopulateElements();
            }
        }

        public void OtherTextEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetAutoCompleteDataSource((sender as Entry)?.Text);
        }

        private void OtherTextEntry_Focused(object sender, FocusEventArgs e)
        {
            // The same message name is sent on both focus and unfocus.
            MessagingCenter.Send<object>(this, "AUTOFILL_ENTRY_FOCUSED");
            SetAutoCompleteDataSource((sender as Entry)?.Text);
        }

        private void SetAutoCompleteDataSource(string search)
        {
            // With no stored suggestions, nothing is shown and the schema info stays visible.
            if (App.ViewModelLocator.GeneralSettings.AutoCompleteFields != null && App.ViewModelLocator.GeneralSettings.AutoCompleteFields.Count > 0)
            {
                if (string.IsNullOrWhiteSpace(search))
                {
                    AutoCompleteList.ItemsSource = App.ViewModelLocator.GeneralSettings.AutoCompleteFields;
                }
                else
                {
                    // Case-insensitive substring match that skips blank entries, e.g. "ma" matches
                    // "Match 2".
                    AutoCompleteList.ItemsSource = App.ViewModelLocator.GeneralSettings.AutoCompleteFields.Where(x => !string.IsNullOrWhiteSpace(x) && x.ToLower().Contains(search.ToLower())).ToList();
                }

                AutoCompleteList.IsVisible = true;
                SchemaInfoStackLayout.IsVisible = false;
            }
        }

        private void OtherTextEntry_Unfocused(object sender, FocusEventArgs e)
        {
            MessagingCenter.Send<object>(this, "AUTOFILL_ENTRY_FOCUSED");
            AutoCompleteList.IsVisible = false;
            SchemaInfoStackLayout.IsVisible = true;
        }

        private void AutoCompleteList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection afterwards raises this event again with null, which this
            // check ignores, and lets the same item be picked again.
            if (e.SelectedItem != null)
            {
                OtherTextEntry.Text = (string)e.SelectedItem;
                AutoCompleteList.IsVisible = false;
                SchemaInfoStackLayout.IsVisible = true;
            }
            ((ListView)sender).SelectedItem = null;
        }
        #endregion

    }
}
