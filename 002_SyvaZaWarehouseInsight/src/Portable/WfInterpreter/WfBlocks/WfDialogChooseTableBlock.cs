/*
 * Workflow block that opens a modal table-selection dialog for an event id read from its XML
 * element, passing it the live page context and the workflow name. On OK, every entry the dialog
 * returns is copied into the page context under a prefixed key. Scan listening is paused for the
 * dialog and restored in finally.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDialogChooseTableBlock : WfBlock, IWfBlock
    {
        public WfDialogChooseTableBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogChooseTableBlock");
            try
            {
                string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formtitle", "");
                string prompt = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formprompt", "");
                var tableID = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "table_id", "0");
                var tableFilter = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "table_filter", "");
                var tableFields = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "table_fields", "");
                // The eventid text is converted by CommonFunctions.GetInt with 0 passed as the
                // fallback argument, and "0" is also the default when the element lacks the value.
                int eventId = CommonFunctions.GetInt(await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "eventid", "0"), 0);
               
                _interpreter.Page.SetListenForScans(false);
                var result = await ChooseTableDialog.ShowChooseTableDialog(_interpreter.Page.GetNavigation(), title, prompt, eventId, _interpreter.Page.GetPageContext(), _interpreter.WorkFlowName);
                _interpreter.Page.GetPageContext()["dialog_result"] = System.Convert.ToInt32(result.DialogResult).ToString();
                if (result.DialogResult == DialogResult.OK)
                {
                    // Each returned key is prefixed, so a result key "Code" is stored as
                    // "action_result.Code". Keys from earlier runs that the dialog does not return
                    // are left untouched, and nothing is copied unless the result is OK.
                    foreach (string key in result.ActionResults.Keys)
                    {
                        _interpreter.Page.GetPageContext()[string.Format("action_result.{0}", key)] = result.ActionResults[key];
                    }
                }
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }
            App.Logger.Trace("Stop WfDialogChooseTableBlock");
            return true;
        }
    }
}
