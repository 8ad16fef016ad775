using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CalroMex.Controls;

namespace CalroMex.Views
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
	public partial class EditableStepper : ContentView
	{
        /// <summary>
        /// Value before the last button step, or the last number accepted from the entry. It is
        /// sent as OldValue.
        /// </summary>
        private double PreviousValue;
		public EditableStepper ()
		{
            InitializeComponent();
            PreviousValue = 0;
        }

		public event EventHandler<ValueChangedArgs> AdditionButtonClicked;
		public event EventHandler<ValueChangedArgs> SubtractButtonClicked;
		public event EventHandler<ValueChangedArgs> ValueChanged; //should only happen if someone clicks on numericEntry

        /// <summary>
        /// Two-way bound. A button step writes the stepped value and may then write the clamped
        /// one, so the source can receive both.
        /// </summary>
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set
            {
                // Check if the values match
                if (Value == value)
                    return;

                // set the value
                SetValue(ValueProperty, value);

                // call OnPropertyChanged()
                // (make sure to add the [CallerMemberName] attribute to
                // the property name parameter)
                OnPropertyChanged();
            }
        }

        public double MinVal
        {
            get => (double)GetValue(MinValProperty);
            set
            {
                // Check if the values match
                if (MinVal == value)
                    return;

                // set the value
                SetValue(MinValProperty, value);

                // call OnPropertyChanged()
                // (make sure to add the [CallerMemberName] attribute to
                // the property name parameter)
                OnPropertyChanged();
            }
        }

        public double MaxVal
        {
            get => (double)GetValue(MaxValProperty);
            set
            {
                // Check if the values match
                if (MaxVal == value)
                    return;

                // set the value
                SetValue(MaxValProperty, value);

                // call OnPropertyChanged()
                // (make sure to add the [CallerMemberName] attribute to
                // the property name parameter)
                OnPropertyChanged();
            }
        }

        public double Increment
        {
            get => (double)GetValue(IncrementProperty);
            set
            {
                // Check if the values match
                if (Increment == value)
                    return;

                // set the value
                SetValue(IncrementProperty, value);

                // call OnPropertyChanged()
                // (make sure to add the [CallerMemberName] attribute to
                // the property name parameter)
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A unique ID that can be used to differentiate if multiple items have the same event handler attached
        /// </summary>
        public string StepperID
        {
            get => (string)GetValue(StepperIDProperty);
            set
            {
                // Check if the values match
                if (string.Equals(StepperID, value))
                    return;

                // set the value
                SetValue(StepperIDProperty, value);

                // call OnPropertyChanged()
                // (make sure to add the [CallerMemberName] attribute to
                // the property name parameter)
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Value is two-way by default so button steps reach the bound source. The limits,
        /// increment and ID below are one-way inputs.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            nameof(Value), // Name of the property
            typeof(double), // Type of the property
            typeof(EditableStepper), // Enclosing type
            0.0d, // Default value
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// MinVal and MaxVal both default to 0. While both stay at 0, every button step ends back
        /// at 0, so MaxVal must be set above MinVal for the value to move.
        /// </summary>
        public static readonly BindableProperty MinValProperty = BindableProperty.Create(
            nameof(MinVal),
            typeof(double),
            typeof(EditableStepper),
            0.0d,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty MaxValProperty = BindableProperty.Create(
            nameof(MaxVal),
            typeof(double),
            typeof(EditableStepper),
            0.0d,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IncrementProperty = BindableProperty.Create(
            nameof(Increment),
            typeof(double),
            typeof(EditableStepper),
            0.0d,
            defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty StepperIDProperty = BindableProperty.Create(
            nameof(StepperID),
            typeof(string),
            typeof(EditableStepper),
            default(string),
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Steps down by Increment and clamps to MinVal when MinVal &lt;= MaxVal. For example,
        /// Value 2, Increment 5 and limits 0..10 give 0. When MinVal &gt; MaxVal the value stays
        /// unclamped and MinVal is reset to 0.
        /// </summary>
        public void MinusButton_Clicked(System.Object sender, System.EventArgs e)
        {
            // Taken before the step, so OldValue reports the value from before the click even when
            // clamping changes the result.
            PreviousValue = this.Value;
            this.Value -= Increment;
            if (this.Value <= this.MinVal && this.MinVal <= this.MaxVal) //clamp to MinVal if below it
            {
                this.Value = this.MinVal;
            }
            else if (MinVal > MaxVal) //means that MinVal & MaxVal were not set yet
            {
                MinVal = 0;
            }

            ValueChangedArgs args = new ValueChangedArgs()
            {
                OldValue = PreviousValue,
                NewValue = Value
            };

            // Raised after clamping, so NewValue is the value that remains.
            SubtractButtonClicked?.Invoke(this, args);
            
        }

        /// <summary>
        /// Steps up by Increment and clamps to MaxVal, e.g. Value 8, Increment 5 and limits 0..10
        /// give 10. When MinVal &gt; MaxVal, both MinVal and Value are reset to 0.
        /// </summary>
        public void PlusButton_Clicked(System.Object sender, System.EventArgs e)
        {
            PreviousValue = Value;
            Value = Value + Increment;
            if (this.Value >= MaxVal && this.MinVal <= this.MaxVal)
            {
                this.Value = MaxVal;
            }
            else if (MinVal > MaxVal || Value > MaxVal) //means that MinVal & MaxVal were not set yet
            {
                MinVal = 0;
                Value = 0;
            }

            ValueChangedArgs args = new ValueChangedArgs()
            {
                OldValue = PreviousValue,
                NewValue = Value
            };

            AdditionButtonClicked?.Invoke(this, args);

            
        }

        /// <summary>
        /// Only an edit in the entry raises ValueChanged. This handler does not write Value, and
        /// text that does not parse as a number is ignored and leaves PreviousValue unchanged.
        /// </summary>
        void NumericEntry_Unfocused(System.Object sender, Xamarin.Forms.FocusEventArgs e)
        {
            // The sender must be a NumericEntry; any other sender throws InvalidCastException.
            NumericEntry entry = (NumericEntry)sender;

            if (!double.TryParse(entry.Text, out double newValue))
                return;

            ValueChangedArgs args = new ValueChangedArgs()
            {
                OldValue = PreviousValue,
                NewValue = newValue
            };

            ValueChanged?.Invoke(this, args);
            // Updated after the event is raised, so handlers still see the earlier number as
            // OldValue.
            PreviousValue = newValue;
        }
	}

    public class ValueChangedArgs
    {
        public double OldValue { get; set; }
        public double NewValue { get; set; }
    }


}
