using System;

namespace CalroMex.Scripting
{
    public class InitialDelayScriptParameter : ScriptParameterBase
    {
        private double _Value;

        public override object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Only a boxed double is accepted. Any other value, including a boxed int, is
                // ignored, and so is an unchanged value.
                if (!(value is double) || (double)value == this._Value)
                    return;
                _Value = (double)value;
            }
        }

        public override string Prompt
        {
            get
            {
                return "Delay (seconds)";
            }
        }

        public override ScriptBlock GetBlock()
        {
            // The delay block is built from the value held at this moment.
            return new WaitForTime() { TimeInSeconds = _Value };
        }
    }

    public class DeviceIdScriptParameter : ScriptParameterBase
    {
        private Guid _Value;

        public override object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Strings are parsed first, and a malformed string makes Guid.Parse throw.
                if (value is string)
                    value = Guid.Parse((string)value);
                if (!(value is Guid) || (Guid)value == this._Value)
                    return;
                _Value = (Guid)value;
            }
        }

        public override string Prompt
        {
            get
            {
                return "Device ID";
            }
        }

        /// <summary>
        /// This parameter only carries a value and adds no block.
        /// </summary>
        public override ScriptBlock GetBlock()
        {
            return null;
        }
    }
}
