using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Does nothing
    /// </summary>
    public class WfEmptyBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfEmptyBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfEmptyBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            // Always succeeds so the workflow just moves on.
            return await Task.FromResult(true);
        }
    }
}
