/*
 * Provides a tappable navigation row whose icon and title strings are bindable properties. A tap
 * briefly flashes its grid background toward a translucent gray and back, then raises Clicked, so
 * subscribers react only after the flash ends.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationItem : ContentView
    {
        /// <summary>
        /// The empty-string default means an unset icon or title reads as "" rather than null.
        /// </summary>
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(string), typeof(NavigationItem), string.Empty);
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(NavigationItem), string.Empty);

        public event EventHandler<EventArgs> Clicked;

        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set
            {
                // An ordinal match skips SetValue and the extra change notification when the value
                // is unchanged.
                if (string.Equals(Icon, value, StringComparison.Ordinal))
                    return;

                SetValue(IconProperty, value);
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;

                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        public NavigationItem()
        {
            InitializeComponent();
        }

        async void OnTapped(object sender, EventArgs e)
        {
            var startColor = NavigationItemGrid.BackgroundColor;
            var highlight = Color.FromRgba(128, 128, 128, 64);
            // Both fades are awaited in turn, so the grid returns to the color it had at the tap.
            await NavigationItemGrid.ColorTo(startColor, highlight, c => NavigationItemGrid.BackgroundColor = c, 10);
            await NavigationItemGrid.ColorTo(highlight, startColor, c => NavigationItemGrid.BackgroundColor = c, 75);
            // The null-conditional skips the event when nothing is subscribed.
            Clicked?.Invoke(this, new EventArgs());
        }
    }
}
