/*
 * Sets the context flag newdocumentscanned to 1 when the checkvalue text starts with the
 * prefixtocheck text, ignoring case, and to 0 otherwise.
 */
using System;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfCheckNewDocScannedBlock : WfBlock, IWfBlock
    {
        public WfCheckNewDocScannedBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            App.Logger.Trace("Start WfCheckNewDocScannedBlock");
            // The returned strings are discarded. The reads below take both values from the page
            // context under these same key names.
            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "prefixtocheck", null);
            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "checkvalue", null);

            // Convert.ToString turns a null object into an empty string, so StartsWith below is
            // not called on null.
            String docNoScanned = Convert.ToString(_interpreter.Page.GetPageContext()["checkvalue"]);
            String prefix = Convert.ToString(_interpreter.Page.GetPageContext()["prefixtocheck"]);

            if (!string.IsNullOrEmpty(prefix))
            {
                // For example, prefix "PO" and scanned "po1234" give 1, while "SO1234" gives 0.
                if (docNoScanned.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
                {
                    _interpreter.Page.GetPageContext()["newdocumentscanned"] = 1;
                }
                else
                {
                    _interpreter.Page.GetPageContext()["newdocumentscanned"] = 0;
                }
            }
            else
            {
                // An empty prefix gives 0, even though every string starts with "".
                _interpreter.Page.GetPageContext()["newdocumentscanned"] = 0;
            }


            App.Logger.Trace("Stop WfCheckNewDocScannedBlock");
            return true;
        }
    }
}
