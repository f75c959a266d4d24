/*
 * Opens the item tracking screen for the current workflow and waits until that screen completes
 * the task it is given. The requireln, requiresn, autotrackinginfo and labeldefaultqty settings
 * configure it. Scan listening is off while the screen is shown and turned back on in finally. The
 * screen's boolean result is not used; the block returns true once the wait ends.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfShowReservationsBlock : WfBlock, IWfBlock
    {
        public WfShowReservationsBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfShowReservationsBlock");

            try
            {
                // retrieve the element settings
                string sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "requireln", null);
                bool requireLotNumbers = CommonFunctions.GetBool(sValue);

                sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "requiresn", null);
                bool requireSerialNumbers = CommonFunctions.GetBool(sValue);

                sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "autotrackinginfo", null);
                bool autoGenerateItemTracking = CommonFunctions.GetBool(sValue);

                // labeldefaultqty falls back to -1 when it is missing or not an integer, for
                // example "abc" or an empty value.
                int numLabels = -1;
                sValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "labeldefaultqty", null);
                if (!int.TryParse(sValue, out numLabels)) { numLabels = -1; }

                _interpreter.Page.SetListenForScans(false);

                // Serial numbers are passed before lot numbers here, matching the parameter order
                // of ShowReservationDialog rather than the order the settings were read.
                await ShowReservationDialog(_interpreter.Page.GetNavigation(), requireSerialNumbers, requireLotNumbers, autoGenerateItemTracking, numLabels, _interpreter);
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }

            App.Logger.Trace("Stop WfShowReservationsBlock");

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Pushes the screen onto the navigation stack, not modally, without awaiting the push. The
        /// returned tcs.Task finishes only when the screen sets a result.
        /// </summary>
        public static Task<bool> ShowReservationDialog(INavigation navigation, bool requireSerialNumbers, bool requireLotNumbers, bool autoGenerateTracking, int numLabels, WfInterpreter interpreter)
        {
            var tcs = new TaskCompletionSource<bool>();
            navigation.PushAsync(new ItemTrackingMasterDetail(tcs, requireSerialNumbers, requireLotNumbers, autoGenerateTracking, numLabels, interpreter), ConfigManager.Instance.ShowPageAnimations);

            return tcs.Task;
        }
    }
}
