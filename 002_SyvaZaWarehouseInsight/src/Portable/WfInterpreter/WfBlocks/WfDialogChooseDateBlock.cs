/*
 * Workflow block that asks the user for a date in a modal dialog, preselecting a default taken
 * from its XML element or otherwise today's date. The chosen date and the dialog result go into
 * the page context. Scan listening is disabled for the dialog and re-enabled in finally.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using System;
using System.Globalization;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDialogChooseDateBlock : WfBlock, IWfBlock
    {
        public WfDialogChooseDateBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogChooseDateBlock");
            try
            {
                string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formtitle", string.Empty);
                string prompt = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formprompt", string.Empty);
                string defaultDateString = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "default", string.Empty);
                string format = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "format", string.Empty);

                DateTime defaultDate = DateTime.Today;
                if (!string.IsNullOrEmpty(defaultDateString))
                {
                    // Without a format, the default is parsed by DateTime.Parse under the current
                    // culture. With one, ParseExact under the invariant culture must match
                    // exactly, so "dd-MM-yyyy" needs a two-digit day and month, and a mismatch
                    // throws out of Execute.
                    if (string.IsNullOrEmpty(format))
                    {
                        defaultDate = DateTime.Parse(defaultDateString);
                    }
                    else
                    {
                        defaultDate = DateTime.ParseExact(defaultDateString, format, CultureInfo.InvariantCulture);
                    }
                }

                _interpreter.Page.SetListenForScans(false);
                var result = await ChooseDateDialog.ShowChooseDateDialog(_interpreter.Page.GetNavigation(), title, prompt, defaultDate, format);
                // dialog_result is written for every outcome, but the date keys are written only
                // on OK, so a cancel leaves any earlier action_result and date values in place.
                _interpreter.Page.GetPageContext()["dialog_result"] = System.Convert.ToInt32(result.DialogResult).ToString();
                if (result.DialogResult == DialogResult.OK)
                {
                    _interpreter.Page.GetPageContext()["action_result"] = System.Convert.ToString(result.DisplayDate);
                    try
                    {
                        // Besides the current-culture text in action_result, the date is stored in
                        // the "u" universal sortable pattern and the "r" RFC 1123 pattern; any
                        // formatting exception here is swallowed so the block still returns true.
                        _interpreter.Page.GetPageContext()["date_universal"] = result.DisplayDate.ToString("u");
                        _interpreter.Page.GetPageContext()["date_rfc1123"] = result.DisplayDate.ToString("r");
                    }
                    catch { }
                }
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }
            App.Logger.Trace("Stop WfDialogChooseDateBlock");
            return true;
        }
    }
}
