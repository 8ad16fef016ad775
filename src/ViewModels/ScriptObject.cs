/*
 * Holds just one settable name string.
 */
namespace CalroMex.ViewModels
{
    public class ScriptObject
    {
        public string Name { get; set; }
    }
}
