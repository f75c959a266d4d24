using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfLogicNegate block
    /// </summary>
    class WfLogicNegateBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfLogicNegateBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfLogicNegateBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            // Unlike the literal boolean block, the input here is resolved against page context
            // before being negated.
            string boolInput = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "BOOL");

            _interpreter.LastValue = !CommonFunctions.GetBool(boolInput);
            return await Task.FromResult(System.Convert.ToBoolean(_interpreter.LastValue));
        }
    }
}
