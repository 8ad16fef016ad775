/*
 * Keeps an Entry's text within MaxLength by undoing any edit that exceeds it. Attaching hooks
 * TextChanged and detaching unhooks it, so a detached entry is no longer limited. MaxLength starts
 * at 0, so until it is set any non-empty text is undone.
 */
using Xamarin.Forms;

namespace CalroMex.Controls
{
    /// <summary>
    /// This behavior allows for restricting entry length in the xaml, by reverting any
    /// text change that makes the entry longer than MaxLength.
    /// </summary>
    public class EntryLengthValidatorBehavior : Behavior<Entry>
    {
        int maxLength;

        public int MaxLength
        {
            get
            {
                return maxLength;
            }
            set
            {
                if (maxLength == value) return;
                maxLength = value;
                OnPropertyChanged(nameof(MaxLength));
            }
        }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.TextChanged -= OnEntryTextChanged;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var thisEntry = (Entry)sender;

            // With MaxLength 5, typing into "abcde" gives "abcdef", which is put back to the old
            // value; the handler is unhooked around that write so the revert does not re-enter it.
            if (thisEntry != null && thisEntry.Text != null && thisEntry.Text.Length > MaxLength)
            {
                thisEntry.TextChanged -= OnEntryTextChanged;
                thisEntry.Text = e.OldTextValue;
                thisEntry.TextChanged += OnEntryTextChanged;
            }
        }
    }
}
