/*
 * Wraps arbitrary content in a button-like view with a configurable border width, a press
 * animation and a Clicked event. A tap plays a brief shrink-and-restore animation before raising
 * Clicked. Changes to IsEnabled or BorderWidth recompute the background box margin and toggle the
 * disabled overlay.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Runtime.CompilerServices;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty("ButtonContent")]
    public partial class RoundedButtonView : ContentView
    {
		public event EventHandler<EventArgs> Clicked;

		public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(RoundedButtonView), 1d, BindingMode.OneWay);

		public RoundedButtonView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Setting an equal value returns early, so no property-change notification or margin
		/// update happens.
		/// </summary>
		public double BorderWidth
		{
			get { return (double)GetValue(BorderWidthProperty); }
			set
			{
				if (BorderWidth == value)
					return;

				SetValue(BorderWidthProperty, value);
				OnPropertyChanged(nameof(BorderWidth));
			}
		}

        public View ButtonContent
        {
            get
            {
                // Content lives in the inner ContentView element, which is the ContentProperty
                // target for XAML children.
                return ContentView.Content;
            }
            set
            {
                if (object.Equals(ButtonContent, value))
                    return;

                ContentView.Content = value;

                OnPropertyChanged(nameof(ButtonContent));
            }
        }

        /// <summary>
        /// Clicked fires only after both scale steps finish (10 ms down to 0.8, 50 ms back to 1);
        /// while disabled, a tap does nothing.
        /// </summary>
        async void TapGestureHandler(object sender, EventArgs e)
        {
            if (IsEnabled)
            {
                await this.ScaleTo(0.8, 10, Easing.Linear);
                await this.ScaleTo(1, 50, Easing.Linear);

                OnClicked();
            }
        }

        protected void OnClicked()
        {
            Clicked?.Invoke(this, new EventArgs());
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsEnabled))
            {
                DisabledRoundedBox.IsVisible = !IsEnabled;

                // When enabled, the background is inset by BorderWidth on every side; with the
                // default of 1, that is a 1-unit inset. When disabled, the inset is zero.
                BackgroundRoundedBox.Margin = IsEnabled ? new Thickness(BorderWidth) : new Thickness(0);
            }

            if (propertyName == nameof(BorderWidth))
            {
                BackgroundRoundedBox.Margin = IsEnabled ? new Thickness(BorderWidth) : new Thickness(0);
            }
        }
    }
}
