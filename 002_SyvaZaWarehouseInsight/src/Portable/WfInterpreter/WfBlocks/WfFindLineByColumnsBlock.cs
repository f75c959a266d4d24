using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfFindLineByColumns block
    /// </summary>
    public class WfFindLineByColumnsBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfFindLineByColumnsBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfFindLineByColumnsBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfFindLineByColumnsBlock");
            // Matching criteria come from the page itself, not from this block; the outcome is
            // stored as "1" or "0" in "found".
            bool found = await _interpreter.Page.FindMatchingLine();
            _interpreter.Page.GetPageContext()["found"] = found ? "1" : "0";
            App.Logger.Trace("Stop WfFindLineByColumnsBlock");
            return true;
        }
    }
}
