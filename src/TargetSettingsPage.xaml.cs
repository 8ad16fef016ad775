/*
 * Shows and edits the settings of one connected Bluetooth target, found in the shared repository
 * by the view model's device id. The three degree entries start from the target's stored values
 * and write back when they lose focus, each also setting the direction and sending a message to
 * the target. The nickname is written back without sending anything. Settings are saved through
 * the view model whenever the page disappears.
 */
using System;
using System.Linq;
using CalroMex.Models;
using CalroMex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TargetSettingsPage : ContentPage
    {
        DeviceConnectionViewModel _VM;
        BluetoothRepository _Repository;
        Guid _Id;
        BluetoothTarget _Target;

        public TargetSettingsPage(DeviceConnectionViewModel vm)
        {
            InitializeComponent();
            this.BindingContext = vm;
            _VM = vm;

            _Repository = BluetoothRepository.Instance;
            _Id = _VM.DeviceId;

            // Needs a connected device with this id that is a BluetoothTarget; otherwise _Target
            // is null and the next lines throw.
            _Target = _Repository.ConnectedDevices.Where(d => d.DeviceId == _VM.DeviceId).FirstOrDefault() as BluetoothTarget;

            //================  Setting Default values of degrees
            RightDegrees.Text = _Target.Settings.Right.ToString();
            LeftDegrees.Text = _Target.Settings.Left.ToString();
            CenterDegrees.Text = _Target.Settings.Center.ToString();

            //================ This is a way to handle the nickame length yourself using an Entry and a EventHandler
            TargetName.TextChanged += (sender, args) =>
            {
                var entryText = TargetName.Text;

                // Assigning Text raises TextChanged again, so a pasted 30-character name loses one
                // character per call until it is 25.
                if (entryText.Length > 25)
                {
                    entryText = entryText.Remove(entryText.Length - 1);
                    TargetName.Text = entryText;
                }
            };
        }

        private async void BackImage_Tapped(object sender, EventArgs e) //Popping an page off the navigation stack to navigate back to the Device Connection Page
        {
            try
            {
                // Any exception from popping is swallowed, leaving the page in place.
                await Navigation.PopAsync();
            }
            catch { }
        }

        protected override void OnDisappearing()
        {
            // Runs on every disappearance, including back navigation, so unfocused edits are
            // persisted.
            _VM.SaveDeviceSettings();
        }

        private void TargetName_Unfocused(object sender, FocusEventArgs e) 
        {
            _Target.Settings.NickName = TargetName.Text;
        }

        private void LeftDegrees_Unfocused(object sender, FocusEventArgs e)
        {
            // Byte parsing limits values to 0–255; empty, non-numeric or out-of-range text keeps
            // the old value and sends nothing.
            if (!Byte.TryParse(LeftDegrees.Text, out byte left))
                return;
            _Target.Settings.Left = left;
            // Direction marks which value changed before the message is sent.
            _Target.Settings.Direction = "Left";
            _Target.SendMessage();
        }

        private void CenterDegrees_Unfocused(object sender, FocusEventArgs e)
        {
            if (!Byte.TryParse(CenterDegrees.Text, out byte center))
                return;
            _Target.Settings.Center = center;
            _Target.Settings.Direction = "Center";
            _Target.SendMessage();
        }


        private void RightDegrees_Unfocused(object sender, FocusEventArgs e)
        {
            if (!Byte.TryParse(RightDegrees.Text, out byte right))
                return;
            _Target.Settings.Right = right;
            _Target.Settings.Direction = "Right";
            _Target.SendMessage();
        }
    }
}
