/*
 * Exposes, for a script block type T, a display name and icon file name read from attributes on T.
 */
using System.ComponentModel;
using CalroMex.Scripting;

namespace CalroMex.ViewModels
{
    class ScriptBlockViewModel<T> : ViewModelBase where T : ScriptBlock
    {
        /// <summary>
        /// Read from T itself, so all instances sharing T return identical values.
        /// </summary>
        public string Name
        {
            get
            {
                return typeof(T).GetAttributeValue((DisplayNameAttribute dna) => dna.DisplayName);
            }
        }
        public string IconFile
        {
            get
            {

                return typeof(T).GetAttributeValue((ScriptBlockIconFileAttribute sbifa) => sbifa.IconFileName);
            }
        }
    }
}
