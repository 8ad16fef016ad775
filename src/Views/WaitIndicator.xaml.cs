/*
 * Code-behind for a reusable wait indicator whose Text is a bindable property that defaults to
 * "Please wait...". The setter skips ordinal-equal values, stores new ones through SetValue and
 * then raises a change notification.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace CalroMex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitIndicator : ContentView
    {
        public WaitIndicator()
        {
            InitializeComponent();
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(WaitIndicator), "Please wait...");
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                if (string.Equals(Text,value,StringComparison.Ordinal))
                    return;

                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
