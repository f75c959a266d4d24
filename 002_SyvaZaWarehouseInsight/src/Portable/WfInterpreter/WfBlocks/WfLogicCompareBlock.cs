/*
 * Compares two sub-expressions named A and B using the operator in the OP field. Each is run as
 * its own workflow and its result is read back from LastValue. Both are then coerced to a common
 * type and compared as booleans, numbers or strings. The boolean result is returned and also
 * written to LastValue for an enclosing block.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfLogicCompare block
    /// </summary>
    public class WfLogicCompareBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfLogicCompareBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfLogicCompareBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            XElement valueANode = XmlTools.SelectSingleNode(_blockElement, "value", "name", "A");
            XElement valueBNode = XmlTools.SelectSingleNode(_blockElement, "value", "name", "B");
            string compareType = _interpreter.GetFieldValue(_blockElement, "OP");

            if (valueANode == null)
            {
                throw new Exception("missing valueA in " + XmlTools.GetOuterXML(_blockElement));
            }
            if (valueBNode == null)
            {
                throw new Exception("missing valueB in " + XmlTools.GetOuterXML(_blockElement));
            }

            // A runs before B, and each run overwrites LastValue, so each value must be captured
            // right after its own run.
            await _interpreter.ExecuteWorkflowFromThisElementAsync(valueANode, _interpreter.Page.GetPageContext());
            object valueA = _interpreter.LastValue;

            await _interpreter.ExecuteWorkflowFromThisElementAsync(valueBNode, _interpreter.Page.GetPageContext());
            object valueB = _interpreter.LastValue;

            bool retVal = false;

            decimal valueANumber, valueBNumber;
            bool valueABool, valueBBool;
            // Numbers take priority: values such as "5" and 5 both become decimal 5 if IsNumerical
            // accepts them. If only one side is numeric, neither is converted.
            if (CommonFunctions.IsNumerical(valueA, out valueANumber) && CommonFunctions.IsNumerical(valueB, out valueBNumber))
            {
                //both numbers, compare them that way
                valueA = valueANumber;
                valueB = valueBNumber;
            }
            else if (CommonFunctions.IsBoolean(valueA, out valueABool) && CommonFunctions.IsBoolean(valueB, out valueBBool))
            {
                //both booleans, compare them that way
                valueA = valueABool;
                valueB = valueBBool;
            }

            if (valueA is bool && valueB is bool)
            {
                retVal = CommonFunctions.CompareBool(Convert.ToBoolean(valueA), Convert.ToBoolean(valueB), compareType);
            }
            else if ((valueA is Int32 || valueA is Double || valueA is Decimal || valueA is float) && (valueB is Int32 || valueB is Double || valueB is Decimal || valueB is float))
            {
                retVal = CommonFunctions.CompareNumbers(Convert.ToDecimal(valueA), Convert.ToDecimal(valueB), compareType);
            }
            else if (valueA is string)
            {
                // Mixed types, say a bool and a string, end up here or in the branch below and are
                // compared by their string forms.
                retVal = CommonFunctions.CompareStrings(Convert.ToString(valueA), Convert.ToString(valueB), compareType);
            }
            else
            {
                retVal = CommonFunctions.CompareStrings(Convert.ToString(valueA), Convert.ToString(valueB), compareType);
            }
            
            _interpreter.LastValue = CommonFunctions.GetBool(retVal);

            return retVal;
        }
    }
}
