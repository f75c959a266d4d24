/*
 * Shows a page for the lot and serial tracking of one workflow line. The page has a header with
 * the line's open and remaining quantities and its unit of measure, and a grid of the line's
 * reservation entries. On first appearance it loads the line quantities and scan behavior through
 * the interpreter's page, then fills the grid from the selected line context. Adding an entry (by
 * scan or manually), changing one and deleting one all follow the same path: reload the line
 * quantities, collect values with a quantity dialog or a confirm prompt, write form fields into
 * the shared page context, and run the reserveadd, reservechange or reservedelete workflow. When
 * that workflow reports success, the locally held to-handle quantity is adjusted and the grid and
 * remaining label are rebuilt. Closing completes the caller's TaskCompletionSource with true and
 * pops the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;

using DevExpress.Mobile.DataGrid;
using DevExpress.Mobile.DataGrid.Theme;

using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Barcodes;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    /// <summary>
    /// Page whose public async handlers add, change and delete tracking entries for the current
    /// line. The master of the given master-detail page is cast to ItemTrackingDialogMenu and told
    /// whether a grid row is selected, so that page must be a menu of that type.
    /// </summary>
    public class ItemTrackingDialog : ContentPage
    {
        /// <summary>
        /// Grid bound to the dataset table; it is rebound after each successful workflow.
        /// </summary>
        protected WMDMDataGrid _dataGrid = null;
        /// <summary>
        /// The constructor sets this to 1, and RowSelected overwrites it with the grid's selected
        /// row handle. A handle of zero or more counts as a selected line.
        /// </summary>
        protected int _lastSelectedIndex = -1;
        protected StackLayout _layout = null;
        protected ItemTrackingMasterDetail _masterDetailPage = null;
        /// <summary>
        /// Reloaded from the quantity details at the start of every action. Its lot, serial and
        /// expiry are then overwritten with the entry being added or edited before it is passed to
        /// the quantity dialog.
        /// </summary>
        protected ItemBarcode _itemBarcode = null;
        /// <summary>
        /// Resolved once in OnAppearing, which throws when none is found, so the action handlers
        /// rely on it being non-null.
        /// </summary>
        protected ScanBehavior _scanBehavior = null;
        /// <summary>
        /// Line quantities in the line's unit of measure, all refreshed from the quantity details
        /// at the start of each action. After a successful workflow only _lineQuantityToHandle is
        /// adjusted locally, so the remaining label reflects the change until the next reload.
        /// </summary>
        protected decimal _lineTotalQuantity = 0;
        protected decimal _lineHandledQuantity = 0;
        protected decimal _lineQuantityToHandle = 0;
        protected string _lineUOM = "";
        protected bool _requireSerialNumbers = false;
        protected bool _requireLotNumbers = false;
        /// <summary>
        /// Passed to the quantity dialog. When it is zero or less, a scanned barcode that already
        /// carries a serial number skips the dialog.
        /// </summary>
        protected int _numLabels = -1;

        /// <summary>
        /// Set to true while a scanned barcode is being processed and cleared in that handler's
        /// finally block.
        /// </summary>
        public bool MenuSuspended { get; set; }
        /// <summary>
        /// When set, an add generates lot and/or serial numbers for whichever kinds are required,
        /// after the overrides are read.
        /// </summary>
        public bool AutoGenerateTracking { get; set; }
        private Label TotalQuantityValue { get; set; }
        private Label RemainingQuantityLabelValue { get; set; }
        private Label UOMLabelValue { get; set; }
        /// <summary>
        /// Makes the data load in OnAppearing happen once, even though the page can appear again
        /// after a page pushed on top of it is closed.
        /// </summary>
        private bool Loaded { get; set; } = false;

        /// <summary>
        /// Completed with true in ClosePage so the code that opened this page can await its
        /// closing.
        /// </summary>
        protected TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Guards ClosePage against a second run; SetResult on an already completed
        /// TaskCompletionSource throws InvalidOperationException.
        /// </summary>
        protected bool _closing;
        protected Portable.WfInterpreter.WfInterpreter _interpreter = null;

        /// <summary>
        /// Column schema is added once in CreateGrid. Rows are cleared and refilled on each
        /// PopulateReservationEntries.
        /// </summary>
        DataTable dataset = new DataTable();

        /// <summary>
        /// Builds only the header and grid, which needs no data. The line quantities and entries
        /// are loaded asynchronously in OnAppearing.
        /// </summary>
        public ItemTrackingDialog(TaskCompletionSource<bool> tcs, bool requireSerialNumbers, bool requireLotNumbers, bool autoGenerateTracking, int numLabels, Portable.WfInterpreter.WfInterpreter interpreter, ItemTrackingMasterDetail masterDetailPage)
        {
            _tcs = tcs;
            _interpreter = interpreter;
            _requireSerialNumbers = requireSerialNumbers;
            _requireLotNumbers = requireLotNumbers;
            _numLabels = numLabels;
            _lastSelectedIndex = 1;
            _masterDetailPage = masterDetailPage;
            AutoGenerateTracking = autoGenerateTracking;
            Title = "";
            
            _layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            CreateHeaderPanel();
            CreateGrid();

            Content = _layout;
        }

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller. They are caught here,
        /// shown, and the page is closed.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                if (!Loaded)
                {
                    Loaded = true;

                    // The same call starts every action handler, so all of them work from fresh
                    // server-side quantities.
                    var qd = await _interpreter.Page.GetQuantityDialogDetails(EventBehavior.ManualChangeQuantity, StartFromOption.Existing);
                    _itemBarcode = qd.ItemBC;
                    _lineUOM = qd.LineUOM;
                    _lineTotalQuantity = qd.TotalQuantity;
                    _lineHandledQuantity = qd.HandledQuantity;
                    _lineQuantityToHandle = qd.QuantityToHandle;

                    // The scan behavior is looked up per workflow and item (number, variant,
                    // category, tracking code). Without one the page cannot validate quantities or
                    // scans, so loading stops with an error.
                    _scanBehavior = ConfigManager.Instance.GetScanBehavior(_interpreter.WorkFlowName, _itemBarcode.ItemNumber, _itemBarcode.VariantCode, _itemBarcode.ItemCategoryCode, _itemBarcode.ItemTrackingCode);
                    if (_scanBehavior == null)
                        throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("ERR_MISSING_SCAN_BEHAVIOR"), _interpreter.WorkFlowName));

                    Title = string.Format(TranslationManager.Instance.GetTranslation("item_track_title"), _itemBarcode.ItemNumber);
                    // The label captioned as total shows the still-open amount. For example, total
                    // 10 with 4 handled displays 6.
                    TotalQuantityValue.Text = string.Format("{0}", CommonFunctions.GetDecimal(_lineTotalQuantity - _lineHandledQuantity));
                    UOMLabelValue.Text = _lineUOM;

                    // Fills the grid and sets the remaining label, which needs the quantities read
                    // above.
                    PopulateReservationEntries();
                    _dataGrid.SelectFirstRow();
                }

                // Subscribed on every appearance and removed in OnDisappearing, so the page holds
                // one subscription at a time and gets scans only while shown.
                App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
            }
            catch (Exception ex)
            {
                // Passing true as the last argument differs from the barcode handler, which passes
                // the page and omits it. The page is then closed, because it has no usable data.
                WMDMExceptionHandle.ShowErrorMessage(null, "ItemTrackingDialog", ex, true);
                ClosePage();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Without this, scans would keep reaching this page after it is hidden or popped.
            App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
        }

        /// <summary>
        /// Returning true suppresses the default back navigation. ClosePage then pops the page
        /// itself after completing the task, so the caller is never left waiting.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            ClosePage();
            return true;
        }

        /// <summary>
        /// async void, so callers cannot await the pop; the awaiting code resumes from the
        /// SetResult below.
        /// </summary>
        public async void ClosePage()
        {
            if (_closing) return;
            _closing = true;
            // Saves the grid state (such as column layout) before the page leaves the stack.
            _dataGrid.SaveState();
            // Signalled before PopAsync starts, so the waiting caller may resume while the page is
            // still animating out.
            _tcs.SetResult(true);

            await _interpreter.Page.GetNavigation().PopAsync(ConfigManager.Instance.ShowPageAnimations);
        }

        private void CreateHeaderPanel()
        {
            // Rounded frame holding a three-row grid: captions in the first column and value
            // labels in the second.
            Frame fFrame = new Frame
            {
                BorderColor = ColorCollections.PanelBorder,
                BackgroundColor = ColorCollections.HeaderPanelBG,
                VerticalOptions = LayoutOptions.Start,
                CornerRadius = 8,
                Margin = new Thickness(5, 5, 5, 0),
                Padding = new Thickness(0)
            };

            var fGrid = new Grid();
            // Auto width fits the longest caption, and the star column gives the remaining width
            // to the values.
            fGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            fGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            
            fGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            fGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            fGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });


            fGrid.Children.Add(new Label
            {
                Text = TranslationManager.Instance.GetTranslation("item_track_lbl_total_quantity"),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            }, 0, 0);

            // Value labels are kept in properties because they are filled in later, in OnAppearing
            // and UpdateRemainingQuantityLabel.
            TotalQuantityValue = new Label
            {
                TextColor = Color.Black,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            }; 
            fGrid.Children.Add(TotalQuantityValue, 1, 0);


            fGrid.Children.Add(new Label
            {
                Text = TranslationManager.Instance.GetTranslation("item_track_lbl_rem_quantity"),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            }, 0, 1);

            RemainingQuantityLabelValue = new Label
            {
                TextColor = Color.Black,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };  
            fGrid.Children.Add(RemainingQuantityLabelValue, 1, 1);


            fGrid.Children.Add(new Label
            {
                Text = TranslationManager.Instance.GetTranslation("item_track_lbl_uom"),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            }, 0, 2);

            UOMLabelValue = new Label
            {
                TextColor = Color.Black,
                Margin = new Thickness(5, 0, 0, 0),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };  
            fGrid.Children.Add(UOMLabelValue, 1, 2);


            fFrame.Content = fGrid;
            _layout.Children.Add(fFrame);
        }

        /// <summary>
        /// Creates the grid and attaches its handlers, then defines each column twice through
        /// AddColumn: as grid metadata and as a typed DataTable column.
        /// </summary>
        private void CreateGrid()
        {
            //Create the Datagrid
            _dataGrid = new WMDMDataGrid("ItemTrackingDialog", UserManager.CombinedUserId, _masterDetailPage);
            _dataGrid.IsVisible = true;
            _dataGrid.RowSelected += _dataGrid_RowSelected;
            _dataGrid.RowDoubleTap += _dataGrid_RowDoubleTap;
            _layout.Children.Add(_dataGrid);

            // Case-insensitive, so a later lookup of a column by name matches regardless of
            // casing.
            Dictionary<string, ColumnProperty> lineColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
            // Serial, lot and quantity are visible. Expiry, quantity to handle and entry number
            // are hidden but still read back from the selected row by the change and delete
            // handlers.
            AddColumn(dataset, lineColumns, "SerialNumber", TranslationManager.Instance.GetTranslation("item_track_col_serial"), FieldDataType.String, 1, true);
            AddColumn(dataset, lineColumns, "LotNumber", TranslationManager.Instance.GetTranslation("item_track_col_lot"), FieldDataType.String, 2, true);
            AddColumn(dataset, lineColumns, "ExpiryDate", TranslationManager.Instance.GetTranslation("item_track_col_exp"), FieldDataType.Date, 3, false);
            AddColumn(dataset, lineColumns, "QtyLineUOM", TranslationManager.Instance.GetTranslation("item_track_col_qty"), FieldDataType.Decimal, 4, true);
            AddColumn(dataset, lineColumns, "QtyToHandleLineUOM", TranslationManager.Instance.GetTranslation("item_track_col_qtytohandle"), FieldDataType.Decimal, 5, false);
            // Its caption is a fixed string, not a translation. The entry number identifies which
            // reservation entry a change or delete applies to.
            AddColumn(dataset, lineColumns, "EntryNumber", "Entry No.", FieldDataType.Integer, 6, false);

            // Assigned after all columns are added, so the grid receives the complete set.
            _dataGrid.NAVColumns = lineColumns;
        }

        /// <summary>
        /// Marks the double tap as handled so the grid takes no further action on it; rows are
        /// edited only through the handlers.
        /// </summary>
        private void _dataGrid_RowDoubleTap(object sender, RowDoubleTapEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The index sets the column order, and every column starts 100 wide, unsorted and
        /// ungrouped.
        /// </summary>
        private void AddColumn(DataTable dataset, Dictionary<string, ColumnProperty> lineColumns, string columnName, string columnCaption, FieldDataType columnType, int columnIndex, bool columnVisible)
        {
            var column = new ColumnProperty {
                Name = columnName,
                MappingName = columnName,
                Caption = columnCaption,
                Visible = columnVisible,
                ShowCaption = true,
                DataType = columnType,
                Width = 100,
                Index = columnIndex,
                Grouped = false,
                GridIndex = -1,
                SortDirection = ColumnSortDirection.None
            };

            // Dictionary.Add throws ArgumentException on a repeated name, which happens before the
            // DataColumn is created, so the table is left unchanged.
            lineColumns.Add(columnName, column);

            DataColumn col;
            // These column types must match the casts in the change and delete handlers, for
            // example (decimal)row["QtyToHandleLineUOM"] and (DateTime)row["ExpiryDate"].
            switch (columnType)
            {
                case FieldDataType.Decimal:
                    col = new DataColumn(columnName, typeof(System.Decimal)) { Caption = columnCaption };
                    break;
                case FieldDataType.Date:
                    col = new DataColumn(columnName, typeof(System.DateTime)) { Caption = columnCaption };
                    break;
                case FieldDataType.Integer:
                    col = new DataColumn(columnName, typeof(System.Int32)) { Caption = columnCaption };
                    break;
                // String and any other field type become text columns.
                default:
                    col = new DataColumn(columnName, typeof(System.String)) { Caption = columnCaption };
                    break;
            }
            dataset.Columns.Add(col);
        }

        private void PopulateReservationEntries()
        {
            // Clear removes rows only, keeping the columns built in CreateGrid.
            dataset.Clear();

            // Expects the selected line context to hold a List<ReservationEntry> under
            // reservation_entries, which this loop reads in full.
            List<ReservationEntry> reservationEntries = _interpreter.Page.GetSelectedLineContext()["reservation_entries"] as List<ReservationEntry>;
            foreach(var reservationEntry in reservationEntries)
            {
                DataRow row = dataset.NewRow();
                row["LotNumber"] = reservationEntry.LotNumber;
                row["SerialNumber"] = reservationEntry.SerialNumber;
                row["ExpiryDate"] = reservationEntry.ExpiryDate;
                row["QtyToHandleLineUOM"] = reservationEntry.QtyToHandleLineUOM;
                row["QtyLineUOM"] = reservationEntry.QtyLineUOM;
                row["EntryNumber"] = reservationEntry.EntryNumber;
                dataset.Rows.Add(row);
            }

            // Clearing ItemsSource before assigning the same DataTable makes the assignment a real
            // change of value, so the grid rebinds to the refilled rows.
            _dataGrid.ItemsSource = null;
            _dataGrid.ItemsSource = dataset;
            // Callers may move the selection afterwards; the add handler selects the last row
            // instead.
            _dataGrid.SelectFirstRow();

            // Reads _lineQuantityToHandle, so callers adjust that field before calling this
            // method.
            UpdateRemainingQuantityLabel();
        }

        private void _dataGrid_RowSelected(object sender, DataRow row)
        {
            // The stored handle decides whether the menu treats a line as selected.
            _lastSelectedIndex = _dataGrid.SelectedRowHandle;
            ItemTrackingDialogMenu menuPanel = (ItemTrackingDialogMenu)_masterDetailPage.Master;
            // Lets the menu switch its row-dependent actions on or off.
            menuPanel.ProcessLineSelected(_lastSelectedIndex >= 0);
        }

        /// <summary>
        /// Enforces the scan behavior's scan rule. For a manual entry it throws to block the
        /// action. For a scanned entry under Once it records that the line was scanned. Callers let
        /// the exception reach their catch block, which shows it.
        /// </summary>
        public void CheckScanRequired(bool manualAdd)
        {
            int lineNumber = -1;

            if (manualAdd)
            {
                // Always: manual entries are never allowed, only scanned ones.
                if (_scanBehavior.ScanRequiredBehavior == ScanRequiredBehavior.Always)
                {
                    throw new Exception(TranslationManager.Instance.GetTranslation("ERR_SCAN_REQUIRED_ALWAYS"));
                }
                else if (_scanBehavior.ScanRequiredBehavior == ScanRequiredBehavior.Once)
                {
                    // Once: a manual entry is allowed after the line has been scanned at least
                    // once. A line number of zero or less skips the check.
                    lineNumber = _interpreter.Page.GetLineNumber();
                    if (lineNumber > 0)
                    {
                        if (!_interpreter.Page.WasLineScanned(lineNumber))
                            throw new Exception(TranslationManager.Instance.GetTranslation("ERR_SCAN_REQUIRED_ONCE"));
                    }
                }
            }
            else
            {
                // A scanned entry marks the line, which later allows manual entries on it under
                // Once.
                if (_scanBehavior.ScanRequiredBehavior == ScanRequiredBehavior.Once)
                {
                    lineNumber = _interpreter.Page.GetLineNumber();
                    if (lineNumber > 0)
                    {
                        _interpreter.Page.SetLineScanned(lineNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Adds one reservation entry. Empty serial or lot strings and an expiry equal to
        /// ConfigManager's MinDate mean "not supplied". manualAdd is false for scans, which changes
        /// both the scan check and whether the quantity dialog can be skipped.
        /// </summary>
        public async Task OnAddTrackingAsync(string serialNumber, string lotNumber, DateTime expirationDate, bool manualAdd)
        {        
            try
            {
                string defaultUOM = "";
                decimal initValue = 0;
                // Stays 0 and is passed to the dialog as the lower bound.
                decimal minValue = 0;
                decimal maxValue = 0;

                // Runs before any reload or dialog, so a blocked manual add does nothing beyond
                // showing the error.
                CheckScanRequired(manualAdd);

                var qd = await _interpreter.Page.GetQuantityDialogDetails(EventBehavior.ManualChangeQuantity, StartFromOption.Existing);
                _itemBarcode = qd.ItemBC;
                _lineUOM = qd.LineUOM;
                _lineTotalQuantity = qd.TotalQuantity;
                _lineHandledQuantity = qd.HandledQuantity;
                _lineQuantityToHandle = qd.QuantityToHandle;
                // NoLimit computes unit, initial and maximum quantity as for a new entry. Other
                // validation modes compute them against the existing line quantities.
                if (_scanBehavior.QuantityValidationBehavior == QuantityValidationBehavior.NoLimit) 
                {
                    defaultUOM = WfDialogEnterQuantityBlock.GetDefaultUnitOfMeasure(_itemBarcode, _scanBehavior, StartFromOption.New, _lineUOM);
                    initValue = await WfDialogEnterQuantityBlock.GetInitQuantity(_itemBarcode, _scanBehavior, StartFromOption.New, EventBehavior.ScanItem, defaultUOM, _lineUOM, _lineTotalQuantity, _lineHandledQuantity, _lineQuantityToHandle);
                    maxValue = WfDialogEnterQuantityBlock.GetMaxQty(_itemBarcode, StartFromOption.New, EventBehavior.ScanItem, defaultUOM, _lineUOM, _lineTotalQuantity, _lineHandledQuantity, _lineQuantityToHandle);
                }
                else
                {
                    defaultUOM = WfDialogEnterQuantityBlock.GetDefaultUnitOfMeasure(_itemBarcode, _scanBehavior, StartFromOption.Existing, _lineUOM);
                    initValue = await WfDialogEnterQuantityBlock.GetInitQuantity(_itemBarcode, _scanBehavior, StartFromOption.Existing, EventBehavior.ScanItem, defaultUOM, _lineUOM, _lineTotalQuantity, _lineHandledQuantity, _lineQuantityToHandle);
                    maxValue = WfDialogEnterQuantityBlock.GetMaxQty(_itemBarcode, StartFromOption.Existing, EventBehavior.ScanItem, defaultUOM, _lineUOM, _lineTotalQuantity, _lineHandledQuantity, _lineQuantityToHandle);
                }

                // The barcode fields are replaced only when a value was supplied; otherwise they
                // keep what the quantity details returned.
                if (serialNumber != "") _itemBarcode.SerialNumber = serialNumber;
                if (lotNumber != "") _itemBarcode.LotNumber = lotNumber;
                if (expirationDate != ConfigManager.Instance.MinDate) _itemBarcode.ExpirationDate = expirationDate;

                // Every override comes from an optional page context key. A missing key leaves
                // that override at its default.
                EnterQuantityDialogOverride overrides = new EnterQuantityDialogOverride();
                if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_excess"))
                    overrides.AllowExcess = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_excess"]);
                if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_negative"))
                    overrides.AllowNegative = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_negative"]);
                if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_lot"))
                    overrides.AllowChangeLot = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_lot"]);
                if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_serial"))
                    overrides.AllowChangeSerial = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_serial"]);
                if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_uom"))
                    overrides.AllowChangeUOM = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_uom"]);
                if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_expiry"))
                    overrides.AllowChangeExpiry = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_expiry"]);
                if (_interpreter.Page.GetPageContext().ContainsKey("override_description"))
                    overrides.DescriptionCaption = _interpreter.Page.GetPageContext()["override_description"].ToString();
                if (_interpreter.Page.GetPageContext().ContainsKey("override_lot_caption"))
                    overrides.LotCaption = _interpreter.Page.GetPageContext()["override_lot_caption"].ToString();
                if (_interpreter.Page.GetPageContext().ContainsKey("override_serial_caption"))
                    overrides.SerialCaption = _interpreter.Page.GetPageContext()["override_serial_caption"].ToString();
                if (_interpreter.Page.GetPageContext().ContainsKey("override_expiry_caption"))
                    overrides.ExpiryCaption = _interpreter.Page.GetPageContext()["override_expiry_caption"].ToString();
                if (_interpreter.Page.GetPageContext().ContainsKey("override_quantity_caption"))
                    overrides.QuantityCaption = _interpreter.Page.GetPageContext()["override_quantity_caption"].ToString();
                if (_interpreter.Page.GetPageContext().ContainsKey("override_label_caption"))
                    overrides.NumLabelCaption = _interpreter.Page.GetPageContext()["override_label_caption"].ToString();

                if (AutoGenerateTracking)
                {
                    if (_requireLotNumbers)
                        await DataUtils.CreateLotNumber(_itemBarcode);      //must call this after overrides
                    if (_requireSerialNumbers)
                        await DataUtils.CreateSerialNumber(_itemBarcode);      //must call this after overrides
                }

                // An add writes "0" here, while change and delete write the selected row's
                // EntryNumber.
                _interpreter.Page.GetPageContext()["reservation_entry_number"] = "0";

                QuantityExtensionHeader extension = QuantityExtensionManager.Instance.GetExtension(_scanBehavior.QuantityExtensionCode);

                var result = new EnterQuantityDialogResult();
                // A scanned barcode with a serial number, when no label count is asked for, skips
                // the dialog and reserves quantity 1.
                if (!manualAdd && !string.IsNullOrEmpty(_itemBarcode.SerialNumber) && _numLabels <= 0)
                {
                    // Uses the line's unit of measure, so the conversion below is skipped for this
                    // result.
                    result = new EnterQuantityDialogResult(_itemBarcode.SerialNumber, _itemBarcode.LotNumber, _itemBarcode.ExpirationDate, 1m, _lineUOM, _numLabels, DialogResult.OK);
                }
                else
                {
                    result = await EnterQuantityDialog.ShowEnterQuantityDialog(Navigation, _itemBarcode, initValue, minValue, maxValue, defaultUOM, _requireSerialNumbers, _requireLotNumbers, _numLabels, ConfigManager.Instance.DecimalPlaces, _scanBehavior.QuantityValidationBehavior, overrides, extension, _interpreter.Page.GetPageContext());
                }

                if (result.DialogResult == DialogResult.OK)
                {
                    // Stores the numeric value of DialogResult.OK as text for the workflow.
                    _interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
                    _interpreter.Page.GetPageContext()["form.VariantCode"] = _itemBarcode.VariantCode;
                    _interpreter.Page.GetPageContext()["form.LotNumber"] = result.LotNumber;
                    _interpreter.Page.GetPageContext()["form.SerialNumber"] = result.SerialNumber;
                    _interpreter.Page.GetPageContext()["form.QuantityUserUOM"] = CommonFunctions.ConvertDecimalToStringForServer(result.QuantityUserUOM);

                    decimal quantityLineUOM = result.QuantityUserUOM;
                    // Converts the entered quantity into the line's unit of measure when the user
                    // picked another unit. For example, 2 of a 12-piece unit on a line kept in
                    // pieces gives 24, assuming the item's unit conversion defines 12.
                    if (_lineUOM != result.UnitOfMeasure)
                    {
                        ItemUnitOfMeasure fromUOM = _itemBarcode.GetItemUnitOfMeasure(result.UnitOfMeasure);
                        ItemUnitOfMeasure toUOM = _itemBarcode.GetItemUnitOfMeasure(_lineUOM);
                        quantityLineUOM = ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(quantityLineUOM, fromUOM, toUOM);
                    }
                    // New to-handle total for the line. For example, 3 already to handle plus 2
                    // added sends 5.
                    _interpreter.Page.GetPageContext()["form.TotalQuantityLineUOM"] = CommonFunctions.ConvertDecimalToStringForServer(quantityLineUOM + _lineQuantityToHandle);

                    _interpreter.Page.GetPageContext()["form.QuantityLineUOM"] = CommonFunctions.ConvertDecimalToStringForServer(quantityLineUOM);
                    _interpreter.Page.GetPageContext()["form.UnitOfMeasure"] = result.UnitOfMeasure;
                    _interpreter.Page.GetPageContext()["form.NumberOfLabels"] = result.NumberOfLabels;
                    _interpreter.Page.GetPageContext()["form.ExpiryDate"] = result.ExpirationDateString;

                    // Local state changes only when the workflow reports success. Otherwise the
                    // page keeps its previous grid and quantities.
                    if (await _interpreter.StartWorkflowFromAsync("reserveadd", _interpreter.Page.GetPageContext()))
                    {
                        // Keeps the remaining label in step with the server before the next
                        // reload.
                        _lineQuantityToHandle += quantityLineUOM;
                        PopulateReservationEntries();
                        // Replaces the first-row selection made by PopulateReservationEntries with
                        // the last row.
                        _dataGrid.SelectLastRow();
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "ItemTrackingDialog", ex, true);
            }
        }

        /// <summary>
        /// Edits the selected reservation entry. Without a selected row it does nothing.
        /// </summary>
        public async Task OnChangeTrackingAsync()
        {
            try
            {
                DataRow row = _dataGrid.GetSelectedRow();
                if (row != null)
                {
                    // An edit counts as a manual entry, so under Always it is always refused.
                    CheckScanRequired(true);

                    var qd = await _interpreter.Page.GetQuantityDialogDetails(EventBehavior.ManualChangeQuantity, StartFromOption.Existing);
                    _itemBarcode = qd.ItemBC;
                    _lineUOM = qd.LineUOM;
                    _lineTotalQuantity = qd.TotalQuantity;
                    _lineHandledQuantity = qd.HandledQuantity;
                    _lineQuantityToHandle = qd.QuantityToHandle;

                    _itemBarcode.LotNumber = (string)row["LotNumber"];
                    _itemBarcode.SerialNumber = (string)row["SerialNumber"];
                    _itemBarcode.ExpirationDate = (DateTime)row["ExpiryDate"];
                    decimal newLotSerialQty = (decimal)row["QtyToHandleLineUOM"];
                    // Handled quantity excluding this entry. For example, 4 handled plus 6 to
                    // handle, with this entry at 2, gives 8.
                    decimal totalHandledQty = _lineHandledQuantity + _lineQuantityToHandle - newLotSerialQty;

                    EnterQuantityDialogOverride overrides = new EnterQuantityDialogOverride();
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_excess"))
                        overrides.AllowExcess = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_excess"]);
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_negative"))
                        overrides.AllowNegative = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_negative"]);
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_lot"))
                        overrides.AllowChangeLot = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_lot"]);
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_serial"))
                        overrides.AllowChangeSerial = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_serial"]);
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_uom"))
                        overrides.AllowChangeUOM = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_uom"]);
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_expiry"))
                        overrides.AllowChangeExpiry = CommonFunctions.GetBool(_interpreter.Page.GetPageContext()["override_allow_change_expiry"]);
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_description"))
                        overrides.DescriptionCaption = _interpreter.Page.GetPageContext()["override_description"].ToString();
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_lot_caption"))
                        overrides.LotCaption = _interpreter.Page.GetPageContext()["override_lot_caption"].ToString();
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_serial_caption"))
                        overrides.SerialCaption = _interpreter.Page.GetPageContext()["override_serial_caption"].ToString();
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_expiry_caption"))
                        overrides.ExpiryCaption = _interpreter.Page.GetPageContext()["override_expiry_caption"].ToString();
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_quantity_caption"))
                        overrides.QuantityCaption = _interpreter.Page.GetPageContext()["override_quantity_caption"].ToString();
                    if (_interpreter.Page.GetPageContext().ContainsKey("override_label_caption"))
                        overrides.NumLabelCaption = _interpreter.Page.GetPageContext()["override_label_caption"].ToString();

                    string defaultUOM = WfDialogEnterQuantityBlock.GetDefaultUnitOfMeasure(_itemBarcode, _scanBehavior, StartFromOption.Existing, _lineUOM);
                    decimal initValue = await WfDialogEnterQuantityBlock.GetInitQuantity(_itemBarcode, _scanBehavior, StartFromOption.Existing, EventBehavior.ManualChangeQuantity, defaultUOM, _lineUOM, _lineTotalQuantity, totalHandledQty, newLotSerialQty);
                    decimal minValue = 0;
                    decimal maxValue = 0;
                    // An entry with nothing to handle but a positive quantity is capped at that
                    // quantity. Otherwise the limit comes from the line totals with this entry
                    // excluded.
                    if (newLotSerialQty == 0 && (decimal)row["QtyLineUOM"] > 0)
                        maxValue = (decimal)row["QtyLineUOM"];
                    else
                        maxValue = WfDialogEnterQuantityBlock.GetMaxQty(_itemBarcode, StartFromOption.Existing, EventBehavior.ManualChangeQuantity, defaultUOM, _lineUOM, _lineTotalQuantity, totalHandledQty, (decimal)row["QtyLineUOM"]);

                    // Tells the reservechange workflow which entry to update.
                    _interpreter.Page.GetPageContext()["reservation_entry_number"] = row["EntryNumber"];

                    QuantityExtensionHeader extension = QuantityExtensionManager.Instance.GetExtension(_scanBehavior.QuantityExtensionCode);

                    var result = await EnterQuantityDialog.ShowEnterQuantityDialog(Navigation, _itemBarcode, initValue, minValue, maxValue, defaultUOM, _requireSerialNumbers, _requireLotNumbers, _numLabels, ConfigManager.Instance.DecimalPlaces, _scanBehavior.QuantityValidationBehavior, overrides, extension, _interpreter.Page.GetPageContext());
                    if (result.DialogResult == DialogResult.OK)
                    {
                        _interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
                        _interpreter.Page.GetPageContext()["form.VariantCode"] = _itemBarcode.VariantCode;
                        _interpreter.Page.GetPageContext()["form.LotNumber"] = result.LotNumber;
                        _interpreter.Page.GetPageContext()["form.SerialNumber"] = result.SerialNumber;
                        _interpreter.Page.GetPageContext()["form.QuantityUserUOM"] = CommonFunctions.ConvertDecimalToStringForServer(result.QuantityUserUOM);
                        decimal quantityLineUOM = result.QuantityUserUOM;
                        if (_lineUOM != result.UnitOfMeasure)
                        {
                            ItemUnitOfMeasure fromUOM = _itemBarcode.GetItemUnitOfMeasure(result.UnitOfMeasure);
                            ItemUnitOfMeasure toUOM = _itemBarcode.GetItemUnitOfMeasure(_lineUOM);
                            quantityLineUOM = ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(quantityLineUOM, fromUOM, toUOM);
                        }
                        // The server gets the line's new to-handle total: the other entries plus
                        // the edited amount. For example, to handle 6 with this entry 2 and a new 3
                        // sends 7.
                        _interpreter.Page.GetPageContext()["form.TotalQuantityLineUOM"] = CommonFunctions.ConvertDecimalToStringForServer(quantityLineUOM + _lineQuantityToHandle - newLotSerialQty);
                        _interpreter.Page.GetPageContext()["form.QuantityLineUOM"] = CommonFunctions.ConvertDecimalToStringForServer(quantityLineUOM);
                        _interpreter.Page.GetPageContext()["form.UnitOfMeasure"] = result.UnitOfMeasure;
                        _interpreter.Page.GetPageContext()["form.NumberOfLabels"] = result.NumberOfLabels;
                        _interpreter.Page.GetPageContext()["form.ExpiryDate"] = result.ExpirationDateString;

                        if (await _interpreter.StartWorkflowFromAsync("reservechange", _interpreter.Page.GetPageContext()))
                        {
                            // Both branches add the difference. For example, to handle 6 with the
                            // entry going from 2 to 3 gives 7, and from 2 to 1 gives 5.
                            if (newLotSerialQty > quantityLineUOM)
                                _lineQuantityToHandle -= newLotSerialQty - quantityLineUOM;
                            else
                                _lineQuantityToHandle += quantityLineUOM - newLotSerialQty;
                            PopulateReservationEntries();
                            // Selection returns to the first row after the rebuild.
                            _dataGrid.SelectFirstRow();
                        }
                    }
                    // Reset on every non-throwing path, including a cancelled dialog or a failed
                    // workflow, so a later add does not reuse this entry number.
                    _interpreter.Page.GetPageContext()["reservation_entry_number"] = "0";
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "ItemTrackingDialog", ex, true);
            }
        }

        /// <summary>
        /// Deletes the selected reservation entry after a confirmation, then refreshes the menu's
        /// row-dependent actions.
        /// </summary>
        public async Task OnDeleteTrackingAsync()
        {
            try
            {
                DataRow row = _dataGrid.GetSelectedRow();
                if (row != null)
                {
                    // No scan check is done for deletes.
                    QuantityDialogDetail qd = await _interpreter.Page.GetQuantityDialogDetails(EventBehavior.ManualChangeQuantity, StartFromOption.Existing);

                    _itemBarcode = qd.ItemBC;
                    _lineUOM = qd.LineUOM;
                    _lineTotalQuantity = qd.TotalQuantity;
                    _lineHandledQuantity = qd.HandledQuantity;
                    _lineQuantityToHandle = qd.QuantityToHandle;

                    _itemBarcode.LotNumber = (string)row["LotNumber"];
                    _itemBarcode.SerialNumber = (string)row["SerialNumber"];
                    _itemBarcode.ExpirationDate = (DateTime)row["ExpiryDate"];
                    decimal currHandledQuantity = _lineHandledQuantity + _lineQuantityToHandle - (decimal)row["QtyToHandleLineUOM"];

                    // Prompt text: the serial and lot joined by a space, or just the lot when
                    // there is no serial. For example, S1 and L1 give "S1 L1".
                    string lotSerial = _itemBarcode.SerialNumber;
                    if (lotSerial != "")
                        lotSerial += " ";
                    lotSerial += _itemBarcode.LotNumber;

                    if (await ConfirmDialog.ShowConfirmDialog(Navigation, TranslationManager.Instance.GetTranslation("dialog_confirm_title"), string.Format(TranslationManager.Instance.GetTranslation("item_track_confirm_del_prompt"), lotSerial)) == DialogResult.Yes)
                    {
                        _interpreter.Page.GetPageContext()["form.VariantCode"] = _itemBarcode.VariantCode;
                        _interpreter.Page.GetPageContext()["form.LotNumber"] = _itemBarcode.LotNumber;
                        _interpreter.Page.GetPageContext()["form.SerialNumber"] = _itemBarcode.SerialNumber;
                        // The line total drops by this entry's amount, and the quantity is sent as
                        // a negative change. For example, to handle 6 with an entry of 2 sends 4
                        // and -2.
                        _interpreter.Page.GetPageContext()["form.TotalQuantityLineUOM"] = CommonFunctions.ConvertDecimalToStringForServer(_lineQuantityToHandle - (decimal)row["QtyToHandleLineUOM"]);
                        _interpreter.Page.GetPageContext()["form.QuantityLineUOM"] = CommonFunctions.ConvertDecimalToStringForServer(-(decimal)row["QtyToHandleLineUOM"]);
                        _interpreter.Page.GetPageContext()["form.UnitOfMeasure"] = _lineUOM;
                        // A delete prints no labels.
                        _interpreter.Page.GetPageContext()["form.NumberOfLabels"] = 0;
                        _interpreter.Page.GetPageContext()["form.ExpiryDate"] = CommonFunctions.ConvertDateTimeToStringServer((DateTime)row["ExpiryDate"]);

                        // Tells the reservedelete workflow which entry to remove.
                        _interpreter.Page.GetPageContext()["reservation_entry_number"] = row["EntryNumber"];

                        if (await _interpreter.StartWorkflowFromAsync("reservedelete", _interpreter.Page.GetPageContext()))
                        {
                            // Matches the total sent to the server, so the remaining label rises
                            // by the deleted amount.
                            _lineQuantityToHandle -= (decimal)row["QtyToHandleLineUOM"];
                            PopulateReservationEntries();
                            _dataGrid.SelectFirstRow();
                        }
                    }
                }
                // Runs whether or not anything was deleted, so the menu matches the grid's current
                // selection.
                ItemTrackingDialogMenu menuPanel = (ItemTrackingDialogMenu)_masterDetailPage.Master;
                menuPanel.ProcessLineSelected(_dataGrid.GetSelectedRow() != null);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "ItemTrackingDialog", ex, true);
            }
        }

        //Since entering serial/lot is manual entry, OnAddTrackingAsync isn't called.  So I call it via this handler.
        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            // async void event handler; every exception is caught and shown here.
            try
            {
                // Raised for the whole scan so other code can check MenuSuspended while the scan
                // is handled.
                MenuSuspended = true;

                Barcode barcode = null;

                //Get the barcode object first and if it's an ItemBarcode then grab the serial & lot number
                try
                {
                    // Any parse failure falls back to treating the raw input as plain text.
                    barcode = await BarcodeFactory.GetBarcode(e.Barcode, null, true);
                }
                catch
                {
                    barcode = new TextOnlyBarcode(e.Barcode);
                }

                // An item barcode passes its own serial, lot and expiry as a scanned add.
                if (barcode is ItemBarcode)
                {
                    ItemBarcode itemBarcode = (ItemBarcode)barcode;

                    await OnAddTrackingAsync(itemBarcode.SerialNumber, itemBarcode.LotNumber, itemBarcode.ExpirationDate, false);
                }
                else if (barcode is TextOnlyBarcode)
                {
                    TextOnlyBarcode tempBarcode = (TextOnlyBarcode)barcode;
                    string lotNumber = "";
                    string serialNumber = "";
                    // Plain text becomes the lot number when lots are required, and the serial
                    // number otherwise. For example, "ABC" with both lots and serials required is
                    // used as a lot.
                    if (_requireLotNumbers)
                    {
                        lotNumber = tempBarcode.OriginalBarcode;
                    }
                    else
                    {
                        serialNumber = tempBarcode.OriginalBarcode;
                    }
                    // MinDate signals that no expiry was scanned, so the add keeps the expiry from
                    // the quantity details.
                    await OnAddTrackingAsync(serialNumber, lotNumber, ConfigManager.Instance.MinDate, false);
                }

                return;
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this passes the page itself and leaves the page open.
                WMDMExceptionHandle.ShowErrorMessage(this, "ItemTrackingDialog", ex);
            }
            finally
            {
                // Cleared even on failure, so a bad scan cannot leave MenuSuspended set.
                MenuSuspended = false;
            }
        }

        /// <summary>
        /// Remaining quantity is the total minus what is handled and what is to be handled. For
        /// example, total 10, handled 4 and to handle 3 shows 3; it can go below zero when more is
        /// reserved than is open.
        /// </summary>
        private void UpdateRemainingQuantityLabel()
        {
            RemainingQuantityLabelValue.Text = string.Format("{0}", CommonFunctions.GetDecimal(_lineTotalQuantity - (_lineHandledQuantity + _lineQuantityToHandle)));
        }
    }
}
