using System;
using System.Globalization;
using CalroMex.Models;
using Xamarin.Forms;

namespace CalroMex.Converters
{
    /// <summary>
    /// Determines what the parameter visibility should be based on the time repeat mode.
    /// </summary>
    public class TimerRepeatToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Set this to true if this conversion is for physical time, in seconds.
        /// </summary>
        public bool ForTime { get; set; }

        /// <summary>
        /// Set this to true if this conversion is for number of shots.
        /// </summary>
        public bool ForNumberOfShots { get; set; }

        /// <summary>
        /// Set to true to determine repetition option visibility.
        /// </summary>
        public bool ForRepetitions { get; set; }

        /// <summary>
        /// Converts the time repeat parameter to a boolean value, where true means it should be visible.
        /// </summary>
        /// <param name="value">The value of the TimerParMode on the CommandModel.</param>
        /// <param name="targetType">Not used.</param>
        /// <param name="parameter">Not used.</param>
        /// <param name="culture">Not used.</param>
        /// <returns>Converted value in boolean.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // check for type
            if (!(value is TimerParMode))
                return false;

            // convert type
            TimerParMode mode = (TimerParMode)value;


            // The flags are OR-ed: any set flag whose modes include the value makes the result
            // true. If no flag is set, the result is false.
            if (ForTime)
            {
                // Time is visible for Time, TimeAndShots and TimeOrShots. For example, Shots with
                // only ForTime set gives false.
                switch (mode)
                {
                    case TimerParMode.Time:
                    case TimerParMode.TimeAndShots:
                    case TimerParMode.TimeOrShots:
                        return true;
                }
            }

            if (ForNumberOfShots)
            {
                // The shot count is visible for every mode that involves shots, including both
                // combined modes.
                if (mode == TimerParMode.Shots ||
                    mode == TimerParMode.TimeAndShots ||
                    mode == TimerParMode.TimeOrShots)
                {
                    return true;
                }
            }

            if (ForRepetitions)
            {
                // Repetitions are visible for every mode except NoPar.
                if (mode != TimerParMode.NoPar)
                {
                    return true;
                }
            }

            if (!ForTime && !ForNumberOfShots)
                return false;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return TimerParMode.NoPar;
        }
    }
}
