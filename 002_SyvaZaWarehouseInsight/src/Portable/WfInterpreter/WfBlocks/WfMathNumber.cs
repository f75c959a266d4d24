using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfMathNumber block
    /// </summary>
    public class WfMathNumber : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfMathNumber"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfMathNumber(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            string fieldValue = _interpreter.GetFieldValue(_blockElement, "NUM");
            // Stored as a decimal so compare blocks treat it as a number.
            _interpreter.LastValue = CommonFunctions.GetDecimal(fieldValue);
            return await Task.FromResult(true);
        }
    }
}
