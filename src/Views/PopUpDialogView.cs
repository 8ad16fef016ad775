using System;
using Xamarin.Forms;

namespace CalroMex.Views
{
    public class PopUpDialogView : ContentView
    {
        public static readonly BindableProperty HeaderTitleProperty =
            BindableProperty.Create(nameof(HeaderTitle), typeof(string), typeof(PopUpDialogView), null);

        public static readonly BindableProperty IconFileNameProperty =
            BindableProperty.Create(nameof(IconFileName), typeof(string), typeof(PopUpDialogView), null);

        public static readonly BindableProperty DialogContentProperty =
            BindableProperty.Create(nameof(DialogContent), typeof(View), typeof(PopUpDialogView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((PopUpDialogView)bindable)._ContentHolder.Content = (View)newValue);

        private readonly ContentView _ContentHolder = new ContentView();

        public event EventHandler DialogClosed;

        public PopUpDialogView()
        {
            var icon = new Image { WidthRequest = 40, HeightRequest = 40 };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconFileName), source: this));
            var title = new Label { FontSize = 20, VerticalTextAlignment = TextAlignment.Center };
            title.SetBinding(Label.TextProperty, new Binding(nameof(HeaderTitle), source: this));

            BackgroundColor = Color.FromRgba(0, 0, 0, 0.5);
            IsVisible = false;
            Content = new Frame
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Content = new StackLayout
                {
                    Children =
                    {
                        new StackLayout { Orientation = StackOrientation.Horizontal, Children = { icon, title } },
                        _ContentHolder
                    }
                }
            };
        }

        public string HeaderTitle
        {
            get { return (string)GetValue(HeaderTitleProperty); }
            set { SetValue(HeaderTitleProperty, value); }
        }

        public string IconFileName
        {
            get { return (string)GetValue(IconFileNameProperty); }
            set { SetValue(IconFileNameProperty, value); }
        }

        public View DialogContent
        {
            get { return (View)GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        public void ShowDialog()
        {
            IsVisible = true;
        }

        public void HideDialog()
        {
            IsVisible = false;
            DialogClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
