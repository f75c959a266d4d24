/*
 * Workflow block that shows a modal picker listing the comma-separated options from its XML
 * element and preselects the entry matching the configured default. It stores the chosen index and
 * text in the page context and the interpreter's LastValue. Scan listening is paused around the
 * dialog and restored in finally.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDialogChoosePickerBlock : WfBlock, IWfBlock
    {
        public WfDialogChoosePickerBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogChoosePickerBlock");
            try
            {
                string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "title", string.Empty);
                string message = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "message", string.Empty);
                string options = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "options", null);
                string defaultValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "default", string.Empty);
                var optionsArray = new List<string>(options.Split(','));
                // IndexOf is an exact, case-sensitive match on the untrimmed split entries.
                // Options "Red,Green" with default "Green" select index 1, while a default of
                // "green" or "Blue" gives -1 and falls back to the first entry.
                int defaultIndex = optionsArray.IndexOf(defaultValue);
                if (defaultIndex == -1)
                {
                    defaultIndex = 0;
                }

                _interpreter.Page.SetListenForScans(false);
                var result = await ChoosePickerDialog.ShowChoosePickerDialog(_interpreter.Page.GetNavigation(), title, message, optionsArray, defaultIndex, true);
                // Unlike the date and table blocks, these keys are written whatever the dialog
                // result is.
                _interpreter.Page.GetPageContext()["dialog_result"] = System.Convert.ToInt32(result.DialogResult).ToString();

                _interpreter.Page.GetPageContext()["selection"] = System.Convert.ToString(result.OptionIndex);
                _interpreter.Page.GetPageContext()["selection_text"] = result.OptionText;
                _interpreter.Page.GetPageContext()["action_result"] = result.OptionText; 
                _interpreter.LastValue = result.OptionIndex;
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }
            App.Logger.Trace("Stop WfDialogChoosePickerBlock");
            return true;
        }
    }
}
