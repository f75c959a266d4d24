/*
 * Runs a server event whose id comes from the eventid setting. It stores the first value of the
 * XML response in the page context under the name given by the valuename field.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfRunEventToValueBlock : WfBlock, IWfBlock
    {
        public WfRunEventToValueBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfRunEventToValueBlock");

            bool worked = false;
            String soapXml = string.Empty;

            // An empty or missing id skips both the call and the store, and the block returns
            // false; a non-numeric id makes Convert.ToInt32 throw FormatException.
            string value = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "eventid", "");
            if (!string.IsNullOrEmpty(value))
            {
                soapXml = await NAVConnectionManagement.Instance.GetResponseFromNAV(Convert.ToInt32(value), _interpreter.Page.GetPageContext());

                // Throws an exception if there is a NAV error and they did not setup a WHERE error handler
                CommonFunctions.CheckError(soapXml, true);
                worked = true;
            }

            if (worked)
            {
                // valuename is read as a raw field rather than through ExtractValueAsync, and an
                // existing context entry of that name is overwritten.
                string valueName = _interpreter.GetFieldValue(_blockElement, "valuename");
                _interpreter.Page.GetPageContext()[valueName] = CommonFunctions.GetFirstValueInDocument(soapXml);
            }

            App.Logger.Trace("Stop WfRunEventToValueBlock");

            return await Task.FromResult(worked);
        }
    }
}
