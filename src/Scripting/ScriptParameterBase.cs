/*
 * The base for script parameters: a prompt, a value, and the block Script runs before its main
 * blocks.
 */
namespace CalroMex.Scripting
{
    public abstract class ScriptParameterBase
    {
        public abstract string Prompt { get; }

        public abstract object Value { get; set; }

        public abstract ScriptBlock GetBlock();
    }
}
