using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfLogicBoolean block
    /// </summary>
    public class WfLogicBooleanBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfLogicBooleanBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfLogicBooleanBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            // The value is read as a literal field, not resolved from context, unlike the negate
            // block.
            string fieldValue = _interpreter.GetFieldValue(_blockElement, "BOOL");
            _interpreter.LastValue = CommonFunctions.GetBool(fieldValue);
            return await Task.FromResult(System.Convert.ToBoolean(_interpreter.LastValue));
        }
    }
}
