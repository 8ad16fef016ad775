using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace CalroMex.Controls
{
    /// <summary>
    /// This is a custom picker field that allows binding from the bindable XF Picker object
    /// to a strongly-typed enum object. The picker options are populated automatically
    /// from the enum values.
    /// </summary>
    /// <typeparam name="T">The type of enum being used in the bindable picker.</typeparam>
    public class EnumBindablePicker<T> : Picker where T : struct
    {
        /// <summary>
        /// Two-way by default. The change callback moves SelectedIndex to match a new value.
        /// </summary>
        public static BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem),
            typeof(T), typeof(EnumBindablePicker<T>), default(T), BindingMode.TwoWay, null, OnSelectedItemChanged);

        public EnumBindablePicker()
        {
            // Re-applies the current value when the binding context changes, so the shown index
            // matches the newly bound item.
            BindingContextChanged += EnumBindablePicker_BindingContextChanged;

            SelectedIndexChanged += OnSelectedIndexChanged;

            // Items are display strings made by SplitCamelCase, in the enum's declaration order.
            // For example, TimeAndShots is shown as "Time And Shots".
            foreach (var enumValue in Enum.GetValues(typeof(T)))
                Items.Add(GetEnumDescription(enumValue));
        }

        void EnumBindablePicker_BindingContextChanged(object sender, EventArgs e)
        {
            OnSelectedItemChanged(this, SelectedItem, SelectedItem);
        }

        public T SelectedItem
        {
            get { return (T)GetValue(SelectedItemProperty); }
            set
            {
                // Skipping equal values stops the SelectedIndex and SelectedItem handlers from
                // endlessly setting each other.
                if (Equals(SelectedItem, value)) return;
                SetValue(SelectedItemProperty, value);
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // Having no selection (index -1) or an index out of range maps to default(T).
            if (SelectedIndex < 0 || SelectedIndex > Items.Count - 1)
            {
                SelectedItem = default(T);
                return;
            }

            T selection;

            // A one-word item text is the same as the enum name, so TryParse works. Split text
            // such as "Time And Shots" needs a reverse lookup by description.
            if (!Enum.TryParse(Items[SelectedIndex], out selection))
                selection = GetEnumByDescription(Items[SelectedIndex]);

            SelectedItem = (T)Enum.Parse(typeof(T), selection.ToString());
        }

        static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = bindable as EnumBindablePicker<T>;
            if (newvalue != null)
                picker.SelectedIndex = picker.Items.IndexOf(GetEnumDescription(newvalue));
        }

        static string GetEnumDescription(object value)
        {
            return SplitCamelCase(value.ToString());
        }

        /// <summary>
        /// Splits camel cased strings, putting a space before every capital letter (except
        /// at the start) and between a lowercase letter and a following number.
        /// So CommandModActionParameters4Some50763 becomes:
        ///     Command Mod Action Parameters 4 Some 50763
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>Split string.</returns>
        public static string SplitCamelCase(string input)
        {
            return Regex.Replace(
                    Regex.Replace(input, @"([A-Z])", " $1", RegexOptions.Compiled).Trim(), 
                        @"([a-z])([0-9])", "$1 $2", RegexOptions.Compiled).Trim();
        }

        /// <summary>
        /// Gets the enum value that matches a description.
        /// </summary>
        /// <param name="description">Description of the enum value.</param>
        T GetEnumByDescription(string description)
        {
            // Returns default(T) when no value's description matches.
            return Enum.GetValues(typeof(T)).Cast<T>()
                .FirstOrDefault(x => string.Equals(GetEnumDescription(x), description));

        }
    }
}
