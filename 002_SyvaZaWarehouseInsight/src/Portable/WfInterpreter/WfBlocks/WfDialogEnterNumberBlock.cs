/*
 * Workflow block that asks for a number in a modal dialog, taking the default, bounds and decimal
 * handling from its XML element or falling back to configuration. Text values are parsed with the
 * cached server culture, and the result is converted back to server format before it is stored in
 * the page context. Scan listening is paused around the dialog and restored in finally.
 */
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfDialogEnterNumberBlock : WfBlock, IWfBlock
    {
        public WfDialogEnterNumberBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogEnterNumberBlock");

            try
            {
                string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formtitle", string.Empty);
                string prompt = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formprompt", string.Empty);
                string defaultValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formdefaultvalue", "0");
                // Missing bounds default to the text of int.MinValue and int.MaxValue, so an
                // unbounded dialog still gets finite minimum and maximum decimals.
                string minValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formminvalue", int.MinValue.ToString());
                string maxValue = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formmaxvalue", int.MaxValue.ToString());
                // allowdecimals falls back to the configured AllowDecimals, written as "1" or "0".
                // When it reads as false, the configured DecimalPlaces is replaced by 0, so the
                // dialog is given zero decimal places.
                string allowDecimals = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "allowdecimals", ConfigManager.Instance.AllowDecimals ? "1" : "0");
                int decimalPlaces = ConfigManager.Instance.DecimalPlaces;

                if (CommonFunctions.GetBool(allowDecimals) == false)
                {
                    decimalPlaces = 0;
                }

                _interpreter.Page.SetListenForScans(false);

                var result = await EnterNumberDialog.ShowEnterNumberDialog(
                    _interpreter.Page.GetNavigation(),
                    title,
                    prompt,
                    CommonFunctions.GetDecimal(defaultValue, ConfigManager.Instance.CachedNAVServerCulture),
                    CommonFunctions.GetDecimal(minValue, ConfigManager.Instance.CachedNAVServerCulture),
                    CommonFunctions.GetDecimal(maxValue, ConfigManager.Instance.CachedNAVServerCulture),
                    decimalPlaces,
                    true,
                    false);
                // Both keys are written whatever the dialog result is, so a cancel still stores
                // OutputValue in action_result.
                _interpreter.Page.GetPageContext()["dialog_result"] = System.Convert.ToInt32(result.DialogResult).ToString();
                _interpreter.Page.GetPageContext()["action_result"] = CommonFunctions.ConvertDecimalToStringForServer(result.OutputValue);
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }
            App.Logger.Trace("Stop WfDialogEnterNumberBlock");
            return true;
        }
    }
}
