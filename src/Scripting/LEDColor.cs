using System;

namespace CalroMex.Scripting
{
    public class LEDColor
    {
        /// <summary>
        /// Each preset is one shared static instance, identified by Name plus its three channels.
        /// </summary>
        public static LEDColor Black = new LEDColor() { Name = "Black", R = 0, G = 0, B = 0 };
        public static LEDColor Red = new LEDColor() { Name = "Red", R = 255, G = 0, B = 0 };
        public static LEDColor Green = new LEDColor() { Name = "Green", R = 0, G = 255, B = 0 };
        public static LEDColor Blue = new LEDColor() { Name = "Blue", R = 0, G = 0, B = 255 };
        public static LEDColor White = new LEDColor() { Name = "White", R = 255, G = 255, B = 255 };
        public static LEDColor Pink = new LEDColor() { Name = "Pink", R = 255, G = 20, B = 147 };
        public static LEDColor Purple = new LEDColor() { Name = "Purple", R = 186, G = 85, B = 211 };
        public static LEDColor Yellow = new LEDColor() { Name = "Yellow", R = 255, G = 255, B = 0 };
        public static LEDColor Orange = new LEDColor() { Name = "Orange", R = 255, G = 140, B = 0 };
        public static LEDColor Brown = new LEDColor() { Name = "Brown", R = 139, G = 80, B = 14 };// 139, 69, 19 is brown by the numbers, this is the color I need 
        public static LEDColor Aqua = new LEDColor() { Name = "Aqua", R = 0, G = 255, B = 255 };
        /// <summary>
        /// Random has the same channels as Black and differs only by Name, which is enough for
        /// Equals to tell them apart.
        /// </summary>
        public static LEDColor Random = new LEDColor() { Name = "Random", R = 0, G = 0, B = 0 };

        public LEDColor()
        {

        }

        public string Name { get; set; }

        /// <summary>
        /// Each channel is a byte, so values stay within 0 to 255.
        /// </summary>
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public override bool Equals(object obj)
        {
            LEDColor other = obj as LEDColor;
            if (other == null)
            {
                return false;
            }
            else
            {
                // All four fields must match. A colour with Red's RGB under a different Name is
                // not equal to Red.
                return Name == other.Name && R == other.R && G == other.G && B == other.B;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static byte GetRandom()
        {
            // Next's upper bound is exclusive, so 256 gives a result from 0 to 255 inclusive,
            // covering the whole byte range.
            return (byte)new Random().Next(0, 256);
        }
    }
}
