/*
 * An Entry that switches its keyboard to the numeric layout on creation.
 */
using Xamarin.Forms;

namespace CalroMex.Controls
{
    public class NumericEntry : Entry
    {
        public NumericEntry()
        {
            Keyboard = Keyboard.Numeric;
        }
    }
}
