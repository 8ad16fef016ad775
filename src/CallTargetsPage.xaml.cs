/*
 * Lets the user set how many call targets to use and choose a sound for each, using rows of labels
 * and pickers built in a grid. The constructor loads saved targets, then builds the rows from the
 * count entry, and leaving that entry rebuilds them. When the page disappears, each picker's
 * selection is gathered in grid order, handed to the view model and saved. The switch handler
 * enables or disables every picker from the view model's enabled flag.
 */
namespace CalroMex {
	using System;
	using System.Collections.Generic;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using CalroMex.Scripting;
	[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class CallTargetsPage : ContentPage {
		
		public CallTargetsPage() {
			InitializeComponent();
			// Saved targets must load before PopulatePickers so SelectedTargetNames can preselect
			// each picker.
			App.ViewModelLocator.CallTargets.LoadSavedTargets();
			PopulatePickers();
		}
		
		private async void BackImage_Tapped(object sender, EventArgs e) {
			await Navigation.PopAsync();
		}
		
		protected override void OnDisappearing() {
			List<LocalSound> selectedTargets = new List<LocalSound>();
			foreach (View child in MainStackGrid.Children) {
				if (child.GetType() == typeof(Picker)) {
					Picker picker = (Picker)child;
					// Pickers are visited in the order they were added, so each list position
					// matches its row.
					selectedTargets.Add((LocalSound)picker.SelectedItem);
				}
			}
			App.ViewModelLocator.CallTargets.SetUpTargets(selectedTargets);
			App.ViewModelLocator.CallTargets.SaveSelectedTargets();
		}
		
		private void NumberOfTargetsEntry_Unfocused(object sender, FocusEventArgs e) {
			PopulatePickers();
		}
		
		private void PopulatePickers() {
			// Text that is empty, a lone dot or not an integer leaves the current rows unchanged.
			if (NumberOfTargetsEntry.Text == "" || NumberOfTargetsEntry.Text == ".") {
				return;
			}
			int count;
			if (!int.TryParse(NumberOfTargetsEntry.Text, out count)) {
				return;
			}
			// Clearing drops old rows, so a smaller count removes extra pickers; rebuilt pickers
			// take their selection from SelectedTargetNames, not from the screen.
			MainStackGrid.Children.Clear();
			for (int index = 1; index <= count; index++) {
				Picker picker = new Picker();
				picker.SetBinding(Picker.ItemsSourceProperty, "TargetNames");
				picker.ItemDisplayBinding = new Binding("Name");
				Grid.SetRow(picker, index - 1);
				Grid.SetColumn(picker, 1);
				Label label = new Label();
				label.Text = "Name of Target " + index.ToString() + ":";
				label.FontSize = 18d;
				Grid.SetColumn(label, 0);
				Grid.SetRow(label, index - 1);
				if (!App.ViewModelLocator.CallTargets.CallTargetsEnabled) {
					picker.IsEnabled = false;
				}
				MainStackGrid.Children.Add(picker);
				MainStackGrid.Children.Add(label);
				// With 2 saved names and a count of 3, rows 1 and 2 are preselected and row 3
				// stays empty.
				if (App.ViewModelLocator.CallTargets.SelectedTargetNames != null
					&& App.ViewModelLocator.CallTargets.SelectedTargetNames.Count > 0
					&& App.ViewModelLocator.CallTargets.SelectedTargetNames.Count >= index) {
					picker.SelectedItem = App.ViewModelLocator.CallTargets.SelectedTargetNames[index - 1];
				}
			}
		}
		
		private void CallTargetsSwitch_Toggled(object sender, ToggledEventArgs e) {
			// The branch follows the view model flag rather than e.Value, so it depends on that
			// flag already holding the switch's new state.
			if (App.ViewModelLocator.CallTargets.CallTargetsEnabled) {
				foreach (View child in MainStackGrid.Children) {
					if (child.GetType() == typeof(Picker)) {
						child.IsEnabled = true;
					}
				}
			} else if (!App.ViewModelLocator.CallTargets.CallTargetsEnabled) {
				foreach (View child in MainStackGrid.Children) {
					if (child.GetType() == typeof(Picker)) {
						child.IsEnabled = false;
					}
				}
			}
		}
	}
}
