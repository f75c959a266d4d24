/*
 * Writes the page's action_result into one field of a table record through
 * NAVConnectionManagement.SetRecordValue. The record is selected by a filter built from
 * page-context values. The table number, field name and filter list are extracted into the page
 * context and read back from there. The filter list names context keys, and each found key becomes
 * a NAME=CONST(value) term inside WHERE (...). The block returns false after showing a message
 * when the filter cannot be built; otherwise it returns whether the call reported success.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Threading.Tasks;


namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfRunEventToSetTableValueBlock : WfBlock, IWfBlock
    {
        public WfRunEventToSetTableValueBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter) { }

        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfRunEventToSetTableValueBlock");

            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "tableno", null);
            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "fieldname", null);
            await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "filter", null);

            // The three values are read from the page context under the same keys; a key absent
            // there makes the dictionary indexer throw KeyNotFoundException.
            int tableNo = Convert.ToInt32(_interpreter.Page.GetPageContext()["tableno"]);
            string fieldName = Convert.ToString(_interpreter.Page.GetPageContext()["fieldname"]);
            string tableFilter = Convert.ToString(_interpreter.Page.GetPageContext()["filter"]);

            //build table filter - can set a variable in user settings to use as a setting in the table filters
            string tempTableFilter = string.Empty;
            if (!string.IsNullOrEmpty(tableFilter))
            {
                // Names are used exactly as split, so "A, B" looks up " B" with its leading space.
                // Names not in the context are skipped without a message.
                string[] filterList = tableFilter.Split(',');
                foreach (string filterSetting in filterList)
                {
                    if (_interpreter.Page.GetPageContext().ContainsKey(filterSetting))
                    {
                        if (string.IsNullOrEmpty(tempTableFilter))
                        { tempTableFilter = "WHERE ("; }
                        else
                        { tempTableFilter += ","; }
                        string filterValue = Convert.ToString(_interpreter.Page.GetPageContext()[filterSetting]);
                        // A value containing a bracket, comma or double quote would break the
                        // CONST(...) term or the comma-separated list, so it is refused with a
                        // message and the block returns false.
                        if (filterValue.IndexOfAny(new[] { '(', ')', ',', '"' }) >= 0)
                        {
                            await Messages.ShowMessage(_interpreter.Page.GetPage(), "Table filter value contains characters that are not allowed.");
                            return false;
                        }
                        // Example: filter "Location,Zone" with Location = MAIN and Zone not in the
                        // context builds WHERE (Location=CONST(MAIN)).
                        string filter = string.Format("{0}=CONST({1})", filterSetting, filterValue);
                        tempTableFilter += filter;
                    }
                }

                // A non-empty filter list that matched no context key stops here. An empty or
                // missing list never enters this branch and sends an empty filter.
                if (!string.IsNullOrEmpty(tempTableFilter))
                { tempTableFilter += ")"; }
                else
                {
                    await Messages.ShowMessage(_interpreter.Page.GetPage(), "Table filter setting is not correct or value is not set yet.");
                    return false;
                }
            }

            Dictionary<string, object> setValues = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            // action_result must already be in the page context (WfShowLPListBlock is one block
            // that writes it), or the indexer throws.
            setValues[fieldName] = Convert.ToString(_interpreter.Page.GetPageContext()["action_result"]);

            var soapReturn = await NAVConnectionManagement.Instance.SetRecordValue(tableNo, tempTableFilter, setValues, 1);
            // Any positive Success count means success; zero or a negative count gives false.
            var changeCode = (soapReturn.Success > 0) ? true : false;
            
            App.Logger.Trace("Stop WfRunEventToSetTableValueBlock");

            return changeCode;
        }
    }
}
