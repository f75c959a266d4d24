// Stand-in for DevExpress.Mobile.DataGrid.GridControl (the old DevExpress Xamarin.Forms data grid).
// A plain Xamarin.Forms View that is not rendered: it holds its columns and shows the rows of a
// DataTable ItemsSource through a live DataView, which does the sorting (column SortOrder, grouped
// columns first) and the filtering (FilterString as a DataView RowFilter; the project's filters,
// e.g. "([a] + [b]) < [c]", are valid RowFilter expressions). Row handles are indexes into that view.
// The host drives it through VisibleRowCount, GetDisplayText, TapRow, DoubleTapRow and
// LongPressColumnHeader.
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using DevExpress.Data;
using DevExpress.Mobile.Core;
using Xamarin.Forms;

namespace DevExpress.Mobile.DataGrid
{
    public class GridControl : View
    {
        const int InvalidRowHandle = int.MinValue;

        object _itemsSource;
        DataView _view;
        string _filterString = "";
        int _selectedRowHandle = -1;
        int _updateLevel;

        public GridControl()
        {
            Columns = new GridColumnCollection(this);
        }

        public GridColumnCollection Columns { get; }

        public bool ColumnsAutoWidth { get; set; }
        public bool AllowGroup { get; set; }
        public bool AllowResizeColumns { get; set; }
        public bool AllowSort { get; set; } = true;
        public bool IsColumnChooserEnabled { get; set; }
        public bool AllowDeleteRows { get; set; }
        public bool AllowEditRows { get; set; }
        public bool AllowHorizontalScrollingVirtualization { get; set; }
        public int RowHeight { get; set; }
        public int ColumnHeadersHeight { get; set; }
        public VisibilityState FilterPanelVisibility { get; set; }
        public AutoGenerateColumnsMode AutoGenerateColumnsMode { get; set; }

        public event EventHandler<RowEventArgs> SelectionChanged;
        public event EventHandler<PopupMenuEventArgs> PopupMenuCustomization;
        public event EventHandler<RowDoubleTapEventArgs> RowDoubleTap;
        public event EventHandler<GridColumnDataEventArgs> CustomUnboundColumnData;
        public event Action<CustomizeCellDisplayTextEventArgs> CustomizeCellDisplayText;

        /// <summary>
        /// A DataTable; any other source shows no rows. Setting it drops the selection and, as
        /// AutoGenerateColumnsMode says, adds a column for each table field that has none.
        /// </summary>
        public object ItemsSource
        {
            get
            {
                return _itemsSource;
            }
            // Other collections, such as lists of objects, give no rows and no generated columns
            // in this stub, whereas the DevExpress grid also shows their items.
            set
            {
                _itemsSource = value;
                _selectedRowHandle = -1;
                DataTable table = value as DataTable;
                _view = table == null ? null : new DataView(table);
                if (table != null)
                {
                    GenerateColumns(table);
                }
                ApplyView();
            }
        }

        public string FilterString
        {
            get
            {
                return _filterString;
            }
            set
            {
                _filterString = value ?? "";
                ApplyView();
            }
        }

        /// <summary>
        /// Setting a different handle raises SelectionChanged.
        /// </summary>
        public int SelectedRowHandle
        {
            get
            {
                return _selectedRowHandle;
            }
            set
            {
                if (_selectedRowHandle != value)
                {
                    _selectedRowHandle = value;
                    SelectionChanged?.Invoke(this, new RowEventArgs(value));
                }
            }
        }

        public void ClearFilter()
        {
            FilterString = "";
        }

        public void ClearSorting()
        {
            BeginUpdate();
            foreach (GridColumn column in Columns)
            {
                column.SortOrder = ColumnSortOrder.None;
            }
            EndUpdate();
        }

        public void GroupBy(GridColumn column)
        {
            column.IsGrouped = true;
            column.SortIndex = GridColumn.NextSortIndex();
            ApplyView();
        }

        public void BeginUpdate()
        {
            _updateLevel++;
        }

        public void EndUpdate()
        {
            if (_updateLevel > 0)
            {
                _updateLevel--;
            }
            ApplyView();
        }

        public void RefreshData()
        {
            ApplyView();
        }

        /// <summary>
        /// This does nothing in this stub, since no rows are drawn; the DevExpress grid scrolls its
        /// view until that row is visible.
        /// </summary>
        public void ScrollToRow(int rowHandle)
        {
        }

        public IRowData GetRow(int rowHandle)
        {
            DataRow row = RowAt(rowHandle);
            return row == null ? null : new RowData(this, rowHandle, row);
        }

        /// <summary>
        /// The handle of the table row at sourceIndex, or int.MinValue when the filter hides it.
        /// </summary>
        public int GetRowHandle(int sourceIndex)
        {
            DataTable table = _itemsSource as DataTable;
            if (_view != null && sourceIndex >= 0 && sourceIndex < table.Rows.Count)
            {
                DataRow row = table.Rows[sourceIndex];
                for (int i = 0; i < _view.Count; i++)
                {
                    if (_view[i].Row == row)
                    {
                        return i;
                    }
                }
            }
            return InvalidRowHandle;
        }

        /// <summary>
        /// The first visible row whose cell equals value, or int.MinValue.
        /// </summary>
        public int FindRowByValue(string fieldName, object value)
        {
            for (int i = 0; i < VisibleRowCount; i++)
            {
                if (Equals(GetCellValue(i, fieldName), value))
                {
                    return i;
                }
            }
            return InvalidRowHandle;
        }

        /// <summary>
        /// Writes the DataRow cell, or for an unbound column hands the value to
        /// CustomUnboundColumnData with IsGetData false.
        /// </summary>
        public void SetCellValue(int rowHandle, string fieldName, object value)
        {
            DataRow row = RowAt(rowHandle);
            if (row == null)
            {
                return;
            }

            GridColumn column = Columns[fieldName];
            if (column != null && column.UnboundType != UnboundColumnType.Bound)
            {
                CustomUnboundColumnData?.Invoke(this, new GridColumnDataEventArgs(column, new RowData(this, rowHandle, row), false, value));
            }
            else
            {
                row[fieldName] = value ?? DBNull.Value;
            }
        }

        #region Host side

        public int VisibleRowCount
        {
            get
            {
                return _view == null ? 0 : _view.Count;
            }
        }

        /// <summary>
        /// The cell text as shown: the value formatted with the column's DisplayFormat (a .NET
        /// format string, or a composite one such as "{0:N2}"), then passed through
        /// CustomizeCellDisplayText.
        /// </summary>
        public string GetDisplayText(int rowHandle, string fieldName)
        {
            object value = GetCellValue(rowHandle, fieldName);
            GridColumn column = Columns[fieldName];
            string format = column == null ? null : column.DisplayFormat;
            string text;

            if (value == null || value == DBNull.Value)
            {
                text = "";
            }
            else if (string.IsNullOrEmpty(format))
            {
                text = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else if (format.Contains("{0"))
            {
                text = string.Format(CultureInfo.CurrentCulture, format, value);
            }
            else if (value is IFormattable)
            {
                text = ((IFormattable)value).ToString(format, CultureInfo.CurrentCulture);
            }
            else
            {
                text = value.ToString();
            }

            var e = new CustomizeCellDisplayTextEventArgs(text);
            CustomizeCellDisplayText?.Invoke(e);
            return e.DisplayText;
        }

        public void TapRow(int rowHandle)
        {
            SelectedRowHandle = rowHandle;
        }

        public void DoubleTapRow(int rowHandle)
        {
            SelectedRowHandle = rowHandle;
            RowDoubleTap?.Invoke(this, new RowDoubleTapEventArgs(rowHandle));
        }

        public void LongPressColumnHeader()
        {
            PopupMenuCustomization?.Invoke(this, new PopupMenuEventArgs(GridPopupMenuType.ColumnHeader, new GridPopupMenu()));
        }

        #endregion

        /// <summary>
        /// A bound cell comes from the DataRow; an unbound one is asked of CustomUnboundColumnData.
        /// </summary>
        internal object GetCellValue(int rowHandle, string fieldName)
        {
            DataRow row = RowAt(rowHandle);
            if (row == null)
            {
                return null;
            }

            GridColumn column = Columns[fieldName];
            if (column != null && column.UnboundType != UnboundColumnType.Bound)
            {
                var e = new GridColumnDataEventArgs(column, new RowData(this, rowHandle, row), true, null);
                CustomUnboundColumnData?.Invoke(this, e);
                return e.Value;
            }

            return row.Table.Columns.Contains(fieldName) ? row[fieldName] : null;
        }

        internal void ApplyView()
        {
            if (_view == null || _updateLevel > 0)
            {
                return;
            }

            DataColumnCollection tableColumns = _view.Table.Columns;
            var sortParts = Columns
                .Where(c => (c.IsGrouped || c.SortOrder != ColumnSortOrder.None) && c.FieldName != null && tableColumns.Contains(c.FieldName))
                .OrderBy(c => c.IsGrouped ? 0 : 1)
                .ThenBy(c => c.SortIndex)
                .Select(c => "[" + c.FieldName.Replace("]", "\\]") + "]" + (c.SortOrder == ColumnSortOrder.Descending ? " DESC" : " ASC"));

            _view.RowFilter = _filterString;
            _view.Sort = string.Join(", ", sortParts);
        }

        DataRow RowAt(int rowHandle)
        {
            if (_view == null || rowHandle < 0 || rowHandle >= _view.Count)
            {
                return null;
            }
            return _view[rowHandle].Row;
        }

        void GenerateColumns(DataTable table)
        {
            if (AutoGenerateColumnsMode == AutoGenerateColumnsMode.Auto && Columns.Count > 0)
            {
                return;
            }

            foreach (DataColumn dataColumn in table.Columns)
            {
                if (Columns[dataColumn.ColumnName] != null)
                {
                    continue;
                }

                GridColumn column;
                TypeCode code = Type.GetTypeCode(dataColumn.DataType);
                if (code == TypeCode.Boolean)
                {
                    column = new SwitchColumn();
                }
                else if (code == TypeCode.DateTime)
                {
                    column = new DateColumn();
                }
                else if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                {
                    column = new NumberColumn();
                }
                else
                {
                    column = new TextColumn();
                }
                column.FieldName = dataColumn.ColumnName;
                column.Caption = dataColumn.Caption;
                Columns.Add(column);
            }
        }
    }
}
