/*
 * Loads or refreshes the page's data set through a NAV event id taken from the block, choosing
 * between the two by the UpdateOption field.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Execute the WfLoadDataSet block
    /// </summary>
    public class WfLoadDataSetBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfLoadDataSetBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfLoadDataSetBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfLoadDataSetBlock");
            string eventId = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "eventid", "");
            // UpdateOption 0 (the default) loads new data and 1 updates existing data. Any other
            // value does neither, yet the block still returns true.
            int loadType = _interpreter.GetFieldValueAsInt(_blockElement, "UpdateOption", 0);

            if (string.IsNullOrEmpty(eventId))
            {
                // The block's XML is appended to the message so the misconfigured block can be
                // found.
                throw new Exception("There is a missing definition for 'eventid'" + SyvaZa.WarehouseInsight.Portable.XmlTools.GetOuterXML(_blockElement));
            }

            // Convert.ToInt32 throws FormatException for a non-numeric eventid.
            int eventIdInt = Convert.ToInt32(eventId);

            if (loadType == 0)
            {
                //load new data
                int lastRowCount = await _interpreter.Page.LoadDataSetAsync(eventIdInt);
                // lastrowcount is stored as an int, not a string, and only on a full load.
                _interpreter.Page.GetPageContext()["lastrowcount"] = lastRowCount;
            }
            else if (loadType == 1)
            {
                //update existing data
                await _interpreter.Page.UpdateDataSetAsync(eventIdInt);
            }

            App.Logger.Trace("Stop WfLoadDataSetBlock");
            return await Task.FromResult(true);
        }
    }
}
