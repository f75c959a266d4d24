/*
 * Shows the license-plate list dialog modally, configured by the showassigned, allowremove and
 * allownew settings, and waits for it to close. Scan listening is turned off while the dialog is
 * open and turned back on in finally, even when the dialog throws. The outcome goes to the page
 * context in two keys. dialog_result holds the numeric dialog result as text. action_result holds
 * the chosen record's No_ value, or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfShowLPListBlock : WfBlock, IWfBlock
    {
        public WfShowLPListBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfShowLPListBlock");

            try
            {
                // retrieve the element settings
                string sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "showassigned", null);
                bool showAssigned = CommonFunctions.GetBool(sValue);

                sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "allowremove", null);
                bool allowRemove = CommonFunctions.GetBool(sValue);

                sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "allownew", null);
                bool allowNew = CommonFunctions.GetBool(sValue);

                string title = "LP List";
                string prompt = "Choose LP";
                
                // Listening is switched off only after the settings are read; the finally still
                // switches it on if a setting read throws first.
                _interpreter.Page.SetListenForScans(false);

                var result = await ShowLPListDialog(_interpreter.Page.GetNavigation(), title, prompt, showAssigned, allowNew, allowRemove, _interpreter.Page.GetPageContext());

                // put the dialog result and the action results into the control's context
                _interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
                // action_result is empty when the dialog returned no action results or none under
                // the key No_.
                _interpreter.Page.GetPageContext()["action_result"] = result.ActionResults == null || !result.ActionResults.ContainsKey("No_") ? "" : result.ActionResults["No_"].ToString();
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }

            App.Logger.Trace("Stop WfShowLPListBlock");

            return true;
        }

        /// <summary>
        /// Returns tcs.Task rather than the navigation push, so the task completes only when the
        /// dialog, which receives tcs, sets a result. The push itself is started without being
        /// awaited.
        /// </summary>
        public static Task<TableLookupDialogResult> ShowLPListDialog(INavigation navigation, string title, string prompt, bool showAssigned, bool allowNew, bool allowRemove, Dictionary<string, object> context)
        {
            var tcs = new TaskCompletionSource<TableLookupDialogResult>();
            navigation.PushModalAsync(new LicensePlateListDialog(tcs, title, prompt, showAssigned, allowNew, allowRemove, context), ConfigManager.Instance.ShowPageAnimations);

            return tcs.Task;
        }
    }
}
