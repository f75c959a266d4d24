using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfEvalDec block
    /// </summary>
    public class WfEvalDecBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfEvalDecBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfEvalDecBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfEvalDecBlock");
            // The extracted value is read back from the context key rather than from the return
            // value, so the extraction is expected to store it under "expression".
            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "expression");
            string input = Convert.ToString(_interpreter.Page.GetPageContext()["expression"]);

            // An empty expression leaves LastValue unchanged from the previous block.
            if (!string.IsNullOrEmpty(input))
            {
                _interpreter.LastValue = Convert.ToDecimal(MathSolver.EquationSolver.Solve(input, _interpreter.Page.GetPageContext()));
            }
            App.Logger.Trace("Stop WfEvalDecBlock");
            return true;
        }
    }
}
