/*
 * Sets the page's status bar text from the block's expression after substituting [name] tokens
 * from the page context; no arithmetic is evaluated.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable.MathSolver;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfSetStatusBlock : WfBlock, IWfBlock
    {
        public WfSetStatusBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfSetStatusBlock");

            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "expression", null);
            // The expression is read back from the page context under the key expression; if that
            // key is absent the indexer throws.
            string expression = Convert.ToString(_interpreter.Page.GetPageContext()["expression"]);
            string setExpression = "";
            // An empty expression still updates the status bar, clearing it with an empty string.
            if (!string.IsNullOrEmpty(expression))
            {
                setExpression = Convert.ToString(EquationSolver.SolveText(expression, _interpreter.Page.GetPageContext()));
            }
            _interpreter.Page.SetStatusBarText(setExpression);

            App.Logger.Trace("Stop WfSetStatusBlock");

            return true;
        }
    }
}
