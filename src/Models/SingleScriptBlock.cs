/*
 * Wraps a ScriptBlock; Icon reads its IconFile, so Script must be set before Icon is read.
 */
using CalroMex.Scripting;

namespace CalroMex.Models
{
    public class SingleScriptBlock
    {
        public ScriptBlock Script { get; set; }

        public string Icon
        {
            get
            {
                return Script.IconFile;
            }
        }
    }
}
