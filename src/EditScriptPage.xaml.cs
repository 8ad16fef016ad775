/*
 * Code-behind for a script editing page whose list taps open one of two popup editors, a loop
 * editor for loop blocks and a basic editor for everything else. Only one popup is visible at a
 * time. A tap in the loop editor's nested list hides the loop editor and records it in
 * _PopupThatWasOpen. The close and delete handlers re-show that popup once and then clear the
 * field. Deletions go through the view model, which is also the binding context.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalroMex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditScriptPage : ContentPage
    {
        private ViewModels.EditScriptViewModel _VM;
        /// <summary>
        /// Popup hidden to make room for a nested editor. It is set only for taps from the loop's
        /// nested list, and it is nulled after being re-shown so it is restored only once.
        /// </summary>
        private Views.PopUpDialogView _PopupThatWasOpen;

        public EditScriptPage(ViewModels.EditScriptViewModel vm)
        {
            InitializeComponent();

            _VM = vm;

            BindingContext = vm;
        }

        /// <summary>
        /// The block is read from the popup's binding context before hiding. If the context is not
        /// a ScriptBlock, nothing is deleted, but the popup still closes and any hidden parent
        /// returns.
        /// </summary>
        private void DeleteLabelGestures_Tapped(object sender, EventArgs e)
        {
            // Remove the selected block from the list
            Scripting.ScriptBlock block = BasicScriptBlockEditorPopup.BindingContext as Scripting.ScriptBlock;

            BasicScriptBlockEditorPopup.HideDialog();

            if (block != null)
            {
                _VM.DeleteBlock(block);
            }

            if (_PopupThatWasOpen != null)
            {
                _PopupThatWasOpen.ShowDialog();
                _PopupThatWasOpen = null;
            }
        }

        private void CloseLabelGestures_Tapped(object sender, EventArgs e)
        {
            BasicScriptBlockEditorPopup.HideDialog();

            if (_PopupThatWasOpen != null)
            {
                _PopupThatWasOpen.ShowDialog();
                _PopupThatWasOpen = null;
            }
        }

        /// <summary>
        /// For example, tapping a basic block inside a loop hides the loop editor and shows the
        /// basic editor, and closing that editor brings the loop editor back.
        /// </summary>
        private void ScriptBlocksListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // This is a little weird with nested lists.  Only pop one up at
            // a time, otherwise they stack up and you have to go through them
            // to get to where you were.

            if (sender == LoopBlockBlocksListView)
            {
                _PopupThatWasOpen = LoopBlockEditorPopup;
            }
            else
            {
                // Cleared for top-level taps so that closing does not reopen a popup left over
                // from an earlier nested tap.
                _PopupThatWasOpen = null;
            }

            if (_PopupThatWasOpen != null)
            {
                _PopupThatWasOpen.HideDialog();
            }

            // The editor is chosen by the tapped item's type, not by which list raised the tap.
            if (e.Item is Scripting.LoopBlock)
            {
                LoopBlockEditorPopup.BindingContext = e.Item;
                LoopBlockEditorPopup.ShowDialog();
            }
            else
            {
                BasicScriptBlockEditorPopup.BindingContext = e.Item;
                BasicScriptBlockEditorPopup.ShowDialog();
            }
        }



        /// <summary>
        /// Same as the basic editor's delete, but for the loop editor's block.
        /// </summary>
        private void DeleteLabelGestures2_Tapped(object sender, EventArgs e)
        {
            // Remove the selected block from the list
            Scripting.ScriptBlock block = LoopBlockEditorPopup.BindingContext as Scripting.ScriptBlock;

            LoopBlockEditorPopup.HideDialog();

            if (block != null)
            {
                _VM.DeleteBlock(block);
            }

            if (_PopupThatWasOpen != null)
            {
                _PopupThatWasOpen.ShowDialog();
                _PopupThatWasOpen = null;
            }
        }

        private void CloseLabelGestures2_Tapped(object sender, EventArgs e)
        {
            LoopBlockEditorPopup.HideDialog();

            if (_PopupThatWasOpen != null)
            {
                _PopupThatWasOpen.ShowDialog();
                _PopupThatWasOpen = null;
            }
        }
    }
}
