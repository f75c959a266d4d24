using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfEvalText block
    /// </summary>
    public class WfEvalTextBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfEvalTextBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfEvalTextBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfEvalTextBlock");
            // Read back from the "expression" context key rather than the return value; empty
            // input leaves LastValue unchanged.
            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "expression");
            string input = System.Convert.ToString(_interpreter.Page.GetPageContext()["expression"]);

            if (!string.IsNullOrEmpty(input))
            {
                _interpreter.LastValue = System.Convert.ToString(MathSolver.EquationSolver.SolveText(input, _interpreter.Page.GetPageContext()));
            }

            App.Logger.Trace("Stop WfEvalTextBlock");
            return true;
        }
    }
}
