/*
 * Workflow block that copies one named variable from the page context into a new case-insensitive
 * dictionary. It then hands that single-entry dictionary to the page's CopyContext, and throws a
 * translated error when the variable cannot be found.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    internal class WfCopyVarToFormContextBlock : WfBlock, IWfBlock
    {
        public WfCopyVarToFormContextBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfCopyVarToFormContextBlock");

            var copyContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            string varName = _interpreter.GetFieldValue(this._blockElement, "VAR");

            // Fall back to the lower-case variable name if the exact name is not found.
            if (!_interpreter.Page.GetPageContext().ContainsKey(varName))
            {
                // Example: a VAR of "ItemNo" that is not present is retried as "itemno"; no other
                // spellings are tried.
                varName = varName.ToLower();
            }

            // Reached when both the exact and the lower-case spelling are missing, so the block
            // fails rather than copying nothing.
            if (!_interpreter.Page.GetPageContext().ContainsKey(varName))
            {
                throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_copy_var_failed"), varName));
            }
            copyContext[varName] = _interpreter.Page.GetPageContext()[varName];

            // CopyContext only ever receives this one entry, keyed by whichever spelling was
            // found.
            _interpreter.Page.CopyContext(copyContext);

            App.Logger.Trace("Stop WfCopyVarToFormContextBlock");

            return await Task.FromResult(true);
        }
    }
}
