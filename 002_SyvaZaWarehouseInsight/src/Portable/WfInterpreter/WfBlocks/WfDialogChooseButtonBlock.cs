/*
 * Workflow block that shows a modal button dialog built from the title, message and
 * comma-separated options read from its XML element. It writes the outcome into the page context
 * and the interpreter's LastValue. Scan listening is off while the dialog is open and is restored
 * in the finally block, even if extraction or the dialog throws. The static helper returns a task
 * tied to the dialog page, so Execute resumes only once that task is completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDialogChooseButtonBlock : WfBlock, IWfBlock
    {
        public WfDialogChooseButtonBlock(XElement blockElement, WfInterpreter interpreter) : 
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogChooseButtonBlock");
            try
            {
                string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "title", null);
                string message = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "message", null);
                // Options are split on commas without trimming, so "Yes,No" gives two buttons with
                // indexes 0 and 1, while "Yes, No" gives a second option of " No".
                var options = new List<string>((await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "options", null)).Split(','));
                _interpreter.Page.SetListenForScans(false);
                var result = await ChooseButtonDialog(_interpreter.Page.GetNavigation(), title, message, options, 0);
                // The dialog result enum is stored as its integer value in text form;
                // selection_text and action_result both receive the chosen option text.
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
            App.Logger.Trace("Stop WfDialogChooseButtonBlock");
            return true;
        }

        public static Task<ChooseOptionDialogResult> ChooseButtonDialog(INavigation navigation, string title, string prompt, List<string> buttonOptions, int defaultIndex)
        {
            var tcs = new TaskCompletionSource<ChooseOptionDialogResult>();
            // PushModalAsync is not awaited; the returned task belongs to the completion source,
            // so callers wait for whoever sets its result, not for the push itself.
            navigation.PushModalAsync(new SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow.ChooseButtonDialog(tcs, title, prompt, buttonOptions, defaultIndex), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }
    }
}
