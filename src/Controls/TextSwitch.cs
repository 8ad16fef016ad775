/*
 * A Switch carrying two bindable strings, TextOn and TextOff, which default to "ON" and "OFF"; it
 * holds them only as properties. Each setter returns early when the new text equals the current
 * one.
 */
using System;
using Xamarin.Forms;

namespace CalroMex.Controls
{
    /// <summary>
    /// This Xamarin Forms switch carries an on text and an off text to display.
    /// </summary>
    public class TextSwitch : Switch
    {
        public static readonly BindableProperty TextOnProperty = BindableProperty.Create(
            nameof(TextOn), typeof(string), typeof(TextSwitch), "ON");

        public string TextOn
        {
            get
            {
                return (string)GetValue(TextOnProperty);
            }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "ON" to "On" is stored and
                // notified, while two nulls compare equal and return early.
                if (string.Equals(TextOn, value, StringComparison.Ordinal))
                    return;
                SetValue(TextOnProperty, value);
                OnPropertyChanged(nameof(TextOn));
            }
        }

        public static readonly BindableProperty TextOffProperty = BindableProperty.Create(
            nameof(TextOff), typeof(string), typeof(TextSwitch), "OFF");

        public string TextOff
        {
            get
            {
                return (string)GetValue(TextOffProperty);
            }
            set
            {
                if (string.Equals(TextOff, value, StringComparison.Ordinal))
                    return;
                SetValue(TextOffProperty, value);
                OnPropertyChanged(nameof(TextOff));
            }
        }
    }
}
