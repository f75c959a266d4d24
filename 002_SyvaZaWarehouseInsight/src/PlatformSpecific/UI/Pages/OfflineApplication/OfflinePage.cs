/*
 * Lists the stored entries of one offline application in a data grid backed by an in-memory
 * DataTable, whose columns are built from the header's field list. Entries are loaded from file
 * the first time the page appears. The menu page calls AddEntry, ModifyEntry, DeleteEntry,
 * SendEntries and ClosePage; each of these works on the same table and then refreshes the grid.
 * Closing may send entries first, then writes the table back to file, saves the grid state and
 * pops the page. The header's AutoSend and AutoClose settings decide when sending and closing
 * happen automatically.
 */
using DevExpress.Mobile.DataGrid;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.OfflineApplication
{
    public class OfflinePage : ContentPage
    {
        /// <summary>
        /// Guards OnAppearing so entries are loaded once, and not again each time the page
        /// reappears after navigation.
        /// </summary>
        bool Loaded { get; set; }

        protected WMDMDataGrid _dataGrid;
        protected OfflineApplicationHeader _header;
        protected OfflinePageMasterDetail _masterDetailPage;
        /// <summary>
        /// Holds the rows shown in the grid. It is filled on load, edited in place by the entry
        /// methods, and is the table that gets saved and sent.
        /// </summary>
        DataTable dataset = new DataTable();

        public OfflinePage(OfflineApplicationHeader app, string title, OfflinePageMasterDetail masterDetailPage)
        {
            _header = app;
            _masterDetailPage = masterDetailPage;
            Title = title;

            InitGrid();
            Content = _dataGrid;

            Loaded = false;
        }

        protected async override void OnAppearing()
        {
            if (!Loaded)
            {
                Loaded = true;
                await PopulateEntries();
            }
        }

        /// <summary>
        /// Returning true stops the default back handling. The page is instead closed through
        /// ClosePage on the main thread, so saving and any sending happen before it is popped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ClosePage();
                return;
            });
            return true;
        }

        #region GridAndLines

        private void InitGrid()
        {
            _dataGrid = new WMDMDataGrid(Title, UserManager.CombinedUserId, _masterDetailPage);
            _dataGrid.IsVisible = true;
            _dataGrid.RowDoubleTap += _dataGrid_RowDoubleTap;

            // Column names are keys compared without regard to case, so two fields whose names
            // differ only by case make Dictionary.Add throw.
            Dictionary<string, ColumnProperty> rootColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
            int index = 1;
            foreach (var field in _header.Fields)
            {
                AddColumn(rootColumns, field.FieldName, field.Caption, field.DataType, index, true);
            }

            _dataGrid.NAVColumns = rootColumns;
        }

        private async void _dataGrid_RowDoubleTap(object sender, RowDoubleTapEventArgs e)
        {
            e.Handled = true;
            await ModifyEntry();
        }

        /// <summary>
        /// Registers each field twice: once as a grid column description under its name, and once
        /// as a typed DataColumn of the same name in the table that feeds the grid.
        /// </summary>
        private void AddColumn(Dictionary<string, Portable.ColumnProperty> lineColumns, string columnName, string columnCaption, FieldDataType columnType, int columnIndex, bool columnVisible)
        {
            lineColumns.Add(columnName, new Portable.ColumnProperty()
            {
                Name = columnName,
                MappingName = columnName,
                Caption = columnCaption,
                Visible = columnVisible,
                ShowCaption = true,
                DataType = columnType,
                Width = 100.0,
                Index = columnIndex,
                GridIndex = -1,
                Grouped = false,
                SortDirection = ColumnSortDirection.None,

            });

            DataColumn col = new DataColumn(columnName);

            // Dates and options are stored as text. Any FieldDataType not listed here leaves the
            // DataColumn at its default type, which is string.
            switch (columnType)
            {
                case FieldDataType.Boolean:
                    col.DataType = typeof(Boolean);
                    break;
                case FieldDataType.String:
                    col.DataType = typeof(String);
                    break;
                case FieldDataType.Integer:
                    col.DataType = typeof(Int32);
                    break;
                case FieldDataType.Decimal:
                    col.DataType = typeof(Double);
                    break;
                case FieldDataType.Date:
                    col.DataType = typeof(String);
                    break;
                case FieldDataType.Option:
                    col.DataType = typeof(String);
                    break;
            }

            col.Caption = columnCaption;
            dataset.Columns.Add(col);
        }
        #endregion

        private async Task PopulateEntries()
        {
            await OfflineApplicationManager.Instance.GetEntriesAsync(FileManager.Instance, _header.Code, UserManager.CombinedUserId, dataset);
            _dataGrid.ItemsSource = dataset;
            // The short wait gives the grid time to take the new source before the first row is
            // selected.
            await Task.Delay(100);
            _dataGrid.SelectFirstRow();
        }

        public async Task ClosePage()
        {
            // With AutoSend, entries are sent before saving. allowClose is false here so
            // SendEntries cannot call ClosePage again, and a zero event ID skips the send without
            // a message.
            if(_header.AutoSend)
            {
                await SendEntries(false, false);
            }
            await OfflineApplicationManager.Instance.SaveFileEntriesDataAsync(FileManager.Instance, _header.Code, UserManager.CombinedUserId, dataset);

            _dataGrid.SaveState();

            await Application.Current.MainPage.Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
        }

        public async Task AddEntry()
        {
            DataRow lastRow = null;
            // The last row is passed to the prompt manager; when the table is empty it receives
            // null.
            if (dataset.Rows.Count > 0)
                lastRow = dataset.Rows[dataset.Rows.Count-1];

            await OfflineApplicationPromptManager.PromptForEntry(_header, lastRow, dataset);
            _dataGrid.RefreshData();
            _dataGrid.SelectLastRow();

            // With AutoClose set to AfterEntry, each add ends by closing the page, which also
            // saves the table.
            if (_header.AutoClose == OfflineApplicationHeader.AutoCloseOption.AfterEntry)
            {
                await ClosePage();
            }
        }

        public async Task ModifyEntry()
        {
            DataRow row = _dataGrid.GetSelectedRow();
            if(row != null)
            {

                // The grid is refreshed only when the prompt reports that the row was changed.
                if (await OfflineApplicationPromptManager.ModifyEntry(_header, row))
                {
                    _dataGrid.RefreshData();
                }
            }
        }

        public async Task DeleteEntry()
        {
            DataRow row = _dataGrid.GetSelectedRow();
            if(row != null)
            {
                var confirmResult = await ConfirmDialog.ShowConfirmDialog(Navigation, TranslationManager.Instance.GetTranslation("dialog_confirm_title"), TranslationManager.Instance.GetTranslation("dialog_delete_line"));
                if(confirmResult == DialogResult.Yes)
                {
                    // The row is removed only from the in-memory table; the file changes when
                    // ClosePage saves.
                    dataset.Rows.Remove(row);
                    _dataGrid.RefreshData();
                    _dataGrid.SelectLastRow();
                }
            }
        }

        public async Task SendEntries(bool allowClose, bool checkEventID)
        {
            try
            {
                // With checkEventID set, a zero event ID shows an error but sends nothing, because
                // the next check also needs a non-zero ID. The AfterSend close can still run.
                if (_header.EventID == 0 & checkEventID)
                {
                    await Messages.ShowError(null, TranslationManager.Instance.GetTranslation("err_missing_offline_event_id"));
                }

                if (_header.EventID != 0)
                {
                    await OfflineApplicationManager.Instance.SendEntries(FileManager.Instance, UserManager.CombinedUserId, _header, dataset);
                    // Sent rows are cleared from the table, so the next save writes no rows unless
                    // new entries are added.
                    dataset.Rows.Clear();
                }

                if (_header.AutoClose == OfflineApplicationHeader.AutoCloseOption.AfterSend & allowClose)
                {
                    await ClosePage();
                }
            }
            catch (Exception e)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "SendEntries", e, true);
            }
        }
    }
}
