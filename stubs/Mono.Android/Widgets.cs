// Stand-in for Mono.Android (Android.Views, Android.Widget, Android.Bluetooth): a native view base, key codes,
// the check box, toasts printed to the console, and the phone's Bluetooth adapter state. Not the real package.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Layout(int l, int t, int r, int b)
        {
            Width = r - l;
            Height = b - t;
        }

        public virtual void Draw(Android.Graphics.Canvas canvas)
        {
        }
    }

    public enum Keycode
    {
        Back = 4,
        VolumeUp = 24,
        VolumeDown = 25
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public class KeyEvent
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public int RepeatCount { get; set; }
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast
    {
        private static readonly List<string> _Shown = new List<string>();
        private string _Text;

        public static string[] Shown
        {
            get { lock (_Shown) { return _Shown.ToArray(); } }
        }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast { _Text = text };
        }

        public void Show()
        {
            lock (_Shown)
            {
                _Shown.Add(_Text);
            }
            Console.WriteLine("toast: " + _Text);
        }
    }

    public class CompoundButton : View
    {
        private bool _Checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get
            {
                return _Checked;
            }
            set
            {
                if (_Checked == value)
                {
                    return;
                }
                _Checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public void Toggle()
        {
            Checked = !Checked;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }
}

namespace Android.Bluetooth
{
    public class BluetoothAdapter
    {
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; private set; } = true;

        public bool Enable()
        {
            IsEnabled = true;
            return true;
        }

        public bool Disable()
        {
            IsEnabled = false;
            return true;
        }
    }

    public class BluetoothManager
    {
        internal static readonly BluetoothManager Instance = new BluetoothManager();

        public BluetoothAdapter Adapter
        {
            get { return BluetoothAdapter.DefaultAdapter; }
        }
    }
}
