/*
 * Runs the license-plate assignment step of a workflow. It reads the LP number and event id from
 * the block, optionally narrows the assignable document lines to the source number of an override
 * tote, and shows the assign dialog for that LP with scanning switched off. On OK, the dialog's
 * line values and update action are merged into a copy of the page context and sent to NAV under
 * the event id, then the document data is reloaded. The live page context only receives
 * dialog_result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

using Xamarin.Forms;

using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

using System.Data;
using SyvaZa.WarehouseInsight.Portable.Barcodes;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Prompts user for LP Acceptance
    /// </summary>
    public class WfDialogShowLPAssignBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfDialogShowLPAssignBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfDialogShowLPAssignBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogShowLPAssignBlock");
            try
            {
                string lpNumber = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "lpnumber");
                string eventID = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "eventid");
                string tote = string.Empty;

                // The tote override comes from the page context, not the block. When the key is
                // absent, tote stays empty, which means no tote source filter and false for the
                // dialog's tote flag.
                if (_interpreter.Page.GetPageContext().ContainsKey("override_assign_lp_tote"))
                {
                    tote = _interpreter.Page.GetPageContext()["override_assign_lp_tote"].ToString();
                }

                bool overrideUseAllLines = false;
                if (_interpreter.Page.GetPageContext().ContainsKey("override_use_all_lines"))
                {
                    overrideUseAllLines = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_use_all_lines"]);
                }

                
                string toteSourceNumber = string.Empty;
                // Only a non-empty tote is looked up. If it has no header rows or no Tote Source
                // No_ column, toteSourceNumber stays empty.
                if (!string.IsNullOrEmpty(tote))
                {
                    LicensePlate lpTote = new LicensePlate(tote);
                    await lpTote.GetLPDataAsync();

                    if (lpTote.HeaderDataSet != null && lpTote.HeaderDataSet.Rows.Count > 0)
                    {
                        DataRow row = lpTote.HeaderDataSet.Rows[0];
                        if (lpTote.HeaderDataSet.Columns.Contains("Tote Source No_"))
                            toteSourceNumber = (string)row["Tote Source No_"];
                    }
                }

                List<LPRequiredLine> documentLines = _interpreter.Page.GetLPAssignableLines(toteSourceNumber);
                
                //NOTE: any line could contain an unassigned LP

                if (documentLines != null)
                {
                    // Reached only when GetLPAssignableLines returned a list. A null list skips
                    // the dialog, leaves dialog_result unset and still returns true.
                    LicensePlate lp = new LicensePlate(lpNumber);
                    await lp.GetLPDataAsync();

                    //don't listen for scans while dialog is active
                    _interpreter.Page.SetListenForScans(false);

                    LPAssignDialogResult result = await LicensePlateAssignDialog.ShowLPAssignDialog(_interpreter.Page.GetNavigation(), lp, documentLines, !string.IsNullOrEmpty(tote), overrideUseAllLines);
                    // Stored as the numeric value of the enum in string form, whichever way the
                    // dialog was closed.
                    _interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();

                    if (result.DialogResult == DialogResult.OK)
                    {
                        //place data from dialog into page context
                        Dictionary<string, object> dialogContext = _interpreter.Page.CopyPageContext();
                        // Keys from the dialog overwrite same-named keys in the copy, so NAV sees
                        // the dialog's values while the page context itself is left unchanged.
                        foreach (string key in result.Lines.Keys)
                        {
                            dialogContext[key] = result.Lines[key];
                        }

                        // update_action is stored as an int. eventID is parsed only on this OK
                        // path, so an empty or non-numeric eventid throws only after the user
                        // confirms.
                        dialogContext["update_action"] = (int)result.UpdatingAction;

                        //call nav with the context to update
                        CommonFunctions.CheckError(await NAVConnectionManagement.Instance.GetResponseFromNAV(Int32.Parse(eventID), dialogContext), false);

                        await _interpreter.Page.GetController().ReloadDocumentDataAsync(false);
                    }
                }
            }
            finally
            {
                // Runs even if the tote lookup, dialog or NAV call throws, and even when the
                // dialog was never shown, so scanning is re-enabled whenever the block ends.
                _interpreter.Page.SetListenForScans(true);
            }

            App.Logger.Trace("Stop WfDialogShowLPAssignBlock");
            return true;
        }
    }
}
