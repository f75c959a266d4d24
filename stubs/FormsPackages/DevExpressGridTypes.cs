// Stand-in for the rest of the old DevExpress Xamarin.Forms data grid (DevExpress.Mobile.DataGrid):
// its column classes and column collection, event arguments, IRowData, popup menu, enums, theme
// (DevExpress.Mobile.DataGrid.Theme), and the DevExpress.Data and DevExpress.Mobile.Core enums it
// uses; plus the vendor namespaces the project names only in using lines.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using DevExpress.Data;
using Xamarin.Forms;

namespace DevExpress.Data
{
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }

    /// <summary>
    /// Bound columns read the data source; any other value makes the column unbound.
    /// </summary>
    public enum UnboundColumnType
    {
        Bound,
        Decimal
    }
}

namespace DevExpress.Mobile.Core
{
    public enum VisibilityState
    {
        Default,
        Never
    }
}

namespace DevExpress.Mobile.DataGrid
{
    /// <summary>
    /// Auto adds columns for the source's fields only when the grid has none; AddNewColumns adds
    /// a column for each field that has none.
    /// </summary>
    public enum AutoGenerateColumnsMode
    {
        Auto,
        AddNewColumns
    }

    public enum ColumnContentAlignment
    {
        Default
    }

    public enum GridPopupMenuType
    {
        ColumnHeader
    }

    public class GridColumn
    {
        static int _sortCounter;

        string _caption;
        ColumnSortOrder _sortOrder;

        public string FieldName { get; set; }
        public double Width { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsGrouped { get; internal set; }
        public string DisplayFormat { get; set; }
        public UnboundColumnType UnboundType { get; set; }

        public string Caption
        {
            get
            {
                return _caption ?? FieldName;
            }
            set
            {
                _caption = value;
            }
        }

        /// <summary>
        /// Columns sort in the order their SortOrder was set.
        /// </summary>
        public ColumnSortOrder SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set
            {
                _sortOrder = value;
                SortIndex = NextSortIndex();
                Owner?.ApplyView();
            }
        }

        internal int SortIndex { get; set; }
        internal GridControl Owner { get; set; }

        internal static int NextSortIndex()
        {
            return ++_sortCounter;
        }
    }

    public class TextColumn : GridColumn
    {
        public ColumnContentAlignment ContentAlignment { get; set; }
    }

    public class NumberColumn : GridColumn
    {
    }

    public class DateColumn : GridColumn
    {
    }

    public class SwitchColumn : GridColumn
    {
    }

    public class GridColumnCollection : Collection<GridColumn>
    {
        readonly GridControl _owner;

        internal GridColumnCollection(GridControl owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// The column with that FieldName, or null.
        /// </summary>
        public GridColumn this[string fieldName]
        {
            get
            {
                return this.FirstOrDefault(c => c.FieldName == fieldName);
            }
        }

        protected override void InsertItem(int index, GridColumn item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
            _owner.ApplyView();
        }
    }

    public interface IRowData
    {
        object DataObject { get; }
        object GetFieldValue(string fieldName);
    }

    class RowData : IRowData
    {
        readonly GridControl _grid;
        readonly int _rowHandle;

        public RowData(GridControl grid, int rowHandle, DataRow row)
        {
            _grid = grid;
            _rowHandle = rowHandle;
            DataObject = row;
        }

        public object DataObject { get; }

        public object GetFieldValue(string fieldName)
        {
            return _grid.GetCellValue(_rowHandle, fieldName);
        }
    }

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; }
    }

    public class RowDoubleTapEventArgs : RowEventArgs
    {
        public RowDoubleTapEventArgs(int rowHandle) : base(rowHandle)
        {
        }

        public bool Handled { get; set; }
    }

    /// <summary>
    /// IsGetData true: the grid asks for the unbound cell's Value. False: Value is to be stored.
    /// </summary>
    public class GridColumnDataEventArgs : EventArgs
    {
        public GridColumnDataEventArgs(GridColumn column, IRowData rowData, bool isGetData, object value)
        {
            Column = column;
            RowData = rowData;
            IsGetData = isGetData;
            Value = value;
        }

        public GridColumn Column { get; }
        public IRowData RowData { get; }
        public bool IsGetData { get; }
        public object Value { get; set; }
    }

    public class CustomizeCellDisplayTextEventArgs : EventArgs
    {
        public CustomizeCellDisplayTextEventArgs(string displayText)
        {
            DisplayText = displayText;
        }

        public string DisplayText { get; set; }
    }

    public class GridPopupMenu
    {
        public List<string> Items { get; } = new List<string>();
    }

    public class PopupMenuEventArgs : EventArgs
    {
        public PopupMenuEventArgs(GridPopupMenuType menuType, GridPopupMenu menu)
        {
            MenuType = menuType;
            Menu = menu;
        }

        public GridPopupMenuType MenuType { get; }
        public GridPopupMenu Menu { get; }
    }

    public class ThemeFontAttributes
    {
        public ThemeFontAttributes(string fontFamily, double fontSize, FontAttributes fontAttributes, Color textColor)
        {
            FontFamily = fontFamily;
            FontSize = fontSize;
            FontAttributes = fontAttributes;
            TextColor = textColor;
        }

        public string FontFamily { get; }
        public double FontSize { get; }
        public FontAttributes FontAttributes { get; }
        public Color TextColor { get; }
    }
}

namespace DevExpress.Mobile.DataGrid.Theme
{
    /// <summary>
    /// Holds the app-wide grid look; nothing is drawn.
    /// </summary>
    public static class ThemeManager
    {
        public static string ThemeName { get; set; }
        public static GridTheme Theme { get; } = new GridTheme();
    }

    public class GridTheme
    {
        public CellCustomizer CellCustomizer { get; } = new CellCustomizer();
        public HeaderCustomizer HeaderCustomizer { get; } = new HeaderCustomizer();
    }

    public class CellCustomizer
    {
        public Color BackgroundColor { get; set; }
        public Color HighlightColor { get; set; }
        public Color SelectionColor { get; set; }
        public DevExpress.Mobile.DataGrid.ThemeFontAttributes Font { get; set; }
    }

    public class HeaderCustomizer
    {
        public Color BackgroundColor { get; set; }
        public DevExpress.Mobile.DataGrid.ThemeFontAttributes Font { get; set; }
    }
}

// Vendor namespaces that the project only names in using lines.
namespace DevExpress.Mobile.DataGrid.Columns
{
    static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.Mobile.DataGrid.Export
{
    static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.MobileDataGrid
{
    static class NamespacePlaceholder
    {
    }
}

namespace DevExpress.XamarinForms.Core.Native
{
    static class NamespacePlaceholder
    {
    }
}
