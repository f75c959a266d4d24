/*
 * Combines two sub-expressions A and B with AND or OR, taken from the OP field. Both sub-workflows
 * are run in order and their LastValue results turned into booleans. The operator is then applied,
 * and the result is returned and stored in LastValue.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfLogicOperation block
    /// </summary>
    public class WfLogicOperationBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfLogicOperationBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param
        public WfLogicOperationBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            bool retVal = false;

            XElement valueANode = XmlTools.SelectSingleNode(_blockElement, "value", "name", "A");
            XElement valueBNode = XmlTools.SelectSingleNode(_blockElement, "value", "name", "B");
            string compareType = _interpreter.GetFieldValue(_blockElement, "OP");

            if (valueANode == null || valueBNode == null)
            {
                throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_missing_logic_value"), XmlTools.GetOuterXML(_blockElement)));
            }

            // Both sides are always run before the operator is checked, so B's side effects happen
            // even when A alone would decide an AND or OR.
            await _interpreter.ExecuteWorkflowFromThisElementAsync(valueANode, _interpreter.Page.GetPageContext());
            object valueA = _interpreter.LastValue;

            await _interpreter.ExecuteWorkflowFromThisElementAsync(valueBNode, _interpreter.Page.GetPageContext());
            object valueB = _interpreter.LastValue;

            bool leftValue = false;
            bool rightValue = false;

            try
            {
                // A null result counts as false. Any exception from the string conversion or
                // GetBool also falls back to false instead of stopping the workflow.
                if (valueA == null)
                    leftValue = false;
                else
                    leftValue = CommonFunctions.GetBool(Convert.ToString(valueA));
            }
            catch
            {
                leftValue = false;
            }

            try
            {
                if (valueB == null)
                    rightValue = false;
                else
                    rightValue = CommonFunctions.GetBool(Convert.ToString(valueB));
            }
            catch
            {
                rightValue = false;
            }

            // The operator is matched case-insensitively, so AND and and are treated alike. Any
            // other value throws a translated error naming the operator and the block XML, after
            // both sides have already run.
            if (compareType.ToLower() == "and")
            {
                retVal = leftValue && rightValue;
            }
            else if (compareType.ToLower() == "or")
            {
                retVal = leftValue || rightValue;
            }
            else
            {
                throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_unknown_compare_type"), compareType, XmlTools.GetOuterXML(_blockElement)));
            }

            _interpreter.LastValue = CommonFunctions.GetBool(retVal);

            return retVal;
        }
    }
}
