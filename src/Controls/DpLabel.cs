/*
 * A Label subclass that adds no members and changes no defaults.
 */
using Xamarin.Forms;

namespace CalroMex.Controls
{
    public class DpLabel : Label
    {
        public DpLabel()
        {
        }
    }
}
