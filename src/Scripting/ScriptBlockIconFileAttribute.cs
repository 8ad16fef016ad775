/*
 * A class-only attribute that names the icon image file ScriptBlock.IconFile reads for each step
 * type.
 */
using System;

namespace CalroMex.Scripting
{
    [AttributeUsage(AttributeTargets.Class)]
    class ScriptBlockIconFileAttribute : Attribute
    {

        public string IconFileName { get; private set; }

        public ScriptBlockIconFileAttribute(string fileName)
        {
            IconFileName = fileName;
        }

    }
}
