/*
 * Wraps a DevExpress GridControl to show a DataTable whose columns are described by a dictionary
 * of ColumnProperty keyed by mapping name. Setting NAVColumns clears the current rows and rebuilds
 * the columns, merging per-user overrides from ProfileManager. Setting ItemsSource then applies
 * the stored sort and grouping, so LoadDataSetAsync assigns the columns before the data. Column
 * widths are kept at least 40 and stretched to fill the control when it resizes. The column-header
 * menu lets the user clear sorting or choose visible columns, and the chosen layout is saved back
 * to the profile. Hardware up/down keys from App.KeyManager move the selection only while the
 * owning page is on top of a navigation stack. Selection changes are reported through RowSelected
 * with the underlying DataRow.
 */
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages;
using DevExpress.Data;
using DevExpress.Mobile.DataGrid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI
{
    public class WMDMDataGrid : GridControl
    {
        #region Public Properties
        public bool AutoGenerateColumns { get; set; }
        public string GridName { get; set; }

        /// <summary>
        /// Forms part of the profile key together with GridName. The constructor turns null into an
        /// empty string.
        /// </summary>
        private string UserName { get; set; }

        /// <summary>
        /// The setter first empties the current rows, then rebuilds every grid column from the new
        /// dictionary through GenerateColumns.
        /// </summary>
        public Dictionary<string, ColumnProperty> NAVColumns
        {
            get
            {
                return _navcolumns;
            }
            set
            {
                _navcolumns = value;
                ClearItemSource();
                GenerateColumns();
            }
        }

        /// <summary>
        /// Assumes the source is a DataTable. It removes the rows but keeps the table and its
        /// column schema.
        /// </summary>
        public void ClearItemSource()
        {
            if (ItemsSource != null)
            {
                ((DataTable)ItemsSource).Clear();
            }
        }

        /// <summary>
        /// Hides the base property with new. Assignments made through a WMDMDataGrid reference
        /// reapply sort and grouping, while assignments through a GridControl reference skip that
        /// step.
        /// </summary>
        new public object ItemsSource
        {
            get
            {
                return base.ItemsSource;
            }
            set
            {
                base.ItemsSource = value;
                SetSortAndGroupColumns();
            }
        }

        #endregion


        #region Private Properties

        /// <summary>
        /// True only when the owning page is the topmost page of the navigation stack or of the
        /// modal stack, and the control itself is visible.
        /// </summary>
        private bool RespondToUpDpwn
        {
            get
            {
                bool visible = false;

                //Generally the global app manager knows whether this control is visible. However, when modal windows and dialogs
                //are involved then this fails. Therefor between the two methods the object will respond up and down actions

                IReadOnlyList<Page> navstack = Application.Current.MainPage.Navigation.NavigationStack;
                if (navstack != null && navstack.Count > 0)
                {
                    visible = (navstack[navstack.Count - 1] == _page);
                }

                if (!visible)
                {
                    IReadOnlyList<Page> modalstack = Application.Current.MainPage.Navigation.ModalStack;
                    if (modalstack != null && modalstack.Count > 0)
                    {
                        // Checked only when the page is not on top of the regular stack. This way
                        // a dialog pushed modally over it takes the keys instead.
                        visible = (modalstack[modalstack.Count - 1] == _page);
                    }
                }

                return visible && this.IsVisible;
            }
        }
        #endregion

        #region Class Code

        /// <summary>
        /// Lower bound applied to stored, generated and chooser widths so that no column collapses
        /// to nothing.
        /// </summary>
        readonly double _minGridWidth = 40;
        protected Dictionary<string, ColumnProperty> _navcolumns;
        /// <summary>
        /// Owning page. It is used for stack checks, action sheets and Appearing/Disappearing
        /// hooks, and may be null.
        /// </summary>
        protected Page _page;
        protected int _lastSelectedIndex;

        public WMDMDataGrid(string gridName, string userName, Page page)
        {
            GridName = gridName;
            UserName = userName;
            _page = page;

            if (String.IsNullOrEmpty(UserName))
            {
                UserName = "";
            }


            ColumnsAutoWidth = false;
            AllowGroup = false;
            AllowResizeColumns = true;
            FilterPanelVisibility = DevExpress.Mobile.Core.VisibilityState.Never;
            AllowSort = true;
            IsColumnChooserEnabled = false;
            RowHeight = 30;
            ColumnHeadersHeight = 30;
            AllowDeleteRows = false;
            AllowHorizontalScrollingVirtualization = true;
            AutoGenerateColumnsMode = DevExpress.Mobile.DataGrid.AutoGenerateColumnsMode.AddNewColumns;


            ColumnsAutoWidth = false;
            SelectionChanged += WMDMDataGrid_SelectionChanged;
            PopupMenuCustomization += WMDMDataGrid_PopupMenuCustomization;
            App.KeyManager.DownPressed += KeyManager_DownPressed;
            App.KeyManager.UpPressed += KeyManager_UpPressed;
            if (_page != null)
            {
                // The grid follows its page: it subscribes to key events when the page appears and
                // unsubscribes when the page disappears.
                _page.Appearing += Page_Appearing;
                _page.Disappearing += Page_Disappearing;
            }
            CustomizeCellDisplayText += WMDMDataGrid_CustomizeCellDisplayText;
            SizeChanged += WMDMDataGrid_SizeChanged;
        }

        private void WMDMDataGrid_CustomizeCellDisplayText(DevExpress.Mobile.DataGrid.CustomizeCellDisplayTextEventArgs e)
        {
            // Cells whose text equals the configured minimum-date string are shown blank, so
            // placeholder dates do not appear as real values.
            if (e.DisplayText.Equals(ConfigManager.Instance.MinDateAsString))
            {
                e.DisplayText = "";
            }
        }

        private void WMDMDataGrid_SizeChanged(object sender, EventArgs e)
        {
            AutoSizeColumns();
        }

        private void Page_Appearing(object sender, EventArgs e)
        {
            // Removing before adding keeps a single subscription per handler. Without it, the
            // construction-time subscription plus this one would make each key press scroll two
            // rows. Removing an unsubscribed handler does nothing.
            App.KeyManager.DownPressed -= KeyManager_DownPressed;
            App.KeyManager.UpPressed -= KeyManager_UpPressed;
            App.KeyManager.DownPressed += KeyManager_DownPressed;
            App.KeyManager.UpPressed += KeyManager_UpPressed;
        }

        private void Page_Disappearing(object sender, EventArgs e)
        {
            App.KeyManager.DownPressed -= KeyManager_DownPressed;
            App.KeyManager.UpPressed -= KeyManager_UpPressed;
        }

        public void SaveState()
        {
            // The grid name is part of the storage key, so saving without it throws a translated
            // error instead.
            if (String.IsNullOrEmpty(GridName))
            {
                throw new Exception(TranslationManager.Instance.GetTranslation("err_grid_name_not_set"));
            }

            ProfileManager.Instance.SaveGridState(GridName, UserName, this);
        }

        protected void GenerateColumns()
        {
            App.Logger.Trace("Start Grid::GenerateColumns");
            Columns.Clear();
            //Build the columns based on column properties passed to us from NAV
            // Both the columns and the columns that we have stored need to be sorted

            SortedDictionary<int, ColumnProperty> sortedColumns = new SortedDictionary<int, ColumnProperty>();
            // Columns with no stored override, or whose stored index is already taken, get indices
            // from 10,000,000 upward in dictionary order, which places them after all stored
            // positions. For example, A stored at 2, B with nothing stored, and C also stored at 2
            // get 2, 10000000 and 10000001, giving the order A, B, C.
            int syntheticIndex = 10000000;

            foreach (string key in _navcolumns.Keys)
            {
                ColumnProperty navcolumn = _navcolumns[key];

                ColumnProperty storedColumn = ProfileManager.Instance.GetGridColumnOverrides(GridName, UserName, navcolumn.MappingName);

                // When a stored index is already used, the second column ignores its whole
                // override (width, sort, group) and takes a synthetic index.
                if (storedColumn != null && !sortedColumns.ContainsKey(storedColumn.GridIndex))
                {
                    //We may have stored column order this is to adapt to
                    navcolumn.Visible = storedColumn.Visible;

                    // This writes the clamp back into the stored override object, not only into
                    // the dictionary entry.
                    if (storedColumn.Width < _minGridWidth)
                    {
                        storedColumn.Width = _minGridWidth;
                    }

                    navcolumn.Width = storedColumn.Width;
                    navcolumn.SortDirection = storedColumn.SortDirection;
                    navcolumn.Grouped = storedColumn.Grouped;
                    navcolumn.GridIndex = storedColumn.GridIndex;
                }
                else
                {
                    navcolumn.GridIndex = syntheticIndex++;
                }

                sortedColumns[navcolumn.GridIndex] = navcolumn;
            }

            // SortedDictionary enumerates keys in ascending order, so columns are added in their
            // stored position order.
            foreach (int new_index in sortedColumns.Keys)
            {
                ColumnProperty column = sortedColumns[new_index];

                GridColumn newColumn;
                // Decimal and Integer both become number columns using the configured decimal
                // format. Boolean maps to a switch, Date to a short-date column, and any other
                // type to text.
                if  (column.DataType == FieldDataType.Decimal || column.DataType == FieldDataType.Integer)
                {
                    newColumn = new NumberColumn();
                    ((NumberColumn)newColumn).DisplayFormat = ConfigManager.Instance.DecimalDisplayFormat;
                }
                else if (column.DataType == FieldDataType.Boolean)
                {
                    newColumn = new SwitchColumn();
                }
                else if (column.DataType == FieldDataType.Date)
                {
                    newColumn = new DateColumn();
                    newColumn.DisplayFormat = "d";
                }
                else
                {
                    TextColumn newTextColumn = new TextColumn();
                    newTextColumn.ContentAlignment = ColumnContentAlignment.Default;
                    newTextColumn.DisplayFormat = "d";
                    newColumn = newTextColumn;
                }

                newColumn.Width = column.Width;

                //guarantee no columns of zero width
                if (newColumn.Width < _minGridWidth)
                {
                    newColumn.Width = _minGridWidth;
                }

                newColumn.FieldName = column.MappingName;

                newColumn.Caption = column.Caption;


                if (AutoGenerateColumns)
                {
                    newColumn.IsVisible = column.Visible;
                }
                else
                {
                    // In this mode a ColumnProperty with width zero or less stays hidden even when
                    // it is marked Visible, although its grid column would have been 40 wide.
                    newColumn.IsVisible = column.Visible && column.Width > 0;

                }


                Columns.Add(newColumn);
            }

            // Auto width is switched on only after explicit widths are set. It is never switched
            // back off here.
            if (AutoGenerateColumns)
            {
                ColumnsAutoWidth = true;
            }

            App.Logger.Trace("Stop Grid::GenerateColumns");
        }

        public void SetSortAndGroupColumns()
        {
            // Runs only when the bound table has rows. Each grid column is looked up by its
            // mapping name.
            if (ItemsSource != null && ((ItemsSource as DataTable).Rows.Count > 0))
            {
                foreach (string columnKey in _navcolumns.Keys)
                {
                    ColumnProperty column = _navcolumns[columnKey];

                    GridColumn xpfcolumn = Columns[column.MappingName];


                    // A None direction leaves the column's existing sort order unchanged rather
                    // than clearing it.
                    if (column.SortDirection != ColumnSortDirection.None)
                    {
                        xpfcolumn.SortOrder = (column.SortDirection == ColumnSortDirection.Descending) ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
                    }

                    if (column.Grouped)
                    {
                        GroupBy(xpfcolumn);
                    }
                }


            }

        }

        /// <summary>
        /// Setting null and then the same object forces the grid to rebind. The second assignment
        /// also reapplies sort and grouping through the ItemsSource setter.
        /// </summary>
        public void Reload()
        {

            var di = ItemsSource;

            ItemsSource = null;

            ItemsSource = di;
        }

        /// <summary>
        /// Removes every built-in menu item for all menu types. Only the column header gets a
        /// replacement, shown as an action sheet on the owning page. The answer is matched against
        /// the literal option texts, so Cancel or dismissal falls through with no action.
        /// </summary>
        private async void WMDMDataGrid_PopupMenuCustomization(object sender, PopupMenuEventArgs e)
        {
            e.Menu.Items.Clear();

            if (e.MenuType == DevExpress.Mobile.DataGrid.GridPopupMenuType.ColumnHeader)
            {
                //generate a custom menu for the column chooser dialog box
                List<string> options = new List<string>();

                string title = "Options";

                options.Add("Clear Sorting");
                options.Add("Choose Columns");

                string answer = await _page.DisplayActionSheet(title, "Cancel", null, options.ToArray());
                if (answer != null)
                {
                    switch (answer)
                    {
                        case "Clear Sorting":
                            ClearSorting();

                            break;
                        case "Choose Columns":

                            ObservableCollection<ColumnChooserData> availablecolumns = GetAvailableColumns();

                            // Waits until the chooser page completes the shared
                            // TaskCompletionSource. Visibility is applied only on OK.
                            var dialogresult = await ShowAvailableColumnsDialog(availablecolumns);
                            if (dialogresult == DialogResult.OK)
                            {
                                UpdateVisibleColumns(availablecolumns);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Spreads any spare width across visible columns in proportion to their current width, and
        /// never shrinks them. Example: width 400 with visible columns of 100 and 200 leaves 100
        /// extra, giving 133.3 and 266.7. The new widths are also written back into NAVColumns.
        /// Then all columns are removed and re-added in the same order inside one Begin/EndUpdate
        /// pair.
        /// </summary>
        private void AutoSizeColumns()
        {
            App.Logger.Trace("Start Grid::AutoSizeColumns");

            Double avail = this.Width;
            Double sum = GetVisibleColumnWidth(true);

            Double extraSpace = avail - sum;

            if (extraSpace > 0)
            {
                BeginUpdate();

                List<GridColumn> collection1 = new List<GridColumn>();
                foreach (GridColumn column in Columns)
                {
                    if (column.IsVisible)
                    {
                        column.Width = column.Width + (extraSpace * (column.Width / sum));

                        //update the dictionary with the widths
                        if (NAVColumns.ContainsKey(column.FieldName))
                        {
                            NAVColumns[column.FieldName].Width = column.Width;
                        }
                    }

                    collection1.Add(column);
                }

                Columns.Clear();
                foreach (GridColumn col in collection1)
                {
                    Columns.Add(col);
                }


                EndUpdate();
            }

            App.Logger.Trace("Stop Grid::AutoSizeColumns");


        }

        /// <summary>
        /// With setMinimum, hidden columns below 40 are raised as well, even though only visible
        /// widths are added to the sum.
        /// </summary>
        private Double GetVisibleColumnWidth(bool setMinimum)
        {
            double sum = 0.0;
            foreach (GridColumn column in Columns)
            {
                if (setMinimum && column.Width < _minGridWidth)
                {
                    column.Width = _minGridWidth;
                }
                if (column.IsVisible)
                {
                    sum = sum + column.Width;
                }
            }

            return sum;
        }

        /// <summary>
        /// The chooser page receives the TaskCompletionSource and sets the result. The push itself
        /// is not awaited, so the returned task reflects the user's choice, not the navigation.
        /// </summary>
        private Task<DialogResult> ShowAvailableColumnsDialog(ObservableCollection<ColumnChooserData> columns)
        {
            var tcs = new TaskCompletionSource<DialogResult>();

            Navigation.PushModalAsync(new GridChooseColumnsPage(tcs, "Choose Columns", columns,false), ConfigManager.Instance.ShowPageAnimations);

            return tcs.Task;
        }

        /// <summary>
        /// A hidden column reports its width from NAVColumns rather than from the grid. Columns
        /// with an empty caption are left out, and Index counts only the listed entries.
        /// </summary>
        private ObservableCollection<ColumnChooserData> GetAvailableColumns()
        {
            App.Logger.Trace("Start Grid::GetAvailableColumns");
            ObservableCollection<ColumnChooserData> list = new ObservableCollection<ColumnChooserData>();

            int index = 0;
            foreach (GridColumn column in Columns)
            {
                double colWidth = 0.0;
                if (column.IsVisible)
                {
                    colWidth = column.Width;
                }
                else
                {
                    colWidth = _navcolumns[column.FieldName].Width;
                }

                if (column.Caption != "")
                {
                    list.Add(new ColumnChooserData() { Caption = column.Caption, Visible = column.IsVisible, Index = index, Location = ColumnChooserData.ColumnLocation.Grid, Width = colWidth });
                    index++;
                }
            }

            App.Logger.Trace("Stop Grid::GetAvailableColumns");

            return list;
        }

        /// <summary>
        /// Grid columns are matched to chooser entries by caption, taking the first match.
        /// Afterwards the grid holds only the matched columns, in the chooser list's order.
        /// </summary>
        private void UpdateVisibleColumns(ObservableCollection<ColumnChooserData> visibleColumns)
        {
            App.Logger.Trace("Start Grid::UpdateVisibleColumns");
            try
            {
                List<GridColumn> collection1 = new List<GridColumn>();
                foreach (ColumnChooserData visCol in visibleColumns)
                {
                    GridColumn column = Columns.FirstOrDefault(f => f.Caption.Equals(visCol.Caption));
                    if (column != null)
                    {
                        if (_navcolumns.ContainsKey(column.FieldName))
                        {
                            ColumnProperty navCol = _navcolumns[column.FieldName];
                            // A column switched on with zero width gets the 40 minimum so that it
                            // shows up.
                            if (visCol.Visible && visCol.Width <= 0)
                            {
                                visCol.Width = _minGridWidth;
                            }
                            navCol.Width = visCol.Width;
                            column.Width = navCol.Width;
                            navCol.Visible = visCol.Visible;
                        }

                        column.IsVisible = visCol.Visible;
                        collection1.Add(column);
                    }
                }

                Columns.Clear();
                foreach (GridColumn col in collection1)
                {
                    Columns.Add(col);
                }

                // Stretches the new layout to fill the control and persists it. Any failure is
                // shown as an error message instead of being thrown.
                AutoSizeColumns();
                SaveState();
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "UpdateVisibleColumns", e, true);
            }

            App.Logger.Trace("Stop Grid::UpdateVisibleColumns");
        }


        private void WMDMDataGrid_SelectionChanged(object sender, DevExpress.Mobile.DataGrid.RowEventArgs e)
        {
            var rowData = GetRow(e.RowHandle) as DevExpress.Mobile.DataGrid.IRowData;
            if (rowData != null)
            {
                OnRowSelected(rowData.DataObject as DataRow);
            }
        }

        /// <summary>
        /// Returns null when no row is selected (negative handle) or the row object is not a
        /// DataRow.
        /// </summary>
        public DataRow GetSelectedRow()
        {
            DataRow row = null;

            if (SelectedRowHandle >= 0)
            {
                var currentrow = (GetRow(SelectedRowHandle) as DevExpress.Mobile.DataGrid.IRowData);

                if (currentrow != null && currentrow.DataObject != null)
                {
                    row = currentrow.DataObject as DataRow;
                }
            }

            return row;
        }

        public void SelectFirstRow()
        {
            SelectRow(0);
        }

        public void SelectLastRow()
        {
            if (ItemsSource != null)
            {
                SelectRow((ItemsSource as DataTable).Rows.Count - 1);
            }
        }

        /// <summary>
        /// Moves only when a row is already selected and the target lies inside the table; there is
        /// no wrapping. With 5 rows and row 4 selected, +1 gives 5, which is out of range, so
        /// nothing happens.
        /// </summary>
        public void Scroll(int offset)
        {

            if (ItemsSource != null) //we have items to select
            {
                if ((ItemsSource as DataTable).Rows.Count > 0)
                {
                    if (SelectedRowHandle != -1)  //a row currently selected
                    {
                        int newselectedrow = SelectedRowHandle + offset;

                        if ((newselectedrow >= 0) && (newselectedrow < (ItemsSource as DataTable).Rows.Count))
                        {
                            SelectRow(newselectedrow);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The table row position is used directly as the grid row handle. Out-of-range indices, or
        /// an empty table, are ignored.
        /// </summary>
        public void SelectRow(int index)
        {
            App.Logger.Trace("Start Grid::SelectRow");
            if (ItemsSource != null)
            {
                int count = (ItemsSource as DataTable).Rows.Count;
                if (index >= 0 && count > 0 && index < count)
                {
                    SelectedRowHandle = index;
                    ScrollToRow(index);
                    OnRowSelected(GetSelectedRow());
                }
            }
            App.Logger.Trace("Stop Grid::SelectRow");
        }

        /// <summary>
        /// Unlike SelectRow, the handle is not range-checked.
        /// </summary>
        public void SelectRowByHandle(int handle)
        {
            App.Logger.Trace("Start Grid::SelectRowByHandle");
            if (ItemsSource != null)
            {
                SelectedRowHandle = handle;
                ScrollToRow(handle);
                OnRowSelected(GetSelectedRow());
            }

            App.Logger.Trace("Stop Grid::SelectRowByHandle");

        }

        private void KeyManager_UpPressed(object sender)
        {
            if (RespondToUpDpwn)
            {
                Scroll(-1);
            }
        }

        private void KeyManager_DownPressed(object sender)
        {
            if (RespondToUpDpwn)
            {
                Scroll(1);
            }
        }


        /// <summary>
        /// Virtual, so derived grids can react to selection before or instead of raising
        /// RowSelected.
        /// </summary>
        protected virtual void OnRowSelected(DataRow row)
        {
            RowSelected?.Invoke(this, row);
        }

        /// <summary>
        /// Columns are set before data so that the sort and grouping applied in the ItemsSource
        /// setter find their columns. A 1 ms await lets the selection of the first row run in a
        /// later continuation. On error the message is shown and false is returned.
        /// </summary>
        public async Task<bool> LoadDataSetAsync(Dictionary<string, ColumnProperty> columns, DataTable dataset)
        {
            try
            {
                App.Logger.Trace("Start Grid::LoadDataSetAsync");

                NAVColumns = columns;

                ItemsSource = dataset;

                await Task.Delay(1);

                SelectFirstRow();

                App.Logger.Trace("Stop Grid::LoadDataSetAsync");
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "LoadDataSetAsync", e, true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when no row is selected or the column is not in the table.
        /// </summary>
        public string GetSelectedColumnValueAsString(string columnMappingName)
        {
            string val = "";

            DataRow row = GetSelectedRow();

            if (row != null && row.Table.Columns.Contains(columnMappingName))
            {
                val = row[columnMappingName].ToString();
            }

            return val;
        }

        public bool IsLineSelected()
        {
            return GetSelectedRow() != null;
        }

        /// <summary>
        /// Keys are ColumnProperty.Name rather than the table column name, and lookups ignore case.
        /// Table columns missing from NAVColumns are skipped. Boolean fields are converted through
        /// CommonFunctions.GetBool.
        /// </summary>
        public Dictionary<string, object> GetSelectedLineContext()
        {
            Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase); //we replace the account each time so this must be ignore case

            DataRow row = GetSelectedRow();
            if (row != null)
            {
                foreach (DataColumn column in row.Table.Columns)
                {
                    if (NAVColumns.ContainsKey(column.ColumnName))
                    {
                        ColumnProperty prop = NAVColumns[column.ColumnName];

                        if (prop.DataType == FieldDataType.Boolean)
                        {
                            values[prop.Name] = CommonFunctions.GetBool(row[column.ColumnName]);
                        }
                        else
                        {
                            values[prop.Name] = row[column.ColumnName];
                        }
                    }
                }
            }

            return values;
        }

        /// <summary>
        /// After any filter change, selection returns to the first row.
        /// </summary>
        public void SetFilter(string filterString)
        {
            if (String.IsNullOrEmpty(filterString))
            {
                ClearFilter();
            }
            else
            {
                FilterString = filterString;
            }

            SelectFirstRow();
        }


        /// <summary>
        /// Searches the unfiltered table by position and compares case-insensitively in the current
        /// culture. The first matching row position is passed to SelectRow.
        /// </summary>
        public async Task<bool> FindAnyLine(string columnToFind, string searchValue)
        {
            DataRowCollection rows = (ItemsSource as DataTable).Rows;

            for (int i = 0; i < rows.Count; i++)
            {
                DataRow row = rows[i];

                if (((string)row[columnToFind]).Equals(searchValue, StringComparison.CurrentCultureIgnoreCase))
                {
                    SelectRow(i);
                    return await Task.FromResult(true);
                }
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// For each incoming row, the value in the line-number column is looked up with
        /// FindRowByValue; int.MinValue counts as not found. A found row receives every incoming
        /// column through SetCellValue. Otherwise a new row is added, the grid is refreshed, and
        /// the row is located again. The selection ends on the last row handled, so if row one
        /// updates handle 3 and row two is appended, the appended row is selected.
        /// </summary>
        public void UpdateDataSetAsync(DataTable updatedRows, string lineNumberMappingName)
        {
            App.Logger.Trace("Start Grid::UpdateDataSetAsync");
            int updatedindex = int.MinValue;

            for (int r = 0; r < updatedRows.Rows.Count; r++)
            {
                Boolean updated = false;
                DataRow rowToUpdate = updatedRows.Rows[r];

                //search the source for the row to update

                updatedindex = FindRowByValue(lineNumberMappingName, rowToUpdate[lineNumberMappingName]);

                if (updatedindex != int.MinValue)
                {
                    foreach (DataColumn column in rowToUpdate.Table.Columns)
                    {
                        SetCellValue(updatedindex, column.ColumnName, rowToUpdate[column.ColumnName]);
                    }

                    updated = true;
                }

                if (!updated)
                {
                    DataRow new_row = (ItemsSource as DataTable).NewRow();
                    foreach (DataColumn column in rowToUpdate.Table.Columns)
                    {
                        new_row[column.ColumnName] = rowToUpdate[column.ColumnName];
                    }

                    (ItemsSource as DataTable).Rows.Add(new_row);

                    RefreshData();

                    updatedindex = FindRowByValue(lineNumberMappingName, new_row[lineNumberMappingName]);
                }
            }

            if (updatedindex != int.MinValue)
            {
                SelectRow(updatedindex);
            }

            App.Logger.Trace("Stop Grid::UpdateDataSetAsync");

        }
        #endregion

        /// <summary>
        /// Handler signature for RowSelected. The row is null when the selection does not resolve
        /// to a DataRow.
        /// </summary>
        public delegate void RowSelectedEventHandler(object sender, DataRow row);

        public event RowSelectedEventHandler RowSelected;
    }
}
