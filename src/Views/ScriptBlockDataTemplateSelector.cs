/*
 * Picks a list cell layout for each script block: LoopBlock items get the loop cell, and every
 * other item gets the default cell.
 */
using Xamarin.Forms;
using CalroMex.Scripting;

namespace CalroMex.Views
{
    public class ScriptBlockDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Both templates are created once and reused for every item.
        /// </summary>
        readonly DataTemplate _DefaultTemplate;
        readonly DataTemplate _LoopTemplate;
        public ScriptBlockDataTemplateSelector()
        {
            _DefaultTemplate = new DataTemplate(typeof(DefaultScriptBlockViewCell));
            _LoopTemplate = new DataTemplate(typeof(LoopScriptBlockViewCell));
        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Subclasses of LoopBlock match too; null falls through to the default.
            if (item is LoopBlock)
            {
                return _LoopTemplate;
            }
            return _DefaultTemplate;
        }
    }
}
