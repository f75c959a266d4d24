using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Run Nav event block
    /// </summary>
    public class WfRunEventBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfRunEventBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Workflow Interpreter.</param>
        public WfRunEventBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfRunEventBlock");
            bool worked = false;
            string eventId = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "eventid", "");

            // An empty event id skips the server call and returns false.
            if (!string.IsNullOrEmpty(eventId))
            {
                CommonFunctions.CheckError(await NAVConnectionManagement.Instance.GetResponseFromNAV(Convert.ToInt32(eventId), _interpreter.Page.GetPageContext()), true);
                worked = true;
            }
            App.Logger.Trace("Stop WfRunEventBlock");
            return worked;
        }
    }
}
