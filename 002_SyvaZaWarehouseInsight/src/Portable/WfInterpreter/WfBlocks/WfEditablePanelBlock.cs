/*
 * Shows an editable form defined by NAV. Under the event id from geteventid, it asks NAV for a
 * table whose first row fills the form and whose column properties describe the fields, then opens
 * the panel dialog with scanning paused. On OK, the edited values either go into the page context
 * as setfld-prefixed keys for a later NAV event or, when savetableview is set, are posted straight
 * to that table view. A NAV-reported failure on that post throws a translated error. Scanning is
 * restored in finally.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Xml.Linq;

using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    public class WfEditablePanelBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfEditablePanelBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfEditablePanelBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the given Block.
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfEditablePanelBlock");

            try
            {
                string navEventGen = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "geteventid", "");

                //First, extract parameters from the block
                string labelPosition = _interpreter.GetFieldValue(_blockElement, "labelpositionoptions");
                // labelpositionoptions and noofcolumns are read as fixed fields. noofcolumns is
                // parsed with Int32.Parse when the dialog opens, so a missing or non-numeric value
                // throws there.
                string numberOfColumns = _interpreter.GetFieldValue(_blockElement, "noofcolumns");
                string title = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formtitle", TranslationManager.Instance.GetTranslation("editable_panel_title"));
                string prompt = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "formprompt", "");
                string saveTableView = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "savetableview", "");

                //Now, query NAV for the table definition and data:
                Dictionary<string, ColumnProperty> columns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
                // geteventid defaults to empty, and Int32.Parse throws on that before NAV is
                // contacted. The finally block still turns scanning back on.
                string navResponse = await NAVConnectionManagement.Instance.GetResponseFromNAV(Int32.Parse(navEventGen), _interpreter.Page.GetPageContext());
                CommonFunctions.CheckError(navResponse, true);
                // The column dictionary is case-insensitive, so its lookups by column name ignore
                // case. ParseDataSet fills it through the ref parameter.
                DataTable panelDataTable = DataUtils.ParseDataSet(navResponse, "line", ref columns);
                DataRow rowData = null;
                // With no rows returned, rowData stays null and the dialog opens with no row data.
                if (panelDataTable.Rows.Count > 0)
                {
                    rowData = panelDataTable.Rows[0];
                }

                _interpreter.Page.SetListenForScans(false);
                // The last argument is true only when labelpositionoptions is exactly "0".
                EditablePanelDialogResult results = await EditablePanelDialog.ShowEditablePanelDialog(_interpreter.Page.GetNavigation(), title, prompt, rowData, columns, Int32.Parse(numberOfColumns), labelPosition.Equals("0"));

                _interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(results.DialogResult).ToString();

                if (results.DialogResult == DialogResult.OK)
                {
                    //process the results
                    if (saveTableView.Equals(string.Empty))
                    {
                        //Send the escaped context back to NAV as setfldXXXXX, don't perform an HTTP POST from the device
                        foreach (string key in results.ResultData.Keys)
                        {
                            // For example, a result key Quantity becomes the page context key
                            // setfldQuantity.
                            _interpreter.Page.GetPageContext()["setfld" + key] = results.ResultData[key];
                        }
                    }
                    else
                    {
                        //Perform a POST to save the values directly to the given table view record:
                        MiscNAVResult response = (await NAVConnectionManagement.Instance.SetRecordValue(Int32.Parse(navEventGen), 0, saveTableView, results.ResultData, 1));
                        // Only Fail == 1 counts as failure. The throw leaves the block after the
                        // finally restores scanning.
                        if (response.Fail == 1)
                        {
                            throw new Exception(TranslationManager.Instance.GetTranslation("err_editable_panel_save"));
                        }
                    }
                }
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }
            App.Logger.Trace("Stop WfEditablePanelBlock");
            return true; //continue the workflow
        }
    }
}
