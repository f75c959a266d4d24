/*
 * Shows a free-text entry dialog for a workflow step and stores its result code and entered text
 * in the page context. Title, prompt, default text, maximum length and close-on-scan come from the
 * block element, falling back to empty strings, "1024" and "1".
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDialogEnterTextBlock : WfBlock, IWfBlock
    {
        public WfDialogEnterTextBlock(XElement blockElement, WfInterpreter interpreter)
            : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Always returns true; a failure in the dialog propagates as an exception after scan
        /// listening has been turned back on.
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogEnterTextBlock");
            try
            {
                string title = await this._interpreter.ExtractValueAsync(this._interpreter.Page.GetPageContext(), this._blockElement, "formtitle", string.Empty);
                string prompt = await this._interpreter.ExtractValueAsync(this._interpreter.Page.GetPageContext(), this._blockElement, "formprompt", string.Empty);
                string defaultValue = await this._interpreter.ExtractValueAsync(this._interpreter.Page.GetPageContext(), this._blockElement, "default", string.Empty);
                string maxLength = await this._interpreter.ExtractValueAsync(this._interpreter.Page.GetPageContext(), this._blockElement, "maxlength", "1024");
                string closeOnScan = await this._interpreter.ExtractValueAsync(this._interpreter.Page.GetPageContext(), this._blockElement, "closeonbarcodescan", "1");

                bool decodeScans = true;

                // Scans are decoded unless the page context holds "override_decode_scans" with a
                // false value.
                if (_interpreter.Page.GetPageContext().ContainsKey("override_decode_scans"))
                {
                    decodeScans = _interpreter.Page.GetPageContext()["override_decode_scans"].GetBool();
                }

                this._interpreter.Page.SetListenForScans(false);
                // If "maxlength" does not parse as an integer, GetInt falls back to 1024.
                InputBoxResult result = await EnterTextDialog.ShowEnterTextDialog(this._interpreter.Page.GetNavigation(), title, prompt, defaultValue, maxLength.GetInt(1024), false, false, closeOnScan.GetBool(), false, "", decodeScans);
                this._interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
                // A null text from the dialog is stored as an empty string, so later steps always
                // find a string under "action_result".
                this._interpreter.Page.GetPageContext()["action_result"] = result.Text == null ? "" : result.Text;
            }
            finally
            {
                this._interpreter.Page.SetListenForScans(true);
            }
            App.Logger.Trace("Stop WfDialogEnterTextBlock");
            return true;
        }
    }
}
