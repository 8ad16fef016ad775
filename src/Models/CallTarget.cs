using CalroMex.Scripting;
using Xamarin.Forms;

namespace CalroMex.Models
{
    /// <summary>
    /// Holds a prefix sound and a primary sound for one call.
    /// </summary>
    public class CallTarget
    {
        public LocalSound PrefixSound { get; set; }

        public LocalSound PrimarySound { get; set; }
    }
}
