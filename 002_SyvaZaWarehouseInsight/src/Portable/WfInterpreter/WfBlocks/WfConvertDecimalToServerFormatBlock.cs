/*
 * Rewrites the context variable named in the VAR field from a decimal into the server's number
 * format. Any failure is swallowed.
 */
using System;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfConvertDecimalToServerFormatBlock : WfBlock, IWfBlock
    {
        public WfConvertDecimalToServerFormatBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            App.Logger.Trace("Start WfConvertDecimalToServerFormatBlock");

            try
            {
                String variableToConvert = _interpreter.GetFieldValue(_blockElement, "VAR");

                Boolean containsKey = true;

                // The exact name is tried first, then its lowercase form. For example, "Qty" is
                // missing, so "qty" is converted and written back under "qty".
                if (!_interpreter.Page.GetPageContext().ContainsKey(variableToConvert))
                {
                    variableToConvert = variableToConvert.ToLower();
                    containsKey = false;
                }
                if (!containsKey)
                {
                    // This runs only when the exact name was missing, and it rechecks using the
                    // lowercased name.
                    containsKey = _interpreter.Page.GetPageContext().ContainsKey(variableToConvert);
                }

                if (containsKey)
                {
                    // If this or the format call throws, for example on text that does not parse
                    // as a decimal, the catch below leaves the variable unchanged.
                    Decimal decimalValue = Convert.ToDecimal(_interpreter.Page.GetPageContext()[variableToConvert]);
                    _interpreter.Page.GetPageContext()[variableToConvert] = CommonFunctions.ConvertDecimalToNavCulture(decimalValue);
                }
            }
            catch
            {
                //ignore
            }

            App.Logger.Trace("Stop WfConvertDecimalToServerFormatBlock");
            return await System.Threading.Tasks.Task.FromResult(true);
        }
    }
}
