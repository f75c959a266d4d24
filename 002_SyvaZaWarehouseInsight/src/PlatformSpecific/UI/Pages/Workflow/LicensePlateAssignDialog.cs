/*
 * Modal dialog for choosing how much of each license plate line to use and what to do with the
 * rest. It seeds a case-insensitive map from a license-plate-and-line key to a using quantity. The
 * plate's lines are shown in a grid whose QtyUsed column reads that map. The user changes a
 * quantity by double-tapping a row or by scanning an item barcode. OK returns the map with the
 * action chosen in the picker, while Cancel or Back returns Cancel. The task from
 * ShowLPAssignDialog completes only when one of those closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using DevExpress.Mobile.DataGrid;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.PageComponents;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Converters;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Styles;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Barcodes;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class LicensePlateAssignDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Completed once, when the dialog closes; this is the task the caller of
        /// ShowLPAssignDialog awaits.
        /// </summary>
        protected TaskCompletionSource<LPAssignDialogResult> _tcs;
        /// <summary>
        /// Set by whichever close path runs first, so OK, Cancel and Back cannot complete _tcs
        /// twice; a second SetResult on a TaskCompletionSource throws.
        /// </summary>
        protected bool _closing;
        protected WMDMDataGrid _Grid;
        protected Dictionary<string, decimal> _requirements = new Dictionary<string, decimal>(StringComparer.InvariantCultureIgnoreCase);
        protected Grid _panel = new Grid();
        /// <summary>
        /// Its item order decides which action BtnOk_Clicked picks.
        /// </summary>
        protected Xamarin.Forms.Picker _cmbOptions;
        protected LicensePlate _lpDoc;
        protected LicensePlateAssignMasterDetail _masterPage;
        protected bool PickToTote { get; set; }

        public LicensePlateAssignDialog(TaskCompletionSource<LPAssignDialogResult> tcs, LicensePlate lpDocument, List<LPRequiredLine> documentItems, LicensePlateAssignMasterDetail masterpage, bool pickToTote, bool useAllLines)
            : base(false)
        {
            _tcs = tcs;
            _masterPage = masterpage;
            _lpDoc = lpDocument;
            // Set before InitOptionsPanel, which reads it to decide the picker's items.
            PickToTote = pickToTote;
            Title = TranslationManager.Instance.GetTranslation("assign_lp_title");
            _lblTitle.IsVisible = false;
            PromptText = TranslationManager.Instance.GetTranslation("assign_lp_instructions");
            // Runs before InitGrid so the QtyUsed column has values on first display.
            SetInitialRequirements(documentItems, useAllLines);
            _panel.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            InitGrid();
            InitOptionsPanel();
            _frmContent.Content = _panel;
            _OkCancelBar.KeyboardButton.IsVisible = false;
        }

        public static Task<LPAssignDialogResult> ShowLPAssignDialog(Xamarin.Forms.INavigation navigation, LicensePlate lpDocument, List<LPRequiredLine> documentItems, bool pickToTote, bool useAllLines)
        {
            TaskCompletionSource<LPAssignDialogResult> tcs = new TaskCompletionSource<LPAssignDialogResult>();
            // The push is not awaited. The returned task completes later, when a close handler
            // calls SetResult, not when the page appears.
            navigation.PushModalAsync(new LicensePlateAssignMasterDetail(tcs, lpDocument, documentItems, pickToTote, useAllLines), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Scanner, back and button handlers are attached on each appearance and detached in
            // OnDisappearing, so each stays subscribed once.
            App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
            OnBackPressed += LicensePlateAssignDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            OnBackPressed -= LicensePlateAssignDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;
            // Grid state is saved every time the page disappears.
            _Grid.SaveState();
        }

        async void LicensePlateAssignDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // The result is set only after the modal pop finishes, so the caller resumes with this
            // page already removed.
            _tcs.SetResult(new LPAssignDialogResult { DialogResult = Portable.Enums.DialogResult.Cancel });
        }

        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new LPAssignDialogResult { DialogResult = Portable.Enums.DialogResult.Cancel });
        }

        async void BtnOk_Clicked(object sender, EventArgs e)
        {
            // The picker index means different actions depending on the items InitOptionsPanel
            // added. In pick-to-tote mode only option3 and option4 exist, so index 0 is REMOVE and
            // 1 is UNBUILD. Otherwise four items give MOVE_EXCESS, REMOVE_EXCESS, REMOVE and
            // UNBUILD. Any other index leaves NONE.
            var action = LPUpdateAction.NONE;
            if (PickToTote)
            {
                switch(_cmbOptions.SelectedIndex)
                {
                    case 0:
                        action = LPUpdateAction.REMOVE;
                        break;
                    case 1:
                        action = LPUpdateAction.UNBUILD;
                        break;
                }
            }
            else
            {
                switch (_cmbOptions.SelectedIndex)
                {
                    case 0:
                        action = LPUpdateAction.MOVE_EXCESS;
                        break;
                    case 1:
                        action = LPUpdateAction.REMOVE_EXCESS;
                        break;
                    case 2:
                        action = LPUpdateAction.REMOVE;
                        break;
                    case 3:
                        action = LPUpdateAction.UNBUILD;
                        break;
                }
            }
            // The action is worked out before this guard, but a result is returned only on the
            // first close.
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new LPAssignDialogResult { DialogResult = Portable.Enums.DialogResult.OK, Lines = _requirements, UpdatingAction = action });
        }

        private async void _Grid_RowDoubleTap(object sender, RowDoubleTapEventArgs e)
        {
            // Marks the tap handled before opening the quantity dialog for the selected row.
            e.Handled = true;
            await ChangeRowQuantityAsync();
        }

        protected void SetInitialRequirements(List<LPRequiredLine> documentItems, bool useAllLines)
        {
            // One entry per line row of the plate, so every grid row starts with a using quantity.
            foreach (System.Data.DataRow rw in _lpDoc.LineDataSet.Rows)
            {
                decimal usingQty = default(decimal);
                // Parsed from text with decimal.Parse, which reads it in the current culture.
                decimal totalQty = decimal.Parse(rw["Quantity"].ToString());

                if (useAllLines)
                {
                    // With useAllLines the row's whole quantity is used; otherwise document lines
                    // are summed by item number and variant code only, with lot and serial
                    // ignored.
                    usingQty = totalQty;
                }
                else
                {
                    foreach (LPRequiredLine item in documentItems)
                    {
                        if (item.ItemNumber.Equals(rw["No_"].ToString(), StringComparison.CurrentCultureIgnoreCase) && item.VariantCode.Equals(rw["Variant Code"].ToString(), StringComparison.CurrentCultureIgnoreCase))
                        {
                            // Each matching document line adds the quantity it still needs. Two
                            // lines needing 3 each on a row of 5 give 6, which the cap below brings
                            // back to 5.
                            usingQty += item.QtyNeeded;
                        }
                    }
                }

                //Cap using quantity to actual total in lp
                if (usingQty > totalQty) usingQty = totalQty;
                // A later row that builds the same key overwrites the earlier entry.
                _requirements[string.Format("{0}_{1}", rw["License Plate No_"].ToString(), rw["Line No_"].ToString())] = usingQty;
            }
        }


        private void InitGrid()
        {
            _Grid = new WMDMDataGrid("gridAssignLP", UserManager.CombinedUserId, _masterPage);
            _Grid.IsVisible = true;
            // QtyUsed is unbound. Its values come from _requirements through
            // _Grid_CustomUnboundColumnData, so changing the dictionary and calling RefreshData
            // updates the column.
            _Grid.CustomUnboundColumnData += _Grid_CustomUnboundColumnData;
            _Grid.NAVColumns = _lpDoc.LineColumns;
            _Grid.RowDoubleTap += _Grid_RowDoubleTap;

            var qtyUsedCol = new DevExpress.Mobile.DataGrid.NumberColumn { FieldName = "QtyUsed", Caption = TranslationManager.Instance.GetTranslation("assign_lp_col_using"), UnboundType = DevExpress.Data.UnboundColumnType.Decimal };
            _Grid.Columns.Add(qtyUsedCol);
            _Grid.ItemsSource = _lpDoc.LineDataSet;
            // Selecting the first row gives ChangeRowQuantityAsync a row before the user taps one.
            _Grid.SelectFirstRow();           
            // The grid takes row 0 with star height; the options panel goes below it in an
            // auto-sized row 1.
            _panel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            _panel.Children.Add(_Grid, 0, 0);
        }

        protected void InitOptionsPanel()
        {
            var panelFrame = new Frame { BorderColor = UI.Effects.ColorCollections.PanelBorder, BackgroundColor = UI.Effects.ColorCollections.HeaderPanelBG, VerticalOptions = LayoutOptions.Start, CornerRadius = 8, Margin = new Thickness(0, 0, 0, 0), Padding = 0 };
            StackLayout panel = new StackLayout { VerticalOptions = LayoutOptions.Start, Spacing = 0, Padding = 0, Margin = 0 };
            Label lblText = new Label { Text = TranslationManager.Instance.GetTranslation("assign_lp_option_prompt"), TextColor = Color.Black, Margin = new Thickness(5, 0, 0, 10), FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };
            panel.Children.Add(lblText);
            _cmbOptions = new Xamarin.Forms.Picker { Margin = new Thickness(0, 5, 0, 0), FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) };
            // The move-excess and remove-excess options are offered only when not picking to tote.
            if(!PickToTote)
            {
                _cmbOptions.Items.Add(TranslationManager.Instance.GetTranslation("assign_lp_option1"));
                _cmbOptions.Items.Add(TranslationManager.Instance.GetTranslation("assign_lp_option2"));
            }
            _cmbOptions.Items.Add(TranslationManager.Instance.GetTranslation("assign_lp_option3"));
            _cmbOptions.Items.Add(TranslationManager.Instance.GetTranslation("assign_lp_option4"));
            // Defaults to the first item, so pressing OK without touching the picker gives
            // MOVE_EXCESS, or REMOVE in pick-to-tote mode.
            _cmbOptions.SelectedIndex = 0;
            panel.Children.Add(_cmbOptions);
            panelFrame.Content = panel;
            _panel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _panel.Children.Add(panelFrame, 0, 1);
        }
        void _Grid_CustomUnboundColumnData(object sender, GridColumnDataEventArgs e)
        {
            // Only reads of QtyUsed are served; a row with no entry in _requirements shows 0.
            if (e.IsGetData && e.Column.FieldName == "QtyUsed")
            {
                e.Value = 0;
                var key = string.Format("{0}_{1}", e.RowData.GetFieldValue("License Plate No_").ToString(), e.RowData.GetFieldValue("Line No_").ToString());
                if(_requirements.ContainsKey(key))
                {
                    e.Value = _requirements[key];
                }
            }
        }
        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            try
            {
                // Only item barcodes lead to an action; other barcode kinds are ignored. Errors
                // from the lookup or the quantity dialog go to the shared error handler.
                var barcode = await BarcodeFactory.GetBarcode(e.Barcode, null, true);
                if (barcode is ItemBarcode)
                {
                    await ProcessItemScan(barcode as ItemBarcode);
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "processBarcodeScan", ex);
            }        }

        private async Task ProcessItemScan(ItemBarcode bcItem)
        {
            await FindMatchingLine(bcItem.ItemNumber, bcItem.VariantCode, bcItem.LotNumber, bcItem.SerialNumber, true);
        }

        protected async Task FindMatchingLine(string itemNumber, string variantCode, string lotNumber, string serialNumber, bool considerQty)
        {
            // A row matches only when item, variant, lot and serial all equal the scanned values,
            // ignoring case.
            DataRowCollection rows = (_Grid.ItemsSource as DataTable).Rows;
            int selectrow = -1;
            for (var i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                if (row["No_"].ToString().Equals(itemNumber, StringComparison.CurrentCultureIgnoreCase)
                    && row["Variant Code"].ToString().Equals(variantCode, StringComparison.CurrentCultureIgnoreCase)
                    && row["Lot No_"].ToString().Equals(lotNumber, StringComparison.CurrentCultureIgnoreCase)
                    && row["Serial No_"].ToString().Equals(serialNumber, StringComparison.CurrentCultureIgnoreCase))
                {
                    // The first match with a using quantity above 0 wins; if none has one, the
                    // last match is used. E.g. matches at rows 2 and 5 with quantities 0 and 4
                    // pick row 5; with 0 and 0, row 5; with 3 and 4, row 2.
                    var shouldSelect = GetUsingQty(row["License Plate No_"].ToString(), CommonFunctions.GetInt(row["Line No_"].ToString(), 0)) > 0;
                    selectrow = i;
                    if (shouldSelect)
                        break;
                }
            }
            // With no match the scan changes nothing.
            if (selectrow != -1)
            {
                _Grid.SelectRow(selectrow);
                await ChangeRowQuantityAsync();
            }
        }

        /// <summary>
        /// Builds the _requirements key, e.g. "LP01" and 10000 give "LP01_10000".
        /// </summary>
        private string GetUsingKeyToken(string lpnumber, int linenumber)
        {
            return string.Format("{0}_{1}", lpnumber, linenumber);
        }

        private decimal GetUsingQty(string lpnumber, int linenumber)
        {
            // Reads the dictionary by indexer, so a key with no entry throws KeyNotFoundException.
            return _requirements[GetUsingKeyToken(lpnumber, linenumber)];
        }

        public async Task ChangeRowQuantityAsync()
        {
            // Nothing happens when no row is selected.
            var workflowLine = _Grid.GetSelectedRow();
            if (workflowLine != null)
            {
                // Fills an item barcode from the row's columns so the quantity dialog has the
                // item, tracking and unit details.
                var vItemTracking = new ItemBarcode("")
                {
                    ItemNumber = workflowLine["No_"].ToString(),
                    Description = workflowLine["Description"].ToString(),
                    Description2 = workflowLine["Description 2"].ToString(),
                    LotNumber = workflowLine["Lot No_"].ToString(),
                    SerialNumber = workflowLine["Serial No_"].ToString(),
                    ExpirationDate = CommonFunctions.GetDateFromServerString(workflowLine["Expiration Date"].ToString()),
                    UnitOfMeasure = workflowLine["Unit of Measure Code"].ToString(),
                    VariantCode = workflowLine["Variant Code"].ToString(),
                    ItemTrackingCode = workflowLine["Item Tracking Code"].ToString()
                };

                vItemTracking.AddItemUnitOfMeasure(vItemTracking.ItemNumber, vItemTracking.UnitOfMeasure, 1);
                decimal remainingQty = decimal.Parse(workflowLine["Quantity"].ToString());
                var key = GetUsingKeyToken(workflowLine["License Plate No_"].ToString(), CommonFunctions.GetInt(workflowLine["Line No_"].ToString(), 0));
                var values = new EnterQuantityDialogOverride();
                // The dialog receives the current using quantity from _requirements and the row's
                // whole quantity as the remaining quantity, with PreventExcess validation. The
                // serial and lot flags are true when the row has those numbers.
                var results = await EnterQuantityDialog.ShowEnterQuantityDialog(Navigation, vItemTracking, _requirements[key], 0,
                                                                  remainingQty, vItemTracking.UnitOfMeasure, !vItemTracking.SerialNumber.Equals(""),
                                                                  !vItemTracking.LotNumber.Equals(""), -1, ConfigManager.Instance.DecimalPlaces, 
                                                                  QuantityValidationBehavior.PreventExcess, values, null, 
                                                                  new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase));
                if (results.DialogResult == Portable.Enums.DialogResult.OK)
                {
                    // On OK the quantity in the user's unit replaces the entry, and RefreshData
                    // makes the unbound QtyUsed column read it again. Any other result leaves the
                    // entry unchanged.
                    _requirements[key] = results.QuantityUserUOM;
                    _Grid.RefreshData();
                }
            }
        }

    }
}
