/*
 * Builds a shot-timer settings screen in code, bound to the TimerSettings object exposed by the
 * ViewModelLocator resource. Range fields are checked when they lose focus. A bound that crosses
 * its partner raises an alert, and then the pair is pulled back into order. Shot counts and
 * repetitions are bound two-way and corrected only as text. Par and start-delay entries are bound
 * one-way, so their handlers write accepted numbers to the model themselves.
 */
using System;

using Xamarin.Forms;
using CalroMex.Services;
using CalroMex.Controls;
using CalroMex.Converters;
using CalroMex.Models;
using Acr.UserDialogs;

namespace CalroMex
{
    public partial class TimerSettingsPage : ContentPage
    {
        private NumericEntry StartDelayLow;
        private NumericEntry StartDelayHigh;
        private DpLabel StartToneLabel;
        private Picker StartTonePicker;
        private Picker PrepCommandPicker;
        private Switch StartDelayCountDownSwitch;
        private EnumBindablePicker<TimerParMode> ParModePicker;
        private NumericEntry ParLow;
        private NumericEntry ParHigh;
        private NumericEntry ShotLow;
        private NumericEntry ShotHigh;
        private Picker ParTonePicker;
        private Switch ParCountDownSwitch;
        private Switch RepeatToggle;
        private NumericEntry RepetitionEntry;
        /// <summary>
        /// Platform orientation service, resolved through DependencyService when the page is
        /// constructed and used as a lock/unlock pair in OnAppearing and OnDisappearing.
        /// </summary>
        private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

        public TimerSettingsPage() : base()
        {
            InitializeComponent();
            // Icon-only toolbar item; tapping it opens a help page chosen by the timer device
            // preference.
            ToolbarItems.Add(new ToolbarItem("", "help.png", () => OpenHelpPage(), ToolbarItemOrder.Default, 0));
        }

        private void OpenHelpPage()
        {
            // Only an explicit true opens the first page; false or an unset (null) preference
            // opens the second.
            bool? isBluetooth = App.ViewModelLocator.GeneralSettings.TimerDevicePreference.IsBluetooth;
            if (isBluetooth == true)
            {
                Device.OpenUri(new Uri("http://www.shot-timer-maker.example/manual-bluetooth-shot-timer/#timer-settings"));
            }
            else if (isBluetooth == false || !isBluetooth.HasValue)
            {
                Device.OpenUri(new Uri("http://www.shot-timer-maker.example/manual-audio-jack-shot-timer/#timer-settings"));
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Orientation.ForcePortrait();
        }

        protected override async void OnDisappearing()
        {
            // Orientation is released before the save. Because the method is async void,
            // base.OnDisappearing runs only after SavePropertiesAsync finishes, and the caller
            // does not wait for it.
            Orientation.UnlockOrientation();
            await Application.Current.SavePropertiesAsync();
            base.OnDisappearing();
        }

        /// <summary>
        /// The binding context is the TimerSettings property of the ViewModelLocator resource, so
        /// every path below resolves against it. The start-delay rows are enabled by
        /// StartDelayEnabled. The par-time row, shot row and repeat switch each read ParMode
        /// through a different converter instance, so one mode picker decides which are editable.
        /// Tone controls follow ShowStartAndParSignals, and the repetition row follows
        /// RepeatEnabled.
        /// </summary>
        private void InitializeComponent()
        {
            var shotsConverter = new TimerRepeatToVisibilityConverter { ForNumberOfShots = true };
            var timeConverter = new TimerRepeatToVisibilityConverter { ForTime = true };
            var repsConverter = new TimerRepeatToVisibilityConverter { ForRepetitions = true };
            Resources = new ResourceDictionary();
            Resources.Add("shots", shotsConverter);
            Resources.Add("time", timeConverter);
            Resources.Add("reps", repsConverter);
            Resources.Add("repeatIsOn", new TimerRepeatToVisibilityConverter());

            SetBinding(BindingContextProperty, new Binding("TimerSettings", source: Application.Current.Resources["ViewModelLocator"]));
            NavigationPage.SetHasNavigationBar(this, true);
            Title = "Shot Timer";

            // Start delay
            var startDelayGrid = new Grid { Margin = new Thickness(15, 10, 15, 0) };
            startDelayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            startDelayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            startDelayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            startDelayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            startDelayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            startDelayGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            startDelayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            startDelayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var startDelaySwitch = new Switch();
            startDelaySwitch.SetBinding(Switch.IsToggledProperty, new Binding("StartDelayEnabled", BindingMode.TwoWay));
            startDelayGrid.Children.Add(startDelaySwitch);

            var startDelayTitle = new DpLabel
            {
                Text = "Start Delay",
                FontSize = 24,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumn(startDelayTitle, 1);
            Grid.SetColumnSpan(startDelayTitle, 5);
            startDelayGrid.Children.Add(startDelayTitle);

            var startDelayRange = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(startDelayRange, 1);
            Grid.SetColumnSpan(startDelayRange, 6);
            startDelayRange.Children.Add(CreateRangeLabel("Between ", new Thickness(0), "StartDelayEnabled", null));
            StartDelayLow = CreateRangeEntry("StartDelayLow", BindingMode.OneWay, "StartDelayEnabled", null, null);
            StartDelayLow.Unfocused += StartDelayLow_Unfocused;
            startDelayRange.Children.Add(StartDelayLow);
            startDelayRange.Children.Add(CreateRangeLabel("and", new Thickness(5, 0, 0, 0), "StartDelayEnabled", null));
            StartDelayHigh = CreateRangeEntry("StartDelayHigh", BindingMode.OneWay, "StartDelayEnabled", null, null);
            StartDelayHigh.Unfocused += StartDelayHigh_Unfocused;
            startDelayRange.Children.Add(StartDelayHigh);
            startDelayRange.Children.Add(CreateRangeLabel("seconds", new Thickness(5, 0, 0, 0), "StartDelayEnabled", null));
            startDelayGrid.Children.Add(startDelayRange);

            // Start signal
            StartToneLabel = new DpLabel
            {
                Text = "Start Signal",
                FontSize = 24,
                Margin = new Thickness(15, 10, 15, 0)
            };
            StartToneLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowStartAndParSignals"));

            StartTonePicker = new Picker
            {
                ItemDisplayBinding = new Binding("Name"),
                Margin = new Thickness(15, 0, 15, 0)
            };
            StartTonePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("StartTones"));
            StartTonePicker.SetBinding(Picker.SelectedItemProperty, new Binding("StartTone", BindingMode.TwoWay));
            StartTonePicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowStartAndParSignals"));

            // Preparatory command
            var prepCommandLabel = new DpLabel
            {
                Text = "Preparatory Command",
                FontSize = 24,
                Margin = new Thickness(15, 10, 15, 0)
            };

            PrepCommandPicker = new Picker
            {
                ItemDisplayBinding = new Binding("Name"),
                Margin = new Thickness(15, 0, 15, 0),
                WidthRequest = 50
            };
            PrepCommandPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("PrepCommands"));
            PrepCommandPicker.SetBinding(Picker.SelectedItemProperty, new Binding("PrepCommand", BindingMode.TwoWay));

            var startCountDownRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(15, 0, 0, 0)
            };
            StartDelayCountDownSwitch = new Switch();
            StartDelayCountDownSwitch.SetBinding(Switch.IsToggledProperty, new Binding("StartDelayCountDownEnabled"));
            startCountDownRow.Children.Add(StartDelayCountDownSwitch);
            startCountDownRow.Children.Add(new DpLabel
            {
                Text = "Show start delay countdown timer",
                FontSize = 18,
                Margin = new Thickness(15, 10, 15, 0)
            });

            // Par time
            var parGrid = new Grid { Margin = new Thickness(15, 0, 15, 0) };
            parGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            parGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            parGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            parGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            parGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            for (var row = 0; row < 8; row++)
            {
                parGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            var parTitle = new DpLabel
            {
                Text = "Par Time",
                FontSize = 24,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };
            Grid.SetColumnSpan(parTitle, 3);
            parGrid.Children.Add(parTitle);

            ParModePicker = new EnumBindablePicker<TimerParMode> { Margin = new Thickness(0, 0, 15, 0) };
            ParModePicker.SetBinding(EnumBindablePicker<TimerParMode>.SelectedItemProperty, new Binding("ParMode", BindingMode.TwoWay));
            Grid.SetRow(ParModePicker, 1);
            Grid.SetColumnSpan(ParModePicker, 4);
            parGrid.Children.Add(ParModePicker);

            var parTimeRange = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(parTimeRange, 2);
            Grid.SetColumnSpan(parTimeRange, 5);
            parTimeRange.Children.Add(CreateRangeLabel("Between ", new Thickness(0), "ParMode", timeConverter));
            ParLow = CreateRangeEntry("ParLow", BindingMode.OneWay, "ParMode", timeConverter, 16);
            ParLow.Unfocused += CheckParLowValue;
            parTimeRange.Children.Add(ParLow);
            parTimeRange.Children.Add(CreateRangeLabel("and", new Thickness(5, 0, 0, 0), "ParMode", timeConverter));
            ParHigh = CreateRangeEntry("ParHigh", BindingMode.OneWay, "ParMode", timeConverter, 16);
            ParHigh.Unfocused += CheckParHighValue;
            parTimeRange.Children.Add(ParHigh);
            parTimeRange.Children.Add(CreateRangeLabel("seconds", new Thickness(5, 0, 0, 0), "ParMode", timeConverter));
            parGrid.Children.Add(parTimeRange);

            var shotRange = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(shotRange, 3);
            Grid.SetColumnSpan(shotRange, 5);
            shotRange.Children.Add(CreateRangeLabel("Between ", new Thickness(0), "ParMode", shotsConverter));
            ShotLow = CreateRangeEntry("LowExpectedShotCount", BindingMode.TwoWay, "ParMode", shotsConverter, 16);
            ShotLow.Unfocused += CheckLowShot;
            shotRange.Children.Add(ShotLow);
            shotRange.Children.Add(CreateRangeLabel("and", new Thickness(5, 0, 0, 0), "ParMode", shotsConverter));
            ShotHigh = CreateRangeEntry("HighExpectedShotCount", BindingMode.TwoWay, "ParMode", shotsConverter, 16);
            ShotHigh.Unfocused += CheckHighShot;
            shotRange.Children.Add(ShotHigh);
            shotRange.Children.Add(CreateRangeLabel("shots", new Thickness(5, 0, 0, 0), "ParMode", shotsConverter));
            parGrid.Children.Add(shotRange);

            // Par signal
            var parSignalPanel = new StackLayout();
            Grid.SetRow(parSignalPanel, 4);
            Grid.SetColumnSpan(parSignalPanel, 4);
            parSignalPanel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowStartAndParSignals"));
            parSignalPanel.Children.Add(new DpLabel
            {
                Text = "Par Signal",
                FontSize = 24,
                Margin = new Thickness(0, 10, 15, 0)
            });
            ParTonePicker = new Picker
            {
                ItemDisplayBinding = new Binding("Name"),
                Margin = new Thickness(0, 0, 15, 0)
            };
            ParTonePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("ParTones"));
            ParTonePicker.SetBinding(Picker.SelectedItemProperty, new Binding("ParTone", BindingMode.TwoWay));
            parSignalPanel.Children.Add(ParTonePicker);
            parGrid.Children.Add(parSignalPanel);

            var parCountDownRow = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(parCountDownRow, 5);
            Grid.SetColumnSpan(parCountDownRow, 4);
            ParCountDownSwitch = new Switch();
            ParCountDownSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ParCountDownEnabled"));
            parCountDownRow.Children.Add(ParCountDownSwitch);
            parCountDownRow.Children.Add(new DpLabel
            {
                Text = "Show par countdown timer",
                FontSize = 18,
                Margin = new Thickness(5, 0, 0, 0)
            });
            parGrid.Children.Add(parCountDownRow);

            // Auto restart
            var repeatRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 20, 0, 0)
            };
            Grid.SetRow(repeatRow, 6);
            Grid.SetColumnSpan(repeatRow, 4);
            RepeatToggle = new Switch();
            RepeatToggle.SetBinding(VisualElement.IsEnabledProperty, new Binding("ParMode", converter: repsConverter));
            RepeatToggle.SetBinding(Switch.IsToggledProperty, new Binding("RepeatEnabled", BindingMode.TwoWay));
            repeatRow.Children.Add(RepeatToggle);
            repeatRow.Children.Add(new DpLabel
            {
                Text = "Auto Restart",
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = 24,
                VerticalTextAlignment = TextAlignment.Center
            });
            parGrid.Children.Add(repeatRow);

            var repetitionRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0)
            };
            Grid.SetRow(repetitionRow, 7);
            Grid.SetColumnSpan(repetitionRow, 4);
            var repetitionLabel = new DpLabel
            {
                Text = "Repetitions",
                FontSize = 18,
                VerticalOptions = LayoutOptions.Center
            };
            repetitionLabel.SetBinding(VisualElement.IsEnabledProperty, new Binding("RepeatEnabled", BindingMode.TwoWay));
            repetitionRow.Children.Add(repetitionLabel);
            RepetitionEntry = new NumericEntry
            {
                Margin = new Thickness(5, 0, 0, 0),
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 50
            };
            RepetitionEntry.SetBinding(Entry.TextProperty, new Binding("Repetitions", BindingMode.TwoWay));
            RepetitionEntry.SetBinding(VisualElement.IsEnabledProperty, new Binding("RepeatEnabled", BindingMode.TwoWay));
            RepetitionEntry.Unfocused += RepetitionEntry_Unfocused;
            repetitionRow.Children.Add(RepetitionEntry);
            parGrid.Children.Add(repetitionRow);

            var settingsStack = new StackLayout();
            settingsStack.Children.Add(startDelayGrid);
            settingsStack.Children.Add(StartToneLabel);
            settingsStack.Children.Add(StartTonePicker);
            settingsStack.Children.Add(prepCommandLabel);
            settingsStack.Children.Add(PrepCommandPicker);
            settingsStack.Children.Add(startCountDownRow);
            settingsStack.Children.Add(parGrid);

            var scrollView = new ScrollView { Content = settingsStack };
            var rootStack = new StackLayout();
            rootStack.Children.Add(scrollView);
            Content = rootStack;
        }

        /// <summary>
        /// Creates a range caption whose IsEnabled follows enabledPath; with a null converter the
        /// bound value is used as is.
        /// </summary>
        private static DpLabel CreateRangeLabel(string text, Thickness margin, string enabledPath, IValueConverter enabledConverter)
        {
            var label = new DpLabel
            {
                Text = text,
                FontSize = 18,
                Margin = margin,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(VisualElement.IsEnabledProperty, new Binding(enabledPath, converter: enabledConverter));
            return label;
        }

        /// <summary>
        /// Creates a narrow numeric entry with Text bound in the given mode and IsEnabled bound
        /// like CreateRangeLabel. A null fontSize keeps the default size.
        /// </summary>
        private static NumericEntry CreateRangeEntry(string textPath, BindingMode textMode, string enabledPath, IValueConverter enabledConverter, double? fontSize)
        {
            var entry = new NumericEntry
            {
                Margin = new Thickness(5, 0, 0, 0),
                WidthRequest = 50,
                Keyboard = Keyboard.Numeric,
                HorizontalTextAlignment = TextAlignment.Center
            };
            entry.SetBinding(Entry.TextProperty, new Binding(textPath, textMode));
            entry.SetBinding(VisualElement.IsEnabledProperty, new Binding(enabledPath, converter: enabledConverter));
            if (fontSize.HasValue)
            {
                entry.FontSize = fontSize.Value;
            }
            return entry;
        }

        /// <summary>
        /// A low count above the high one raises an alert and clears the entry. The cleared text
        /// then fails to parse, so the else branch copies the high text into it. Example: low 7
        /// with high 5 ends as "5".
        /// </summary>
        public void CheckLowShot(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if ((entry != null) && double.TryParse(entry.Text, out var newValue))
            {
                if (double.TryParse(ShotHigh.Text, out var highValue))
                {
                    if (newValue > highValue)
                    {
                        DisplayAlert("Error", "Minimum shots must be less than or equal to highest number.", "OK");
                        entry.Text = null;
                    }
                }
            }

            double high;
            double low;
            // If the high text does not parse, the low value is reused as high, so both fields end
            // equal. Math.Round rounds halves to even: 2.5 gives "2" and 3.5 gives "4". The new
            // text reaches the model through the two-way bindings.
            if (double.TryParse(ShotLow.Text, out low) && (double.TryParse(ShotHigh.Text, out high) || double.TryParse(ShotLow.Text, out high)))
            {
                int highShots = Convert.ToInt32(Math.Round(high));
                int lowShots = Convert.ToInt32(Math.Round(low));
                ShotLow.Text = lowShots.ToString();
                ShotHigh.Text = highShots.ToString();
                if (lowShots > highShots)
                {
                    ShotHigh.Text = ShotLow.Text;
                }
            }
            else
            {
                // Reached when the low text is empty or not a number; it takes the high text,
                // which may itself be empty.
                ShotLow.Text = ShotHigh.Text;
            }
        }

        /// <summary>
        /// Mirrors CheckLowShot with roles swapped. Example: high 3 with low 4 is rejected and ends
        /// as "4".
        /// </summary>
        public void CheckHighShot(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if ((entry != null) && double.TryParse(entry.Text, out var newValue))
            {
                if (double.TryParse(ShotLow.Text, out var lowValue))
                {
                    if (newValue < lowValue)
                    {
                        DisplayAlert("Error", "Maximum shots must be greater than or equal to lowest number.", "OK");
                        entry.Text = null;
                    }
                }
            }

            double high;
            double low;
            if (double.TryParse(ShotHigh.Text, out high) && (double.TryParse(ShotLow.Text, out low) || double.TryParse(ShotHigh.Text, out low)))
            {
                int highShots = Convert.ToInt32(Math.Round(high));
                int lowShots = Convert.ToInt32(Math.Round(low));
                ShotLow.Text = lowShots.ToString();
                ShotHigh.Text = highShots.ToString();
                if (highShots < lowShots)
                {
                    ShotLow.Text = ShotHigh.Text;
                }
            }
            else
            {
                ShotHigh.Text = ShotLow.Text;
            }
        }

        /// <summary>
        /// After a rejection, the cleared text fails to parse, so ParLow only copies ParHigh's text
        /// and nothing is written to the model. Example: low 3 with high 2 shows "2".
        /// </summary>
        public void CheckParLowValue(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if ((entry != null) && double.TryParse(entry.Text, out var newValue))
            {
                if (double.TryParse(ParHigh.Text, out var highValue))
                {
                    if (newValue > highValue)
                    {
                        DisplayAlert("Error", "Minimum par time must be less than or equal to maximum time.", "OK");
                        entry.Text = null;
                    }
                }
            }

            double high;
            double low;
            if (double.TryParse(ParLow.Text, out low))
            {
                // An empty high, or a high below low, is raised to low in both the entry and the
                // model before low is stored. Example: 1.5 with an empty high sets both to 1.5.
                // Par times are not rounded.
                if (!double.TryParse(ParHigh.Text, out high) || low > high)
                {
                    ParHigh.Text = ParLow.Text;
                    App.ViewModelLocator.TimerSettings.ParHigh = low;
                }
                App.ViewModelLocator.TimerSettings.ParLow = low;
            }
            else
            {
                ParLow.Text = ParHigh.Text;
            }
        }

        /// <summary>
        /// Mirrors CheckParLowValue: an accepted high lowers an empty or larger ParLow to match,
        /// then stores ParHigh.
        /// </summary>
        public void CheckParHighValue(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if ((entry != null) && double.TryParse(entry.Text, out var newValue))
            {
                if (double.TryParse(ParLow.Text, out var lowValue))
                {
                    if (newValue < lowValue)
                    {
                        DisplayAlert("Error", "Maximum par time must be greater than or equal to minimum time.", "OK");
                        entry.Text = null;
                    }
                }
            }

            double high;
            double low;
            if (double.TryParse(ParHigh.Text, out high))
            {
                if (!double.TryParse(ParLow.Text, out low) || high < low)
                {
                    ParLow.Text = ParHigh.Text;
                    App.ViewModelLocator.TimerSettings.ParLow = high;
                }
                App.ViewModelLocator.TimerSettings.ParHigh = high;
            }
            else
            {
                // Without a parsable high, the entry shows ParLow's text while the model keeps its
                // last ParHigh.
                ParHigh.Text = ParLow.Text;
            }
        }

        /// <summary>
        /// Follows the par-time scheme for the start delay. Example: low 4 with high empty sets
        /// both entries and both model values to 4.
        /// </summary>
        public void StartDelayLow_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if ((entry != null) && double.TryParse(entry.Text, out var newValue))
            {
                if (double.TryParse(StartDelayHigh.Text, out var highValue))
                {
                    if (newValue > highValue)
                    {
                        DisplayAlert("Error", "Cannot have minimum start signal delay be greater than the maximum start signal delay.", "OK");
                        entry.Text = null;
                    }
                }
            }

            double high;
            double low;
            if (double.TryParse(StartDelayLow.Text, out low))
            {
                if (!double.TryParse(StartDelayHigh.Text, out high) || low > high)
                {
                    StartDelayHigh.Text = StartDelayLow.Text;
                    App.ViewModelLocator.TimerSettings.StartDelayHigh = low;
                }
                App.ViewModelLocator.TimerSettings.StartDelayLow = low;
            }
            else
            {
                StartDelayLow.Text = StartDelayHigh.Text;
            }
        }

        /// <summary>
        /// Mirror for the high start delay; an accepted high drags an empty or larger low down to
        /// it.
        /// </summary>
        public void StartDelayHigh_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if ((entry != null) && double.TryParse(entry.Text, out var newValue))
            {
                if (double.TryParse(StartDelayLow.Text, out var lowValue))
                {
                    if (newValue < lowValue)
                    {
                        DisplayAlert("Error", "Cannot have maximum start signal delay be less than the minimum start signal delay.", "OK");
                        entry.Text = null;
                    }
                }
            }

            double high;
            double low;
            if (double.TryParse(StartDelayHigh.Text, out high))
            {
                if (!double.TryParse(StartDelayLow.Text, out low) || high < low)
                {
                    StartDelayLow.Text = StartDelayHigh.Text;
                    App.ViewModelLocator.TimerSettings.StartDelayLow = high;
                }
                App.ViewModelLocator.TimerSettings.StartDelayHigh = high;
            }
            else
            {
                StartDelayHigh.Text = StartDelayLow.Text;
            }
        }

        /// <summary>
        /// Keeps repetitions a whole number of at least one. Below 1 becomes "1", and empty or
        /// unparsable text also becomes 1. The value is then rounded half-to-even, so "2.5" gives
        /// "2" and "3.7" gives "4". The result reaches Repetitions through the two-way binding.
        /// </summary>
        public void RepetitionEntry_Unfocused(object sender, FocusEventArgs e)
        {
            var entry = sender as Entry;
            if ((entry != null) && double.TryParse(entry.Text, out var numValue))
            {
                if (numValue < 1)
                {
                    entry.Text = "1";
                }
            }

            double repetitions;
            if (!double.TryParse(RepetitionEntry.Text, out repetitions))
            {
                repetitions = 1;
            }
            RepetitionEntry.Text = Math.Round(repetitions).ToString();
        }

    }
}
