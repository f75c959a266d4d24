/*
 * Shows one warehouse document in portrait layout: header values as labels, and its lines in
 * either a DevExpress grid or a card panel, driven by a workflow interpreter. The constructor
 * copies the starting context and subscribes to scanner input. OnAppearing builds the
 * WfPageController and its interpreter once. The interpreter then calls back into the load/update,
 * find-line, quantity-dialog and context methods defined here. Nearly every line-level method
 * branches on _displayMode and sends the same request to _grid or _cardPanel, resolving logical
 * column names against that control's column dictionary. The shared state is _context, which
 * collects starting values, header and line fields, "barcode." properties and the search "filter"
 * for the interpreter and server requests.
 */
using System;
using System.Data;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using DevExpress.Mobile.DataGrid;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Components;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class WFPagePortrait : WFPageBase
    {
        #region Globals
        /// <summary>
        /// Header column definitions keyed by data column name, compared without regard to case.
        /// LoadDataSetAsync refills them by ref when it parses the header. Only these keys decide
        /// which header values become labels and context entries.
        /// </summary>
        protected Dictionary<string, ColumnProperty> _headerColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Starts as Unknown, which hides both line controls. LoadDataSetAsync switches Unknown to
        /// GridView on the first load unless the interpreter has already picked a mode through
        /// SetDisplayMode.
        /// </summary>
        protected DisplayModeType _displayMode;
        /// <summary>
        /// Header rows from the most recent LoadDataSetAsync. While this is null, the header label
        /// and header context methods produce nothing.
        /// </summary>
        protected DataTable _headerDataSet;
        /// <summary>
        /// None suppresses the remaining label entirely. LineCount shows a count of open lines, and
        /// any other value shows the open quantity.
        /// </summary>
        protected ShowRemainingMode RemainingMode { get; set; }
        /// <summary>
        /// Read from the user profile in the constructor. OnDisappearing writes it back, but only
        /// while the grid is the visible control.
        /// </summary>
        protected bool HideCompleted { get; set; }
        /// <summary>
        /// Set once the grid events are hooked and the controller is created. Every later
        /// OnAppearing only reapplies the search filter.
        /// </summary>
        protected bool Loaded { get; set; }
        /// <summary>
        /// Set of line numbers recorded through SetLineScanned. Only the keys are consulted, and
        /// the stored value is always true.
        /// </summary>
        protected Dictionary<int, bool> _scannedLines = new Dictionary<int, bool>();
        /// <summary>
        /// When true, OnAppearing and OnDisappearing also add and remove the KeyManager scan
        /// handler.
        /// </summary>
        private bool _TEST = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Any startingContext key that already exists in _context is overwritten. The page starts
        /// with no line control visible, its hide-completed flag loaded for this workflow and user,
        /// and scanner events attached.
        /// </summary>
        public WFPagePortrait(string workflowName, Dictionary<string, object> startingContext, WFPageMasterDetail masterDetailPage) : base(workflowName, masterDetailPage)
        {
            _displayMode = DisplayModeType.Unknown;
            RemainingMode = ShowRemainingMode.None;

            foreach (string name in startingContext.Keys)
            {
                _context[name] = startingContext[name];
            }

            // Unknown makes both _cardPanel and _grid invisible, with auto-advance and find-line
            // switched off, until a load or the interpreter picks a mode.
            SetDisplayMode(_displayMode, false, false);
            HideCompleted = ProfileManager.Instance.GetHideCompleted(this.WorkflowName, UserManager.CombinedUserId);

            // The scan subscription is made here rather than in OnAppearing. It stays attached
            // while other pages cover this one, which is why KeyManager_BarcodeEntered checks the
            // navigation stack.
            SetListenForScans(true);
        }
        #endregion

        #region Lifecycle Events
        /// <summary>
        /// First appearance wires grid events, creates the controller and interpreter, and
        /// initialises the page with _context. Later appearances rerun the current search so the
        /// lines are reloaded. Any error is shown to the user, and the activity indicator is hidden
        /// in every case.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                await this.ShowActivityIndicatorAsync();

                base.OnAppearing();

                // Removing before adding keeps at most one subscription of the handler, however
                // often the page appears.
                if (_TEST)
                {
                    App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
                    App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
                }

                // These two handlers are attached on every appearance and detached on every
                // disappearance, so each pair stays balanced.
                _searchBar.Unfocused += SearchBar_Unfocused;
                _searchBar.TextChanged += SearchBar_TextChanged;

                if (!Loaded)
                {
                    // The grid handlers are never detached, so they are attached only inside the
                    // Loaded guard. Attaching them again on each appearance would run each handler
                    // once per extra subscription.
                    _grid.RowSelected += Grid_RowSelected;
                    _grid.RowDoubleTap += Grid_RowDoubleTap;
                    Loaded = true;

                    Controller = new WfPageController();
                    await Controller.CreateInterpreter(WorkflowName);
                    // The page is attached to the interpreter before InitPageAsync, so the
                    // interpreter already refers to this page while initialization runs.
                    Controller.Interpreter.Page = this;
                    await Controller.InitPageAsync(null, _context);

                    // Brings the menu's hide-completed toggle in line with the value read from the
                    // profile in the constructor.
                    this.MasterDetailPage.MenuPage.SetHideCompleted(HideCompleted);

                    // Recorded once per page from whether the loaded workflow contains that block.
                    _hasTextOnlyBarcodeBlock = Controller.Interpreter.HasBlock("wmdmcontrollertextonlybarcode");
                }
                else
                {
                    // Only a visible search bar has a filter worth reapplying; ApplySearchFilter
                    // then reloads the document data through the controller.
                    if (_searchBar.IsVisible)
                    {
                        await ApplySearchFilter(_searchBar.Text);
                    }
                }
            }
            catch (Exception exc)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "Error loading", exc);
            }
            finally
            {
                this.HideActivityIndicator();
            }
        }

        /// <summary>
        /// Detaches the search handlers and persists the layout of whichever line control is
        /// showing. For the grid it also stores the hide-completed flag, keyed by the grid's name
        /// and the combined user id. base.OnDisappearing runs even when saving throws.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                if (_TEST)
                {
                    App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
                }
                _searchBar.Unfocused -= SearchBar_Unfocused;
                _searchBar.TextChanged -= SearchBar_TextChanged;

                if (_displayMode == DisplayModeType.GridView && _grid.IsVisible)
                {
                    _grid.SaveState();
                    ProfileManager.Instance.SaveHideCompleted(_grid.GridName, UserManager.CombinedUserId, HideCompleted);
                }
                else if (_displayMode == DisplayModeType.CardView && _cardPanel.IsVisible)
                {
                    _cardPanel.SaveState();
                }
            }
            catch (Exception exception)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "Barcode Entered", exception);
            }
            finally
            {
                base.OnDisappearing();
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Turns raw scanner text into a Barcode, copies its properties into _context, and then
        /// does one of three things. It fills a focused search bar, or it enforces the current
        /// card's item, or it passes the barcode to the controller. Errors are shown as a message
        /// rather than thrown, and as an async void method it cannot be awaited by callers.
        /// </summary>
        public override async void ScanBarcode(string barcode)
        {
            try
            {
                Barcode barcodeObject;
                // When the workflow has the text-only barcode block, the factory overload with the
                // extra true flag is used.
                if (this.HasTextOnlyBarcodeBlock())
                {
                    barcodeObject = await BarcodeFactory.GetBarcode(barcode, true, _context, true);
                }
                else
                {
                    barcodeObject = await BarcodeFactory.GetBarcode(barcode, _context, true);
                }

                // The barcode's properties are stored under "barcode."-prefixed keys before any
                // branch is taken. The context therefore holds them even when the scan only fills
                // the search bar.
                DependencyService.Get<IPlatformSpecificCommonFunctions>().PutPropertiesInContext("barcode.", barcodeObject, _context);

                //If the search bar is visible, then use the barcode
                //to search for the lines that are needed
                if (_searchBar.IsVisible
                    && _searchBar.IsEnabled
                    && _searchBar.IsFocused)
                {
                    // Setting Text raises TextChanged, but that handler only acts when the text
                    // becomes empty. The search actually runs when the bar loses focus, in
                    // SearchBar_Unfocused.
                    _searchBar.Text = barcodeObject.OriginalBarcode;
                    return;
                }

                //if card view is visible the view scrolls to an item based on the scanned
                //upc.  We need to check to make sure it is the same item that is visible in the card view
                //otherwise close off the lines after the item in card view are scrolled
                if (barcodeObject is ItemBarcode && _cardPanel.IsVisible && !_cardPanel.AllowFindLine)
                {
                    // Applies only to item barcodes, with the card panel visible and find-line
                    // off. The scanned item number must equal the current card's item number,
                    // ignoring case. On a mismatch the translated error is built from both numbers
                    // and shown by the catch block, and the controller never sees the scan.
                    string currentItemNumber = this.GetSelectedItemNumber();
                    if (!currentItemNumber.Equals(((ItemBarcode)barcodeObject).ItemNumber, StringComparison.CurrentCultureIgnoreCase)) //new item was scanned
                    {
                        throw new Exception(String.Format(TranslationManager.Instance.GetTranslation("err_cardview_item_not_scanned"), currentItemNumber, (barcodeObject as ItemBarcode).ItemNumber));
                    }
                }

                // Every scan that passes the checks above reaches the workflow controller here
                // with the parsed barcode object.
                Controller.HandleBarcodeWorkflow(barcodeObject);
            }
            catch (Exception exception)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "Barcode Entered", exception);
            }
        }

        /// <summary>
        /// Because the constructor's subscription stays live while the page is hidden, scans are
        /// handled only when this page's MasterDetailPage is on top of the navigation stack. An
        /// empty stack also ignores the scan.
        /// </summary>
        private void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            IReadOnlyList<Page> pages = Application.Current.MainPage.Navigation.NavigationStack;
            if (pages.Count > 0 && pages[pages.Count - 1] == this.MasterDetailPage)
            {
                ScanBarcode(e.Barcode);
            }
        }

        /// <summary>
        /// A null row means the selection was cleared. The footer is refreshed from the row, and
        /// the menu is told whether any line is now selected.
        /// </summary>
        private void Grid_RowSelected(object sender, DataRow row)
        {
            PopulateFooterLabels(row);
            this.MenuPage.ProcessLineSelected(row != null);
        }

        /// <summary>
        /// The tap is marked handled before the menu's double-click processing is awaited. An
        /// exception from that processing is reported with the handler's name as its title.
        /// </summary>
        private async void Grid_RowDoubleTap(object sender, RowDoubleTapEventArgs e)
        {
            try
            {
                e.Handled = true;
                await this.MasterDetailPage.MenuPage.ProcessDoubleClick();
            }
            catch (Exception exception)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "DataGrid_GridDoubleTapped", exception, true);
            }
        }
        #endregion

        #region Step Helpers

        #region Display

        /// <summary>
        /// Records the mode and the card panel options, then shows only the matching control. Any
        /// mode other than GridView or CardView, such as Unknown, hides both. AllowFindLine also
        /// governs the item check in ScanBarcode.
        /// </summary>
        public override void SetDisplayMode(DisplayModeType mode, bool autoAdvance, bool allowFindLine)
        {
            _displayMode = mode;
            _cardPanel.AllowFindLine = allowFindLine;
            _cardPanel.AutoAdvance = autoAdvance;

            _cardPanel.IsVisible = (_displayMode == DisplayModeType.CardView);
            _grid.IsVisible = (_displayMode == DisplayModeType.GridView);
        }

        /// <summary>
        /// useColon is false only for an empty caption, and a null caption throws at Equals. The
        /// label goes into the header layout, not the header table.
        /// </summary>
        public override void AddHeaderLabel(string caption, string value, bool forceColon)
        {
            bool useColon = !(caption.Equals(""));
            AddLabel(caption, value, forceColon, useColon, _headerLayout);
        }

        /// <summary>
        /// Same colon rule as AddHeaderLabel, but the label goes into the header table. The table's
        /// outer container is made visible so the first label added reveals it.
        /// </summary>
        public void AddHeaderTableLabel(string caption, string value, bool forceColon)
        {
            bool useColon = !(caption.Equals(""));
            AddLabel(caption, value, forceColon, useColon, _headerTableLayout);

            if (!_rcvHeaderTableLayout.IsVisible)
            {
                _rcvHeaderTableLayout.IsVisible = true;
            }
        }

        public override void SetStatusBarText(string text)
        {
            SetStatusBar(text);
        }

        public override void ShowSearchControl(bool visible)
        {
            _searchBar.IsVisible = visible;
        }

        /// <summary>
        /// Rebuilds the header table from scratch: it clears the labels, then adds one label per
        /// visible header column for every header row, and finally appends the remaining label. For
        /// example, two header rows with three visible columns give six labels in row order. With
        /// no header data it returns after clearing, so no remaining label is shown either.
        /// </summary>
        public void PopulateHeaderTableLabels()
        {
            App.Logger.Trace("Start Page::PopulateHeaderTableLabels");
            ClearHeaderTableLabels();

            if (_headerDataSet == null)
            {
                return;
            }

            for (int r = 0; r < _headerDataSet.Rows.Count; r++)
            {
                DataRow row = _headerDataSet.Rows[r];

                foreach (string columnName in _headerColumns.Keys)
                {
                    ColumnProperty column = _headerColumns[columnName];
                    if (column.Visible)
                    {
                        // A column with ShowCaption off gets an empty caption, which
                        // AddHeaderTableLabel treats as no colon. Header table labels always pass
                        // forceColon true.
                        string caption = "";
                        if (column.ShowCaption)
                        {
                            caption = column.Caption;
                        }

                        // Indexing by the header column key requires every key in _headerColumns
                        // to exist as a column of _headerDataSet; a DBNull value prints as an
                        // empty string.
                        AddHeaderTableLabel(caption, row[columnName].ToString(), true);
                    }
                }
            }

            UpdateRemainingLabel();
            App.Logger.Trace("Stop Page::PopulateHeaderTableLabels");
        }

        /// <summary>
        /// Each call creates and adds another label, so callers clear the table first, as
        /// PopulateHeaderTableLabels does. The totals come from GetTotalRemaining over the lines
        /// currently held by the active control.
        /// </summary>
        public void UpdateRemainingLabel()
        {
            if (_headerTableLayout == null || this.RemainingMode == ShowRemainingMode.None)
            {
                return;
            }

            //All goes on the first stacklayout, if any
            Label lblRemaining = new Label()
            {
                Text = "",
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 0, 5, 0),
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
            };

            decimal qtyRemaining;
            int linesRemaning;
            // For example, rows with total/handled/to-handle of 10/4/2 and 5/5/0 give a quantity
            // of 4 and one open line.
            GetTotalRemaining(out qtyRemaining, out linesRemaning);
            if (this.RemainingMode == ShowRemainingMode.LineCount)
            {
                lblRemaining.Text = string.Format(TranslationManager.Instance.GetTranslation("open_lines"), linesRemaning);
            }
            else
            {
                lblRemaining.Text = string.Format(TranslationManager.Instance.GetTranslation("open_qty"), qtyRemaining);
            }

            // With no other labels, the remaining label goes straight into the table and both
            // containers are shown. Otherwise it is appended to the first child, which must then
            // be a StackLayout or the cast throws.
            if (_headerTableLayout.Children.Count == 0)
            {
                _headerTableLayout.IsVisible = true;
                _rcvHeaderTableLayout.IsVisible = true;

                _headerTableLayout.Children.Add(lblRemaining);
            }
            else
            {
                ((StackLayout)_headerTableLayout.Children[0]).Children.Add(lblRemaining);
            }
        }

        /// <summary>
        /// Also removes any remaining label, since it lives inside this same layout.
        /// </summary>
        public void ClearHeaderTableLabels()
        {
            _headerTableLayout.Children.Clear();
        }
        #endregion

        #region Data Management

        /// <summary>
        /// Requests the document for the given event with the current _context, checks the response
        /// for an error, and parses the XML. The "header" part becomes _headerDataSet and the
        /// "line" part goes to the active control. It returns the number of line rows. On any
        /// exception it shows the error and returns 0, so an empty document and a failed load both
        /// give 0.
        /// </summary>
        public override async Task<int> LoadDataSetAsync(int eventID)
        {
            try
            {
                App.Logger.Trace("Start Page::LoadDataSetAsync");
                await this.ShowActivityIndicatorAsync();
                ClearFooterLabels();

                string response = await NAVConnectionManagement.Instance.GetResponseFromNAV(eventID, _context);
                CommonFunctions.CheckError(response, true);
                XDocument xmldocument = XDocument.Parse(DataUtils.GetFormatedDataSetXML(response));

                string errorMessage = string.Empty;
                // _headerColumns is passed by ref, so ParseDataSet can replace the dictionary.
                // Header lookups afterwards use whatever it leaves there.
                this._headerDataSet = DataUtils.ParseDataSet(xmldocument, "header", ref _headerColumns, out errorMessage);
                // Line columns start from a fresh case-insensitive dictionary on every load. The
                // control receives both the columns and the rows.
                Dictionary<string, ColumnProperty> lineColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
                DataTable lineDataSet = DataUtils.ParseDataSet(xmldocument, "line", ref lineColumns, out errorMessage);

                // The count is taken from the parsed table before it is handed to a control, so it
                // does not depend on the hide-completed filter.
                int returnValue = lineDataSet.Rows.Count;

                // The first load defaults to the grid only if the interpreter has not already
                // chosen a display mode.
                if (_displayMode == DisplayModeType.Unknown)
                {
	                SetDisplayMode(DisplayModeType.GridView, false, false);
                }
				
                Task asyncTask = null;
                if (_displayMode == DisplayModeType.GridView)
                {
                    asyncTask = _grid.LoadDataSetAsync(lineColumns, lineDataSet);
                    // The hide-completed filter is applied here only in grid mode; the card panel
                    // is loaded unfiltered.
                    if (HideCompleted)
                    {
                        _grid.FilterString = GetHideCompletedFilterString();
                    }
                }
                else if (_displayMode == DisplayModeType.CardView)
                {
                    asyncTask = _cardPanel.LoadDataSetAsync(lineColumns, lineDataSet);
                }

                // Header labels are built while the control's load task is still running, and the
                // remaining count reads the control's data source as it stands at that moment.
                PopulateHeaderTableLabels();
                await asyncTask;
                App.Logger.Trace("Stop Page::LoadDataSetAsync");

                return returnValue;
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "loadDataSet", e, true);
            }
            finally
            {
                this.HideActivityIndicator();
            }
            return 0;
        }

        /// <summary>
        /// Refreshes only the line rows that the server returns, merging them into the active
        /// control by the line-number column; the header data is left untouched. It throws without
        /// line field configuration, and unlike LoadDataSetAsync it lets every error propagate to
        /// the caller. It always returns 0.
        /// </summary>
        public override async Task<int> UpdateDataSetAsync(int eventID)
        {
            App.Logger.Trace("Start Page::UpdateDataSetAsync");
            if (_commonLineFields == null)
            {
                throw new Exception("A Configure Fields block with a Line No. field specified must be added to the application prior to updating the dataset.");
            }

            string response = await NAVConnectionManagement.Instance.GetResponseFromNAV(eventID, _context);
            CommonFunctions.CheckError(response, true);

            this.ClearFooterLabels();

            Dictionary<string, ColumnProperty> columns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
            // The line-number mapping name is resolved against the columns of this response, not
            // the control's stored columns, so the key column must be present in the update.
            DataTable updatedDataSet = DataUtils.ParseDataSet(response, "line", ref columns);
            App.Logger.Debug("Workflow: [{0}] Updating dataset with: [{1}] records", this.WorkflowName, updatedDataSet.Rows.Count);

            if (_displayMode == DisplayModeType.GridView)
            {
                // The grid merges synchronously, so the header totals below see the merged rows.
                _grid.UpdateDataSetAsync(updatedDataSet, CommonFunctions.GetColumnMappingName(columns, _commonLineFields.LineNumberColumn, true));
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                _cardPanel.UpdateDataSet(updatedDataSet, CommonFunctions.GetColumnMappingName(columns, _commonLineFields.LineNumberColumn, true));
            }
            PopulateHeaderTableLabels();
            App.Logger.Trace("Stop Page::UpdateDataSetAsync");
            return 0;
        }
        #endregion

        #region Misc

        public override WfPageController GetController()
        {
            return this.Controller;
        }

        public override Dictionary<string, object> GetPageContext()
        {
            return _context;
        }

        /// <summary>
        /// Maps the logical column name to the active control's column name and reads it from the
        /// selected line. It returns an empty string when the mode is neither grid nor card.
        /// </summary>
        public string GetSelectedColumnValueAsString(string columnName)
        {
            string columnData = "";

            if (_displayMode == DisplayModeType.GridView)
            {
                columnData = _grid.GetSelectedColumnValueAsString(CommonFunctions.GetColumnMappingName(_grid.NAVColumns, columnName));
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                columnData = _cardPanel.GetSelectedColumnValueAsString(CommonFunctions.GetColumnMappingName(_cardPanel.Columns, columnName));
            }

            return columnData;
        }

        /// <summary>
        /// These selected-line getters read the configured logical column names from
        /// _commonLineFields, so they need the line fields to be configured.
        /// </summary>
        public override string GetSelectedItemNumber()
        {
            return GetSelectedColumnValueAsString(_commonLineFields.ItemNumberColumn);
        }

        public override string GetSelectedVariantCode()
        {
            return GetSelectedColumnValueAsString(_commonLineFields.VariantCodeColumn);
        }

        public override string GetSelectedLotNumber()
        {
            return GetSelectedColumnValueAsString(_commonLineFields.LotNumberColumn);
        }

        public override string GetSelectedSerialNumber()
        {
            return GetSelectedColumnValueAsString(_commonLineFields.SerialNumberColumn);
        }

        public override string GetSelectedBinCode()
        {
            return GetSelectedColumnValueAsString(_commonLineFields.BinCodeColumn);
        }

        /// <summary>
        /// The selected line's values, including the tracking keys that GetSelectedLineContext
        /// adds, overwrite any same-named entries in the page context.
        /// </summary>
        public override void CopyLineContextToPageContext()
        {
            Dictionary<string, object> lineContext = GetSelectedLineContext();
            foreach (string key in lineContext.Keys)
            {
                _context[key] = lineContext[key];
            }
        }

        /// <summary>
        /// Removes the keys of the line selected now. It undoes CopyLineContextToPageContext only
        /// for keys that both calls see, and keys that existed before the copy are removed too.
        /// </summary>
        public override void ClearLineContextFromPageContext()
        {
            Dictionary<string, object> lineContext = GetSelectedLineContext();
            foreach (string key in lineContext.Keys)
            {
                if (_context.ContainsKey(key))
                {
                    _context.Remove(key);
                }
            }
        }

        /// <summary>
        /// Keys are the header columns' Name values from GetHeaderContext. If several header rows
        /// exist, the last row's values are the ones copied.
        /// </summary>
        public override void CopyHeaderContextToPageContext()
        {
            Dictionary<string, object> headerContext = GetHeaderContext();
            foreach (string columnName in headerContext.Keys)
            {
                _context[columnName] = headerContext[columnName];
            }
        }

        /// <summary>
        /// Removes every key that GetHeaderContext currently produces. When there is no header
        /// data, nothing is removed.
        /// </summary>
        public override void ClearHeaderContextFromPageContext()
        {
            Dictionary<string, object> headerContext = GetHeaderContext();
            foreach (string columnName in headerContext.Keys)
            {
                if (_context.ContainsKey(columnName))
                {
                    _context.Remove(columnName);
                }
            }
        }

        /// <summary>
        /// Builds the quantity dialog input from one of three sources. Override reads the override
        /// keys in _context. Existing reads the selected line, merged with the last scanned
        /// barcodes. New starts from the last scanned item barcode. It returns null when Existing
        /// has no columns or no selected row, and for any other StartFromOption value.
        /// </summary>
        public override async Task<QuantityDialogDetail> GetQuantityDialogDetails(EventBehavior eventbehavior, StartFromOption startingFrom)
        {
            App.Logger.Trace("Start Page::GetQuantityDialogDetails");
            QuantityDialogDetail details = new QuantityDialogDetail();
            details.ItemBC = null;
            details.LineUOM = string.Empty;
            details.TotalQuantity = 0.0M;
            details.HandledQuantity = 0.0M;
            details.QuantityToHandle = 0.0M;

            if (startingFrom != StartFromOption.Override)
            {
                Dictionary<string, ColumnProperty> columns = null;
                if (_displayMode == DisplayModeType.GridView)
                {
                    columns = _grid.NAVColumns;
                }
                else if (_displayMode == DisplayModeType.CardView)
                {
                    columns = _cardPanel.Columns;
                }

                // The line field check runs for both the Existing and New paths, even though New
                // reads no columns.
                if (_commonLineFields == null)
                {
                    throw new Exception(TranslationManager.Instance.GetTranslation("err_configure_line_fields"));
                }

                if (startingFrom == StartFromOption.Existing && columns != null)
                {
                    DataRow selectedRow = null;
                    if (_displayMode == DisplayModeType.GridView)
                    {
                        selectedRow = _grid.GetSelectedRow();
                    }
                    else if (_displayMode == DisplayModeType.CardView)
                    {
                        selectedRow = _cardPanel.GetSelectedRow();
                    }
                    

                    if (selectedRow != null)
                    {
                        //Set the itemBC from the selected Line
                        details.ItemBC = new ItemBarcode("");
                        if (eventbehavior == EventBehavior.ScanItem && this.LastItemBarcodeScanned != null)
                        {
                            details.ItemBC = this.LastItemBarcodeScanned;
                        }

                        // An empty mapping name means the column is not configured or not present,
                        // and that field is skipped. Item number and variant always take the row's
                        // values when mapped, replacing the scanned ones.
                        string columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.ItemNumberColumn);
                        if (!columnMappingName.Equals(string.Empty))
                        {
                            details.ItemBC.ItemNumber = (string)(selectedRow[columnMappingName]);
                        }

                        columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.VariantCodeColumn);
                        if (!columnMappingName.Equals(string.Empty))
                        {
                            details.ItemBC.VariantCode = (string)(selectedRow[columnMappingName]);
                        }

                        // Lot, expiry and serial come from the row only when the barcode left them
                        // blank. A scanned lot or serial therefore takes precedence over the
                        // line's value.
                        if (string.IsNullOrEmpty(details.ItemBC.LotNumber))
                        {
                            columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.LotNumberColumn);
                            if (!columnMappingName.Equals(string.Empty))
                            {
                                details.ItemBC.LotNumber = (string)(selectedRow[columnMappingName]);
                            }
                        }

                        // An expiration equal to ConfigManager's MinDate is treated as not set, so
                        // the row's expiry date is used.
                        if (details.ItemBC.ExpirationDate.Equals(ConfigManager.Instance.MinDate))
                        {
                            columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.ExpiryDateColumn);
                            if (!columnMappingName.Equals(string.Empty))
                            {
                                details.ItemBC.ExpirationDate = (DateTime)(selectedRow[columnMappingName]);
                            }
                        }

                        if (string.IsNullOrEmpty(details.ItemBC.SerialNumber))
                        {
                            columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.SerialNumberColumn);
                            if (!columnMappingName.Equals(string.Empty))
                            {
                                details.ItemBC.SerialNumber = (string)(selectedRow[columnMappingName]);
                            }
                        }

                        columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.UnitOfMeasureColumn);
                        if (!columnMappingName.Equals(string.Empty))
                        {
                            // The barcode keeps its own unit of measure only when an item was
                            // scanned and carried one. LineUOM, however, always reflects the row.
                            if (this.LastItemBarcodeScanned == null || string.IsNullOrEmpty(details.ItemBC.UnitOfMeasure))
                            {
                                details.ItemBC.UnitOfMeasure = (string)(selectedRow[columnMappingName]);
                            }
                            details.LineUOM = (string)(selectedRow[columnMappingName]);
                        }

                        columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.BinCodeColumn);
                        if (!columnMappingName.Equals(string.Empty))
                        {
                            // A scanned bin takes precedence over the line's bin code.
                            if (this.LastBinBarcodeScanned != null)
                            {
                                details.ItemBC.BinCode = this.LastBinBarcodeScanned.BinNumber;
                            }
                            else
                            {
                                details.ItemBC.BinCode = (string)(selectedRow[columnMappingName]);
                            }
                        }

                        // Quantities are read through GetDecimal, so a row with total 10, handled
                        // 3 and to-handle 2 gives exactly those three values in the dialog.
                        columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.TotalQuantityColumn);
                        if (!columnMappingName.Equals(string.Empty))
                        {
                            details.TotalQuantity = CommonFunctions.GetDecimal(selectedRow[columnMappingName]);
                        }

                        columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityAllReadyProcessedColumn);
                        if (!columnMappingName.Equals(string.Empty))
                        {
                            details.HandledQuantity = CommonFunctions.GetDecimal(selectedRow[columnMappingName]);
                        }

                        columnMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityToProcessColumn);
                        if (!columnMappingName.Equals(string.Empty))
                        {
                            details.QuantityToHandle = CommonFunctions.GetDecimal(selectedRow[columnMappingName]);
                        }

                        // For ScanItem the barcode is used as scanned. Every other behaviour
                        // refreshes the item details through DataUtils first.
                        if (eventbehavior != EventBehavior.ScanItem)
                        {
                            await DataUtils.UpdateItemDetails(details.ItemBC);
                        }

                        App.Logger.Trace("Stop Page::GetQuantityDialogDetails");
                        return details;
                    }
                }
                else if (startingFrom == StartFromOption.New)
                {
                    //Create a new Item item/lot number barcode with the last scanned item barcode details
                    if (this.LastItemBarcodeScanned != null)
                    {
                        this.LastItemBarcodeScanned.BinCode = (this.LastBinBarcodeScanned != null) ? this.LastBinBarcodeScanned.BinNumber : "";
                        await DataUtils.UpdateItemDetails(this.LastItemBarcodeScanned);
                    }
                    details.ItemBC = this.LastItemBarcodeScanned;
                    App.Logger.Trace("Stop Page::GetQuantityDialogDetails");
                    return details;
                }
            }
            else
            {
                App.Logger.Trace("Stop Page::GetQuantityDialogDetails");
                return await GetQuantityDialogOverrideDetails();
            }
            App.Logger.Trace("Stop Page::GetQuantityDialogDetails");
            return null;
        }

        /// <summary>
        /// Only "override_item_number" is required, and a missing key throws. The variant, lot,
        /// serial, unit of measure, maximum and initial quantity keys are optional. HandledQuantity
        /// is always zero.
        /// </summary>
        public async Task<QuantityDialogDetail> GetQuantityDialogOverrideDetails()
        {
            App.Logger.Trace("Start Page::GetQuantityDialogOverrideDetails");
            QuantityDialogDetail details = new QuantityDialogDetail();
            details.ItemBC = new ItemBarcode(_context["override_item_number"].ToString());

            if (_context.ContainsKey("override_variant_code"))
            {
                details.ItemBC.VariantCode = _context["override_variant_code"].ToString();
            }

            if (_context.ContainsKey("override_lot_number"))
            {
                details.ItemBC.LotNumber = _context["override_lot_number"].ToString();
            }

            if (_context.ContainsKey("override_serial_number"))
            {
                details.ItemBC.SerialNumber = _context["override_serial_number"].ToString();
            }

            // Item details are filled in before the unit of measure is chosen, so
            // BaseUnitOfMeasure is available as the fallback when "override_default_uom" is
            // absent.
            await DataUtils.UpdateItemDetails(details.ItemBC);

            if (_context.ContainsKey("override_default_uom"))
            {
                details.LineUOM = _context["override_default_uom"].ToString();
            }
            else
            {
                details.LineUOM = details.ItemBC.BaseUnitOfMeasure;
            }


            if (_context.ContainsKey("override_max_quantity"))
            {
                details.TotalQuantity = CommonFunctions.GetDecimal(_context["override_max_quantity"]);
            }
            else
            {
                //Set a value that will prevent the application from testing for overage/underages
                details.TotalQuantity = decimal.MaxValue;
            }

            if (_context.ContainsKey("override_init_quantity"))
            {
                details.QuantityToHandle = CommonFunctions.GetDecimal(_context["override_init_quantity"]);
            }
            else
            {
                details.QuantityToHandle = 0.0M;
            }

            details.HandledQuantity = 0.0M;
            App.Logger.Trace("Stop Page::GetQuantityDialogOverrideDetails");
            return details;
        }

        /// <summary>
        /// Needs line field configuration and a find-line behaviour for this workflow; without
        /// either it throws a translated error. Template lines are tried in order, and the first
        /// one that finds a line stops the search. For example, templates "bin + item" then "item"
        /// try the stricter match first and fall back to item only. In Unknown mode nothing is
        /// searched and the result is false.
        /// </summary>
        public override async Task<bool> FindMatchingLine()
        {
            App.Logger.Trace("Start Page::FindMatchingLine");
            if (_commonLineFields == null)
            {
                throw new Exception(TranslationManager.Instance.GetTranslation("err_configure_line_fields"));
            }

            FindLineBehaviorHeader behavior = ConfigManager.Instance.GetFindLineBehavior(this.WorkflowName);
            if (behavior == null)
            {
                throw new Exception(String.Format(TranslationManager.Instance.GetTranslation("err_missing_findline_behavior"), this.WorkflowName));
            }

            bool foundLine = false;
            
            Dictionary<string, ColumnProperty> columns = null;
            if (_displayMode == DisplayModeType.GridView)
            {
                columns = _grid.NAVColumns;
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                columns = _cardPanel.Columns;
            }

            foreach (FindLineBehaviorLine template in behavior.TemplateLines)
            {
                if (!foundLine)
                {
                    List<string> columnsToMatch = new List<string>();
                    List<string> columnMappingNames = new List<string>();
                    // Both lists are filled fresh for each template: logical names to compare, and
                    // the active control's column names to read from the rows.
                    GetFindLineTemplateColumns(columns, template, columnsToMatch, columnMappingNames);

                    if (_displayMode == DisplayModeType.GridView)
                    {
                        foundLine = await FindGridMatchingLineByColumns(columnsToMatch, columnMappingNames, behavior);
                    }
                    else if (_displayMode == DisplayModeType.CardView)
                    {
                        foundLine = await _cardPanel.FindMatchingLineByColumns(columnsToMatch, columnMappingNames, behavior);
                    }
                }
                else
                {
                    // This branch is reached only after an earlier template found a line, so the
                    // remaining templates are skipped.
                    break;
                }
            }
            App.Logger.Trace("Stop Page::FindMatchingLine");
            return foundLine;
        }

        /// <summary>
        /// Resolves the single column name against the active control and asks that control to find
        /// any row with the value. The result is false when the mode is neither grid nor card.
        /// </summary>
        public override async Task<bool> FindAnyLine(string columnToFind, string searchValue)
        {
            bool foundLine = false;

            Dictionary<string, ColumnProperty> columns = null;
            if (_displayMode == DisplayModeType.GridView)
            {
                columns = _grid.NAVColumns;
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                columns = _cardPanel.Columns;
            }

            string columnMappingName = CommonFunctions.GetColumnMappingName(columns, columnToFind, true);
            if (_displayMode == DisplayModeType.GridView)
            {
                foundLine = await _grid.FindAnyLine(columnMappingName, searchValue);
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                foundLine = await _cardPanel.FindAnyLine(columnMappingName, searchValue);
            }

            return foundLine;
        }

        /// <summary>
        /// Appends, in fixed order (bin, item, lot, serial, shelf, unit of measure, variant,
        /// expiry), one entry per flag set on the template. The two lists stay index-aligned: the
        /// logical trimmed name in one, and the control's column name at the same index in the
        /// other. FindGridMatchingLineByColumns pairs them by that index.
        /// </summary>
        private void GetFindLineTemplateColumns(Dictionary<string, ColumnProperty> columns, FindLineBehaviorLine template, List<string> columnsToMatch, List<string> columnMappingNames)
        {
            App.Logger.Trace("Start Page::GetFindLineTemplateColumns");
            if (template.MatchBinCode)
            {
                columnsToMatch.Add(_commonLineFields.BinCodeColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.BinCodeColumn.Trim(), true));
            }

            if (template.MatchItemNumber)
            {
                columnsToMatch.Add(_commonLineFields.ItemNumberColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.ItemNumberColumn.Trim(), true));
            }

            if (template.MatchLotNumber)
            {
                columnsToMatch.Add(_commonLineFields.LotNumberColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.LotNumberColumn.Trim(), true));
            }

            if (template.MatchSerialNumber)
            {
                columnsToMatch.Add(_commonLineFields.SerialNumberColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.SerialNumberColumn.Trim(), true));
            }

            if (template.MatchShelfNumber)
            {
                columnsToMatch.Add(_commonLineFields.ShelfNumberColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.ShelfNumberColumn.Trim(), true));
            }

            if (template.MatchUnitOfMeasure)
            {
                columnsToMatch.Add(_commonLineFields.UnitOfMeasureColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.UnitOfMeasureColumn.Trim(), true));
            }

            if (template.MatchVariantCode)
            {
                columnsToMatch.Add(_commonLineFields.VariantCodeColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.VariantCodeColumn.Trim(), true));
            }

            if (template.MatchExpiryDate)
            {
                columnsToMatch.Add(_commonLineFields.ExpiryDateColumn.Trim());
                columnMappingNames.Add(CommonFunctions.GetColumnMappingName(columns, _commonLineFields.ExpiryDateColumn.Trim(), true));
            }
            App.Logger.Trace("Stop Page::GetFindLineTemplateColumns");
        }

        /// <summary>
        /// Adds up the remaining quantity of every line with more than zero left, and counts those
        /// lines. For example, rows 10/4/2, 5/5/0 and 3/1/3 give 4, 0 and -1 left, so the result is
        /// a quantity of 4 and one line. Both outputs stay zero in Unknown mode or when the control
        /// has no table.
        /// </summary>
        public void GetTotalRemaining(out decimal qtyRemaining, out int linesRemaining)
        {
            App.Logger.Trace("Start Page::GetTotalRemaining");
            qtyRemaining = 0.0M;
            linesRemaining = 0;
            DataTable datasource;
            Dictionary<string, ColumnProperty> columns;
            if (_displayMode == DisplayModeType.GridView)
            {
                // If the grid's ItemsSource is not a DataTable, the cast yields null and the
                // method returns zeros.
                datasource = _grid.ItemsSource as DataTable;
                columns = _grid.NAVColumns;
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                datasource = _cardPanel.DataSet;
                columns = _cardPanel.Columns;
            }
            else
            {
                return;
            }

            if (datasource == null)
            {
                return;
            }

            string totalQtyMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.TotalQuantityColumn);
            string handledQtyMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityAllReadyProcessedColumn);
            string qtyToHandleMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityToProcessColumn);

            foreach (DataRow row in datasource.Rows)
            {
                decimal qtyLeftToHandle = GetQtyLeftToHandle(row, totalQtyMappingName, handledQtyMappingName, qtyToHandleMappingName);

                if (qtyLeftToHandle > 0.0M)
                {
                    qtyRemaining += qtyLeftToHandle;
                    linesRemaining++;
                }
            }
            App.Logger.Trace("Stop Page::GetTotalRemaining");
        }

        /// <summary>
        /// Remaining is total minus (handled plus to-handle). A column that is absent, including
        /// one with an empty mapping name, counts as zero. For example, 10 − (4 + 2) = 4, while a
        /// missing total column with 4 handled and 2 to handle gives −6.
        /// </summary>
        public decimal GetQtyLeftToHandle(DataRow row, string totalQtyMappingName, string handledQtyMappingName, string qtyToHandleMappingName)
        {
            App.Logger.Trace("Start Page::GetQtyLeftToHandle");
            decimal totalQty = 0.0M;
            decimal qtyHandled = 0.0M;
            decimal qtyToHandle = 0.0M;

            if (row.Table.Columns.Contains(totalQtyMappingName))
            {
                totalQty = CommonFunctions.GetDecimal(row[totalQtyMappingName]);
            }

            if (row.Table.Columns.Contains(handledQtyMappingName))
            {
                qtyHandled = CommonFunctions.GetDecimal(row[handledQtyMappingName]);
            }

            if (row.Table.Columns.Contains(qtyToHandleMappingName))
            {
                qtyToHandle = CommonFunctions.GetDecimal(row[qtyToHandleMappingName]);
            }
            App.Logger.Trace("Stop Page::GetQtyLeftToHandle");
            return totalQty - (qtyHandled + qtyToHandle);
        }

        /// <summary>
        /// Resolves the three quantity columns against the active control. If any of them is
        /// unmapped it returns 0, so the line counts as having nothing left, rather than treating
        /// the missing column as zero as the four-argument overload does.
        /// </summary>
        public override decimal GetQtyLeftToHandle(DataRow row)
        {
            App.Logger.Trace("Start Page::GetQtyLeftToHandle");
            Dictionary<string, ColumnProperty> columns = null;

            if (_displayMode == DisplayModeType.GridView)
            {
                columns = _grid.NAVColumns;
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                columns = _cardPanel.Columns;
            }

            string totalQtyMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.TotalQuantityColumn);
            string handledQtyMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityAllReadyProcessedColumn);
            string qtyToHandleMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityToProcessColumn);
            App.Logger.Trace("Stop Page::GetQtyLeftToHandle");
            if (string.IsNullOrEmpty(totalQtyMappingName)
                || string.IsNullOrEmpty(handledQtyMappingName)
                || string.IsNullOrEmpty(qtyToHandleMappingName))
            {
                return 0.0M;
            }

            return GetQtyLeftToHandle(row, totalQtyMappingName, handledQtyMappingName, qtyToHandleMappingName);
        }

        /// <summary>
        /// Builds a grid filter expression that keeps rows whose handled plus to-handle quantity is
        /// still below the total; this is the same test as GetQtyLeftToHandle &gt; 0. For mapped
        /// names H, Q and T it gives "([H] + [Q]) &lt; [T]". An empty string, returned when any
        /// column is unmapped, means no filter.
        /// </summary>
        public string GetHideCompletedFilterString()
        {
            Dictionary<string, ColumnProperty> columns = null;

            if (_displayMode == DisplayModeType.GridView)
            {
                columns = _grid.NAVColumns;
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                columns = _cardPanel.Columns;
            }

            string totalQtyMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.TotalQuantityColumn);
            string handledQtyMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityAllReadyProcessedColumn);
            string qtyToHandleMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.QuantityToProcessColumn);

            if (string.IsNullOrEmpty(totalQtyMappingName)
                || string.IsNullOrEmpty(handledQtyMappingName)
                || string.IsNullOrEmpty(qtyToHandleMappingName))
            {
                return "";
            }

            return String.Format("([{0}] + [{1}]) < [{2}]", handledQtyMappingName, qtyToHandleMappingName, totalQtyMappingName);
        }
        #endregion

        #region Licence Plate Processing
        /// <summary>
        /// Starting and stopping both toggle the same menu state, so the menu stays correct only
        /// while start and stop calls alternate.
        /// </summary>
        public override void OnStartLicensePlate()
        {
            this.MenuPage.ToggleLPStartStop();
        }

        public override void OnStopLicensePlate()
        {
            this.MenuPage.ToggleLPStartStop();
        }

        /// <summary>
        /// Lists every line with quantity still to handle, for assigning to a license plate. When a
        /// tote source number is given, only rows whose "Source No_" equals it, ignoring case, are
        /// considered. A null or empty number considers all rows. Item, variant and unit of measure
        /// come back empty when their columns are absent.
        /// </summary>
        public override List<LPRequiredLine> GetLPAssignableLines(string toteSourceNumber)
        {
            App.Logger.Trace("Start Page::GetLPAssignableLines");
            List<LPRequiredLine> requiredLines = new List<LPRequiredLine>();
            DataTable datasource = null;
            Dictionary<string, ColumnProperty> columns = null;
            bool hasSourceNo = (!string.IsNullOrEmpty(toteSourceNumber));
            if (_displayMode == DisplayModeType.GridView)
            {
                datasource = _grid.ItemsSource as DataTable;
                columns = _grid.NAVColumns;
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                datasource = _cardPanel.DataSet;
                columns = _cardPanel.Columns;
            }

            string itemNumberMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.ItemNumberColumn);
            string variantCodeMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.VariantCodeColumn);
            string unitOfMeasureMappingName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.UnitOfMeasureColumn);
            toteSourceNumber = (toteSourceNumber ?? string.Empty).ToLower();

            foreach (DataRow row in datasource.Rows)
            {
                bool foundOne = true;
                if (hasSourceNo)
                {
                    // "Source No_" is read by that literal column name rather than through the
                    // column mapping. A table without it gives an empty source number, which never
                    // equals a non-empty tote number.
                    string sourceNumber = row.Table.Columns.Contains("Source No_") ?
                                                (string)row["Source No_"] :
                                                string.Empty;

                    foundOne = sourceNumber.ToLower().Equals(toteSourceNumber);
                }

                if (foundOne)
                {
                    // This overload returns 0 when any quantity column is unmapped, in which case
                    // no line is returned at all.
                    decimal qtyNeeded = GetQtyLeftToHandle(row);
                    if (qtyNeeded > 0.0M)
                    {
                        LPRequiredLine requiredLine = new LPRequiredLine();
                        requiredLine.QtyNeeded = qtyNeeded;
                        requiredLine.ItemNumber = row.Table.Columns.Contains(itemNumberMappingName) ? (string)row[itemNumberMappingName] : string.Empty;
                        requiredLine.VariantCode = row.Table.Columns.Contains(variantCodeMappingName) ? (string)row[variantCodeMappingName] : string.Empty;
                        requiredLine.UnitOfMeasure = row.Table.Columns.Contains(unitOfMeasureMappingName) ? (string)row[unitOfMeasureMappingName] : string.Empty;

                        requiredLines.Add(requiredLine);
                    }
                }
            }
            App.Logger.Trace("Stop Page::GetLPAssignableLines");
            return requiredLines;
        }
        #endregion

        #region Context Extractors

        /// <summary>
        /// Builds a case-insensitive dictionary keyed by each header column's Name, with Boolean
        /// columns converted through GetBool. With several header rows, later rows overwrite
        /// earlier ones, so the last row's values win. Without header data the result is empty.
        /// </summary>
        public override Dictionary<string, object> GetHeaderContext()
        {
            App.Logger.Trace("Start Page::GetHeaderContext");
            Dictionary<string, object> context = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            if (_headerDataSet != null)
            {
                for (int r = 0; r < _headerDataSet.Rows.Count; r++)
                {
                    DataRow row = _headerDataSet.Rows[r];

                    foreach (string columnName in _headerColumns.Keys)
                    {
                        ColumnProperty column = _headerColumns[columnName];
                        if (column.DataType == FieldDataType.Boolean)
                        {
                            context[column.Name] = CommonFunctions.GetBool(row[columnName]);
                        }
                        else
                        {
                            context[column.Name] = row[columnName];
                        }
                    }
                }
            }
            App.Logger.Trace("Stop Page::GetHeaderContext");
            return context;
        }

        /// <summary>
        /// Asks the active control whether a line is selected; the result is false when the mode is
        /// neither grid nor card.
        /// </summary>
        public override bool IsLineSelected()
        {
            bool isLineSelected = false;

            if (_displayMode == DisplayModeType.GridView)
            {
                isLineSelected = _grid.IsLineSelected();
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                isLineSelected = _cardPanel.IsLineSelected();
            }
            return isLineSelected;
        }

        /// <summary>
        /// Takes the selected line's values from the active control and, when there are any, adds
        /// item tracking information for the line's "Item Tracking Code". An empty code is passed
        /// when that key is missing. The result is an empty dictionary in Unknown mode.
        /// </summary>
        public override Dictionary<string, object> GetSelectedLineContext()
        {
            App.Logger.Trace("Start Page::GetSelectedLineContext");
            Dictionary<string, object> lineContext = new Dictionary<string, object>();

            if (_displayMode == DisplayModeType.GridView)
            {
                lineContext = _grid.GetSelectedLineContext();
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                lineContext = _cardPanel.GetSelectedLineContext();
            }

            if (lineContext != null && lineContext.Count > 0)
            {
                string itemTrackingCode = string.Empty;

                if (lineContext.ContainsKey("Item Tracking Code"))
                {
                    itemTrackingCode = (string)lineContext["Item Tracking Code"];
                }
                ItemTrackingCodeManager.Instance.AddTrackingInfoToContext(itemTrackingCode, lineContext);
            }
            App.Logger.Trace("Stop Page::GetSelectedLineContext");
            return lineContext;
        }
        #endregion

        #region Search Handling

        /// <summary>
        /// Leaving the search bar searches for its text. Empty text is ignored here because
        /// clearing the bar is handled by SearchBar_TextChanged.
        /// </summary>
        private async void SearchBar_Unfocused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(_searchBar.Text))
            {
                await ApplySearchFilter(_searchBar.Text);
            }
        }

        /// <summary>
        /// Reloads unfiltered only when the text goes from something to nothing, for example "ABC"
        /// to "". Typing or changing the text does not trigger a reload.
        /// </summary>
        private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue) && !string.IsNullOrEmpty(e.OldTextValue))
            {
                await ApplySearchFilter("");
            }
        }

        /// <summary>
        /// The old line's values are removed from the context before the reload. The filter is
        /// stored in _context, which LoadDataSetAsync sends with its request.
        /// </summary>
        private async Task ApplySearchFilter(string filter)
        {
            this.ClearLineContextFromPageContext();
            _context["filter"] = filter;
            await Controller.ReloadDocumentDataAsync(false);
        }

        /// <summary>
        /// The flag is stored whatever the mode. The grid applies or clears its filter at once,
        /// while the card view only shows a translated error that hiding completed lines is not
        /// supported.
        /// </summary>
        public override async Task SetHideCompletedAsync(bool hideCompleted)
        {
            this.HideCompleted = hideCompleted;
            if (_displayMode == DisplayModeType.GridView)
            {
                _grid.SetFilter(this.HideCompleted ? GetHideCompletedFilterString() : "");
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                await Messages.ShowError(this, TranslationManager.Instance.GetTranslation("err_hidecomplete_not_supported"));
            }
        }

        /// <summary>
        /// Rebuilding the header table is what makes the remaining label appear, change or
        /// disappear for the new mode.
        /// </summary>
        public override void SetShowRemaining(ShowRemainingMode mode)
        {
            this.RemainingMode = mode;
            PopulateHeaderTableLabels();
        }
        #endregion

        #region Restore State Support
        /// <summary>
        /// Reads the line number of the selected row through the configured line-number column. It
        /// returns −1 when nothing is selected, the column is missing, or the value does not
        /// convert, since −1 is the default passed to GetInt.
        /// </summary>
        public override int GetLineNumber()
        {
            DataRow row = null;
            Dictionary<string, ColumnProperty> columns = null;
            if (_displayMode == DisplayModeType.GridView)
            {
                row = _grid.GetSelectedRow();
                columns = _grid.NAVColumns;
            }
            else if (_displayMode == DisplayModeType.CardView)
            {
                row = _cardPanel.GetSelectedRow();
                columns = _cardPanel.Columns;
            }

            if (row != null)
            {
                string columnName = CommonFunctions.GetColumnMappingName(columns, _commonLineFields.LineNumberColumn);
                if (row.Table.Columns.Contains(columnName))
                {
                    return CommonFunctions.GetInt(row[columnName].ToString(), -1);
                }
            }
            return -1;
        }

        /// <summary>
        /// True only for line numbers previously passed to SetLineScanned; the set is never cleared
        /// on this page.
        /// </summary>
        public override bool WasLineScanned(int lineNumber)
        {
            return _scannedLines.ContainsKey(lineNumber);
        }

        /// <summary>
        /// Marking the same line twice is harmless, because the indexer overwrites the existing
        /// entry.
        /// </summary>
        public override void SetLineScanned(int lineNumber)
        {
            _scannedLines[lineNumber] = true;
        }
        #endregion

        #endregion


        /// <summary>
        /// Scans the grid rows in order. A row matches when every listed column passes
        /// IsColumnMatch; with no columns listed, no row matches. The first matching row that also
        /// has quantity left (when ConsiderQuantity is set) and passes the reservation check ends
        /// the search. If none passes, the last matching row is still selected and the result is
        /// true. For example, if rows 0 and 2 match the item and only row 2 has quantity left, row
        /// 2 is selected.
        /// </summary>
        public async Task<bool> FindGridMatchingLineByColumns(List<string> columnsToMatch, List<string> columnMappingNames, FindLineBehaviorHeader behavior)
        {
            App.Logger.Trace("Start Page::FindGridMatchingLineByColumns");
            DataRowCollection rows = (_grid.ItemsSource as DataTable).Rows;

            int indexOfMatchingRow = -1;

            for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                DataRow row = rows[rowIndex];

                bool isMatch = false;
                for (int columnIndex = 0; columnIndex < columnsToMatch.Count; columnIndex++)
                {
                    isMatch = IsColumnMatch(columnsToMatch[columnIndex], row[columnMappingNames[columnIndex]], behavior);
                    if (!isMatch)
                    {
                        break;
                    }
                }

                if (isMatch)
                {
                    bool isQtyMatch = true;
                    // The index is recorded for every column match, before the quantity and
                    // reservation checks. This is why a later matching row replaces an earlier one
                    // that failed those checks.
                    indexOfMatchingRow = rowIndex;
                    if (behavior.ConsiderQuantity)
                    {
                        isQtyMatch = (this.GetQtyLeftToHandle(row) > 0.0M);
                    }

                    bool isReservationQtyMatch = true;
                    // The reservation check applies only when the last scanned item carries a lot
                    // or serial number. It reads the row's "reservation_entries" value as a list,
                    // which becomes null if the value is not that list type.
                    if (this.LastItemBarcodeScanned != null)
                    {
                        if (!String.IsNullOrEmpty(this.LastItemBarcodeScanned.SerialNumber) || !String.IsNullOrEmpty(this.LastItemBarcodeScanned.LotNumber))
                        {
                            List<ReservationEntry> reservations = row["reservation_entries"] as List<ReservationEntry>;
                            isReservationQtyMatch = IsLotSerialPreDefined(this.LastItemBarcodeScanned.SerialNumber, this.LastItemBarcodeScanned.LotNumber, reservations);
                        }
                    }

                    if (isQtyMatch && isReservationQtyMatch)
                    {
                        break;
                    }
                }
            }

            if (indexOfMatchingRow != -1)
            {
                // The row's position in the DataTable is turned into a grid row handle before
                // selecting it, since the grid selects by handle.
                _grid.SelectRowByHandle(_grid.GetRowHandle(indexOfMatchingRow));
            }
            App.Logger.Trace("Stop Page::FindGridMatchingLineByColumns");
            // No awaited work happens above, so the task is already complete when returned.
            return await Task.FromResult<bool>((indexOfMatchingRow != -1));
        }

        /// <summary>
        /// Removing the handler before adding it ensures the page holds at most one KeyManager
        /// subscription, so each scan is handled once.
        /// </summary>
        public override void SetListenForScans(bool listen)
        {
            if (listen)
            {
                App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
                App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
            }
            else
            {
                App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            }
        }
    }
}
