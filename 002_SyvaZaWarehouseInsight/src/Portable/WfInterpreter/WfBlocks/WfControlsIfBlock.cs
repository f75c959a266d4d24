/*
 * Runs an if / else-if / else chain. If the IF0 condition is true, DO0 runs. Otherwise IF1 selects
 * DO1. Failing both, the optional ELSE statement runs.
 */
using System;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfControlsIfBlock : WfBlock, IWfBlock
    {
        public WfControlsIfBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            Boolean haveboolresult = false;

            XElement boolblock = XmlTools.SelectSingleNode(_blockElement, "value", "name", "IF0");
            XElement statement = XmlTools.SelectSingleNode(_blockElement, "statement", "name", "DO0");

            // IF0 and DO0 are required. Either one missing throws, with the block's XML appended
            // to the message.
            if (boolblock == null)
            {
                throw new Exception(TranslationManager.Instance.GetTranslation("err_if_missing_condition") + XmlTools.GetOuterXML(_blockElement));
            }
            else if (statement == null)
            {
                throw new Exception(TranslationManager.Instance.GetTranslation("The if statement is missing a statement.") + XmlTools.GetOuterXML(_blockElement));
            }
            else
            {
                // The condition is evaluated by running its blocks. The branch then tests the
                // interpreter's LastValue, not this returned flag.
                haveboolresult = await _interpreter.ExecuteWorkflowFromThisElementAsync(boolblock, _interpreter.Page.GetPageContext());
                //if the first evaluates to "TRUE" do the stuff
                if (CommonFunctions.GetBool(_interpreter.LastValue))
                {
                    await _interpreter.ExecuteIfDoBlockAsync(_interpreter.Page.GetPageContext(), statement);
                }
                else //time for an "else if"
                {
                    //check for the 2nd value
                    boolblock = XmlTools.SelectSingleNode(_blockElement, "value", "name", "IF1");
                    // An else-if counts only when both IF1 and DO1 exist.
                    statement = XmlTools.SelectSingleNode(_blockElement, "statement", "name", "DO1");
                    // Reset so that a missing IF1 or DO1 falls through to ELSE instead of reusing
                    // the LastValue left over from IF0.
                    haveboolresult = false;
                    if ((boolblock != null) && (statement != null))
                    {
                        haveboolresult = await _interpreter.ExecuteWorkflowFromThisElementAsync(boolblock, _interpreter.Page.GetPageContext());
                    }

                    //if the 2nd evaluates to "TRUE" do the stuff
                    if (haveboolresult && CommonFunctions.GetBool(_interpreter.LastValue))
                    {
                        await _interpreter.ExecuteIfDoBlockAsync(_interpreter.Page.GetPageContext(), statement);
                    }
                    else //still nothing? execute the "else"
                    {
                        // ELSE is optional. Without it, a chain whose conditions are all false
                        // runs nothing.
                        statement = XmlTools.SelectSingleNode(_blockElement, "statement", "name", "ELSE");
                        if (statement != null)
                        {
                            await _interpreter.ExecuteIfDoBlockAsync(_interpreter.Page.GetPageContext(), statement);
                        }
                    }
                }
            }

            // Returns true whichever branch ran, so the workflow continues after the chain.
            return true;
        }
    }
}
