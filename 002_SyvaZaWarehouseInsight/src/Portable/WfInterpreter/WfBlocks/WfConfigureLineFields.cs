/*
 * Reads the column names for a line's quantities, line number, bin, shelf, item, variant, lot,
 * serial number, unit of measure and expiry date from the block's fields. It passes them to the
 * page as one CommonLineFields.
 */
using System;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfConfigureLineFields : WfBlock, IWfBlock
    {
        public WfConfigureLineFields(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            App.Logger.Trace("Start WfConfigureLineFields");

            String quantityToProcess = _interpreter.GetFieldValue(_blockElement, "quantitytoprocess");
            String quantityProcessed = _interpreter.GetFieldValue(_blockElement, "quantityprocessed");
            String quantityTotal = _interpreter.GetFieldValue(_blockElement, "quantitytotal");
            // This is the only read that passes false as the third argument. The others use the
            // method's default.
            String lineNo = _interpreter.GetFieldValue(_blockElement, "linenumbercolumn", false);
            String bin = _interpreter.GetFieldValue(_blockElement, "bincodecolumn");
            String shelf = _interpreter.GetFieldValue(_blockElement, "shelfcolumn");
            String itemNo = _interpreter.GetFieldValue(_blockElement, "itemnumbercolumn");
            String variant = _interpreter.GetFieldValue(_blockElement, "variantcolumn");
            String lot = _interpreter.GetFieldValue(_blockElement, "lotnumbercolumn");
            String serialNo = _interpreter.GetFieldValue(_blockElement, "serialnumbercolumn");
            String uom = _interpreter.GetFieldValue(_blockElement, "uomcolumn");
            String expirationDate = _interpreter.GetFieldValue(_blockElement, "expirydatecolumn");

            // The argument order differs from the read order: total comes first, then to-process,
            // then processed. Any change must keep the positions matching the CommonLineFields
            // constructor.
            _interpreter.Page.ConfigureLineFields(new CommonLineFields(quantityTotal, quantityToProcess, quantityProcessed, lineNo, bin, shelf, itemNo, variant, lot, serialNo, uom, expirationDate));

            App.Logger.Trace("Stop WfConfigureLineFields");
            return await System.Threading.Tasks.Task.FromResult(true);
        }
    }
}
