/*
 * Copies configuration values, plus the find-line behavior for the current workflow if there is
 * one, into the page context as strings.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfConfigToContextBlock : WfBlock, IWfBlock
    {
        public WfConfigToContextBlock(XElement blockElement, WfInterpreter interpreter) :
            base(blockElement, interpreter)
        {
        }

        public async System.Threading.Tasks.Task<Boolean> Execute()
        {
            App.Logger.Trace("Start WfConfigToContextBlock");

            // The case-insensitive comparer makes keys that differ only in case count as one
            // entry.
            Dictionary<String, Object> values = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            ConfigManager.Instance.Copy(values);

            var findLineBehavior = ConfigManager.Instance.GetFindLineBehavior(_interpreter.WorkFlowName);
            if (findLineBehavior != null)
            {
                // Writes into the same dictionary after the configuration copy.
                findLineBehavior.CopyToContext(values);
            }

            foreach (String key in values.Keys)
            {
                // Lowercasing makes the skip match "Logo", "PASSWORD" and similar spellings. These
                // two keys are never written to the context.
                switch (key.ToLower())
                {
                    case "logo":
                        continue;
                    case "password":
                        continue;
                    default:
                        String value = Convert.ToString(values[key]);
                        if (value != null)
                        {
                            // Only values of up to 250 characters are kept. A 300-character value
                            // is stored as an empty string, so the key still exists.
                            if (value.Length <= 250)
                            {
                                _interpreter.Page.GetPageContext()[key] = value;
                            }
                            else
                            {
                                _interpreter.Page.GetPageContext()[key] = string.Empty;
                            }
                        }
                        else
                        {
                            // A null from Convert.ToString also becomes an empty string, so every
                            // key that is not skipped gets a value.
                            _interpreter.Page.GetPageContext()[key] = string.Empty;
                        }
                        break;
                }
            }

            App.Logger.Trace("Stop WfConfigToContextBlock");
            return await System.Threading.Tasks.Task.FromResult(true);
        }
    }
}
