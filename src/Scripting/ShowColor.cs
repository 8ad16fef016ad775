/*
 * A script step that sets the LED color of connected Bluetooth targets: only the target with a
 * matching device id when one is given, otherwise all of them. Name and IconFile map the chosen
 * color to a caption and a light picture by comparing it with the predefined LEDColor values. Any
 * color outside that list falls back to the off picture and the "Light off" caption. Execute does
 * the device work on a background task and then pauses 25 milliseconds. With no matching target,
 * only the pause happens.
 */
using CalroMex.Models;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using CalroMex.Services;

namespace CalroMex.Scripting
{

    [DisplayName("Show Color")]
    [ScriptBlockIconFile("LightOff.png")]
    public class ShowColor : ScriptBlock
    {
        public LEDColor Color { get; set; }

        public ShowColor()
        {
            this.Color = new LEDColor { Name = LEDColor.Black.Name };
        }

        public override string IconFile
        {
            get
            {
                // These checks run in a fixed order and the first match wins, so each predefined
                // color maps to exactly one picture.
                if (Color == LEDColor.Red) return "LightRed.png";
                if (Color == LEDColor.Green) return "LightGreen.png";
                if (Color == LEDColor.Blue) return "LightBlue.png";
                if (Color == LEDColor.White) return "LightWhite.png";
                if (Color == LEDColor.Pink) return "LightPink.png";
                if (Color == LEDColor.Purple) return "LightPurple.png";
                if (Color == LEDColor.Yellow) return "LightYellow.png";
                if (Color == LEDColor.Orange) return "LightOrange.png";
                if (Color == LEDColor.Brown) return "LightBrown.png";
                if (Color == LEDColor.Aqua) return "LightAqua.png";
                if (Color == LEDColor.Black) return "LightOff.png";
                if (Color == LEDColor.Random) return "LightRandom.png";
                // An unlisted color gets the off picture whether or not its R, G and B are all
                // zero.
                if (Color.R == 0 && Color.G == 0 && Color.B == 0) return "LightOff.png";
                return "LightOff.png";
            }
        }


        public override string Name
        {
            get
            {
                if (Color == LEDColor.Red) return "Show Red";
                if (Color == LEDColor.Green) return "Show Green";
                if (Color == LEDColor.Blue) return "Show Blue";
                if (Color == LEDColor.White) return "Show White";
                if (Color == LEDColor.Pink) return "Show Pink";
                if (Color == LEDColor.Purple) return "Show Purple";
                if (Color == LEDColor.Yellow) return "Show Yellow";
                if (Color == LEDColor.Orange) return "Show Orange";
                if (Color == LEDColor.Brown) return "Show Brown";
                if (Color == LEDColor.Aqua) return "Show Aqua";
                if (Color == LEDColor.Black) return "Light off";
                if (Color == LEDColor.Random) return "Show Random";
                // Any other color, custom RGB values included, is captioned "Light off".
                return "Light off";
            }
        }

        public override async Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken)
        {
            await Task.Run(() =>
            {
                // Non-targets are dropped. With a device id, only the target whose DeviceId equals
                // it is kept; otherwise every target passes. Example: an id that is not connected
                // gives an empty set and an early return.
                var targets = BluetoothRepository.Instance.ConnectedDevices.Where(
                    d => (d is BluetoothTarget) 
                        ? (deviceId.HasValue 
                           ? d.DeviceId == deviceId.GetValueOrDefault()
                           : true)
                        : false);
                if (null == targets || !targets.Any())
                    return;

                foreach (var t in targets.Cast<BluetoothTarget>())
                {
                    // Random draws each channel separately for each target, so targets can get
                    // different colors. Next's bound of 256 is exclusive, so each value fits in a
                    // byte from 0 to 255.
                    if (this.Color == LEDColor.Random)
                    {
                        Random r = new Random();
                        t.SetColor((byte)r.Next(0, 256), (byte)r.Next(0, 256), (byte)r.Next(0, 256));
                    }
                    else
                    {
                        // Any other color sends its stored R, G and B values unchanged.
                        t.SetColor(this.Color.R, this.Color.G, this.Color.B);
                    }
                }
            }, cancellationToken);

            // A short pause after sending, matching the other device steps.
            await Task.Delay(25, cancellationToken);
        }
    }
}
