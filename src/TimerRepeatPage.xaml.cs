/*
 * Page that saves the application's properties whenever it disappears and pops itself off the
 * navigation stack when its back image is tapped.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TimerRepeatPage : ContentPage
	{
		public TimerRepeatPage()
		{
			InitializeComponent();
		}

		protected override async void OnDisappearing()
		{
			// Because of the await, base.OnDisappearing runs only after the save has finished.
			await Application.Current.SavePropertiesAsync();

			base.OnDisappearing();
		}

		private async void BackImage_Tapped(object sender, EventArgs e)
		{
			// Any exception from popping is caught and discarded, so none escapes this async void
			// handler.
			try
			{
				await Navigation.PopAsync();
			}
			catch
			{
			}
		}
	}
}
