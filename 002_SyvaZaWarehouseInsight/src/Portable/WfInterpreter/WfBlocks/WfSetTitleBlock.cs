/*
 * Sets the page title from the block's expression after substituting [name] tokens from the page
 * context; the text is not evaluated as arithmetic.
 */
using System;
using System.Xml.Linq;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable.MathSolver;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfSetTitleBlock : WfBlock, IWfBlock
    {
        public WfSetTitleBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfSetTitleBlock");

            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "expression", null);
            string expression = Convert.ToString(_interpreter.Page.GetPageContext()["expression"]);
            // Unlike WfSetStatusBlock, this leaves the current title untouched when the expression
            // is empty.
            if (!string.IsNullOrEmpty(expression))
            {
                string toSet = Convert.ToString(EquationSolver.SolveText(expression, _interpreter.Page.GetPageContext()));
                _interpreter.Page.SetTitle(toSet);
            }

            App.Logger.Trace("Stop WfSetTitleBlock");

            return true;
        }
    }
}
