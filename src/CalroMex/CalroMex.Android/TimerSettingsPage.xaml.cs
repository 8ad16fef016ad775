using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CalroMex.Controls;
using CalroMex.Models;
using CalroMex.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
  [XamlFilePath("TimerSettingsPage.xaml")]
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TimerSettingsPage : ContentPage
  {
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private NumericEntry StartDelayLow;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private NumericEntry StartDelayHigh;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private DpLabel StartToneLabel;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private Picker StartTonePicker;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private Picker PrepCommandPicker;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private Switch StartDelayCountDownSwitch;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private EnumBindablePicker<TimerParMode> ParModePicker;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private NumericEntry ParLow;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private NumericEntry ParHigh;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private NumericEntry ShotLow;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private NumericEntry ShotHigh;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private Picker ParTonePicker;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private Switch ParCountDownSwitch;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private Switch RepeatToggle;
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    private NumericEntry RepetitionEntry;
    private IOrientationHandler Orientation = DependencyService.Get<IOrientationHandler>();

    public TimerSettingsPage()
    {
      this.InitializeComponent();
      this.ToolbarItems.Add(new ToolbarItem("", "help.png", () => this.OpenHelpPage(), ToolbarItemOrder.Default, 0));
      this.Orientation.ForcePortrait();
    }

    private void OpenHelpPage()
    {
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

    protected override async void OnDisappearing()
    {
      this.Orientation.UnlockOrientation();
      await Application.Current.SavePropertiesAsync();
      base.OnDisappearing();
    }

    private void StartDelayLow_Unfocused(object sender, FocusEventArgs e)
    {
      double high;
      double low;
      if (double.TryParse(this.StartDelayLow.Text, out low) && double.TryParse(this.StartDelayHigh.Text, out high))
      {
        if (low > high)
        {
          this.StartDelayHigh.Text = this.StartDelayLow.Text;
          App.ViewModelLocator.TimerSettings.StartDelayHigh = low;
        }
        App.ViewModelLocator.TimerSettings.StartDelayLow = low;
      }
      else
        this.StartDelayLow.Text = this.StartDelayHigh.Text;
    }

    private void StartDelayHigh_Unfocused(object sender, FocusEventArgs e)
    {
      double high;
      double low;
      if (double.TryParse(this.StartDelayLow.Text, out low) && double.TryParse(this.StartDelayHigh.Text, out high))
      {
        if (high < low)
        {
          this.StartDelayLow.Text = this.StartDelayHigh.Text;
          App.ViewModelLocator.TimerSettings.StartDelayLow = high;
        }
        App.ViewModelLocator.TimerSettings.StartDelayHigh = high;
      }
      else
        this.StartDelayHigh.Text = this.StartDelayLow.Text;
    }

    private void CheckParLowValue(object sender, FocusEventArgs e)
    {
      double high;
      double low;
      if (double.TryParse(this.ParLow.Text, out low) && double.TryParse(this.ParHigh.Text, out high))
      {
        if (low > high)
        {
          this.ParHigh.Text = this.ParLow.Text;
          App.ViewModelLocator.TimerSettings.ParHigh = low;
        }
        App.ViewModelLocator.TimerSettings.ParLow = low;
      }
      else
        this.ParLow.Text = this.ParHigh.Text;
    }

    private void CheckParHighValue(object sender, FocusEventArgs e)
    {
      double high;
      double low;
      if (double.TryParse(this.ParHigh.Text, out high) && double.TryParse(this.ParLow.Text, out low))
      {
        if (high < low)
        {
          this.ParLow.Text = this.ParHigh.Text;
          App.ViewModelLocator.TimerSettings.ParLow = high;
        }
        App.ViewModelLocator.TimerSettings.ParHigh = high;
      }
      else
        this.ParHigh.Text = this.ParLow.Text;
    }

    private void CheckLowShot(object sender, FocusEventArgs e)
    {
      double high;
      double low;
      if (double.TryParse(this.ShotLow.Text, out low) && double.TryParse(this.ShotHigh.Text, out high))
      {
        double roundedHigh = Math.Round(high);
        double roundedLow = Math.Round(low);
        int highShots = Convert.ToInt32(roundedHigh);
        int lowShots = Convert.ToInt32(roundedLow);
        this.ShotLow.Text = lowShots.ToString();
        this.ShotHigh.Text = highShots.ToString();
        if (lowShots <= highShots)
          return;
        this.ShotHigh.Text = this.ShotLow.Text;
      }
      else
        this.ShotLow.Text = this.ShotHigh.Text;
    }

    private void CheckHighShot(object sender, FocusEventArgs e)
    {
      double high;
      double low;
      if (double.TryParse(this.ShotHigh.Text, out high) && double.TryParse(this.ShotLow.Text, out low))
      {
        double roundedHigh = Math.Round(high);
        double roundedLow = Math.Round(low);
        int highShots = Convert.ToInt32(roundedHigh);
        int lowShots = Convert.ToInt32(roundedLow);
        this.ShotLow.Text = lowShots.ToString();
        this.ShotHigh.Text = highShots.ToString();
        if (highShots >= lowShots)
          return;
        this.ShotLow.Text = this.ShotHigh.Text;
      }
      else
        this.ShotHigh.Text = this.ShotLow.Text;
    }

    private void RepetitionEntry_Unfocused(object sender, FocusEventArgs e)
    {
      double repetitions;
      double.TryParse(this.RepetitionEntry.Text, out repetitions);
      this.RepetitionEntry.Text = Math.Round(repetitions).ToString();
    }
  }
}
