/*
 * The base for every script step. Subclasses supply Execute, while Name and IconFile are read by
 * default from the class's DisplayName and ScriptBlockIconFile attributes. Label defaults to an
 * empty string.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;


namespace CalroMex.Scripting
{
    public abstract class ScriptBlock
    {
        public abstract Task Execute(Guid? deviceId, System.Threading.CancellationToken cancellationToken);

        public virtual string Label { get => string.Empty; }

        public virtual string Name { get => GetType().GetAttributeValue<DisplayNameAttribute, string>(dna => dna.DisplayName); }

        public virtual string IconFile { get => GetType().GetAttributeValue<ScriptBlockIconFileAttribute, string>(sbifa => sbifa.IconFileName); }
    }


}
