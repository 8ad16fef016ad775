/*
 * A bindable item that raises PropertyChanged only when a property really changes, comparing
 * strings ordinally. Changing Selectable or Selected also raises a change for the computed
 * CheckImage, so a bound check picture refreshes. CheckImage shows a checked or unchecked picture
 * only while the item is selectable, and an empty string otherwise.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace CalroMex.Models
{
    public class Attachment : INotifyPropertyChanged
    {
        private string source;
        private string name;
        private int stringNumber;
        private bool _Selectable;
        private bool _Selected;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means raising a change with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string Source
        {
            get => source;
            set
            {
                // Because the comparison is ordinal, a change in letter case counts as a new value
                // and is announced.
                if (string.Equals(source, value, StringComparison.Ordinal)) return;
                source = value;
                OnPropertyChanged(nameof(Source));
            }
        }
        public string Name
        {
            get => name;
            set
            {
                if (string.Equals(name, value, StringComparison.Ordinal)) return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public int StringNumber
        {
            get => stringNumber;
            set
            {
                if (stringNumber == value)
                    return;
                stringNumber = value;
                OnPropertyChanged(nameof(StringNumber));
            }
        }

        public bool Selectable
        {
            get => _Selectable;
            // CheckImage has no setter, so its change notice is raised here by its literal name;
            // renaming it means updating both setters.
            set { if (value == _Selectable) return; _Selectable = value; OnPropertyChanged(nameof(Selectable)); OnPropertyChanged("CheckImage"); }
        }

        public bool Selected
        {
            get => _Selected;
            set { if (value == _Selected) return; _Selected = value; OnPropertyChanged(nameof(Selected)); OnPropertyChanged("CheckImage"); }
        }

        public string CheckImage
        {
            get
            {
                // Example: Selectable true and Selected false gives Unchecked.png, while
                // Selectable false gives an empty string whatever Selected is.
                if (Selectable == true && Selected == false)
                    return "Unchecked.png";
                if (Selectable == true && Selected == true)
                    return "Checked.png";
                return "";
            }
        }
    }
}
