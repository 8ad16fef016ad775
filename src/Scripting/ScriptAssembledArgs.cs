/*
 * Bundles a built script with its start delay, par time and expected shot count.
 */
namespace CalroMex.Scripting
{
    public class ScriptAssembledArgs
    {
        public Script Script { get; set; }

        public double StartDelay { get; set; }

        public double ParTime { get; set; }

        public int ExpectedShotCount { get; set; }
    }
}
