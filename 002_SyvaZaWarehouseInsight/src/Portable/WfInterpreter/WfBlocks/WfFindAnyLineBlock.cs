using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes WfFindAnyLine block
    /// </summary>
    public class WfFindAnyLineBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfFindAnyLineBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfFindAnyLineBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfFindAnyLineBlock");
            // Both values are resolved against the current context before the search; the outcome
            // is published as "1" or "0" in "found".
            string columnToFind = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "columntofind");
            string searchPattern = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "searchvalue");

            bool found = await _interpreter.Page.FindAnyLine(columnToFind, searchPattern);
            _interpreter.Page.GetPageContext()["found"] = found ? "1" : "0";
            App.Logger.Trace("Stop WfFindAnyLineBlock");
            return true;
        }
    }
}
