using System.Threading.Tasks;
using System.Xml.Linq;

using FFImageLoading.Forms;
using Xamarin.Forms;

using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

using System;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfDialogShowPicture block
    /// </summary>
    public class WfDialogShowPictureBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfDialogShowPictureBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfDialogShowPictureBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Executes the given Block.
        /// </summary>
        /// <returns><c>true</c>, if was executed, <c>false</c> otherwise.</returns>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogShowPictureBlock");
            string getfilename     = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "getfilename", "");
            string imageblob       = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "imageblob");
            string time            = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "displaytime", "");
            string enableControl   = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "enabled", "1");

            int displayTime;
            bool enabled = CommonFunctions.GetBool(enableControl);

            // A disabled block or one with neither a blob nor a file name ends here without
            // touching the context.
            if ((imageblob == string.Empty && getfilename == string.Empty) || !enabled)
                return true;

            // Computed but never read; the dialog is always given the blob text.
            bool usingFilename = getfilename != "";

            // An explicit display time must be a valid integer or Int32.Parse throws; empty falls
            // back to the configured value.
            if (time != "")
                displayTime = Int32.Parse(time);
            else
                displayTime = ConfigManager.Instance.GetValueAsInt("picture_display_time", 10); //10 seconds default

            await ShowPictureDialog(_interpreter.Page.GetNavigation(), "Image", imageblob, displayTime);

            // Both blob keys are cleared after display so a later picture or signature block does
            // not reuse the stale image.
            _interpreter.Page.GetPageContext()["imageblob"] = string.Empty;
            _interpreter.Page.GetPageContext()["myBlob"] = string.Empty;

            App.Logger.Trace("Stop WfDialogShowPictureBlock");
            return true;
        }

        /// <summary>
        /// Shows the picture dialog.
        /// </summary>
        /// <returns>The picture dialog.</returns>
        /// <param name="navigation">Navigation.</param>
        /// <param name="title">Title to display in dialog.</param>
        /// <param name="pictureString">Encoded picture to display.</param>
        /// <param name="displayTime">Time to display the picture.</param>
        public static Task<bool> ShowPictureDialog(INavigation navigation, string title, string pictureString, int displayTime)
        {
            // The returned task completes only when the dialog page sets this source, so callers
            // await the dialog closing, not the push.
            var data = new TaskCompletionSource<bool>();

            // The push is not awaited; completion is signalled through the task source instead.
            navigation.PushModalAsync(new SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow.ShowPictureDialog(data, title, pictureString, displayTime), ConfigManager.Instance.ShowPageAnimations);

            return data.Task;
        }
    }
}
