/*
 * Shows a modal page that loads rows from a NAV request into a data grid and lets the user pick
 * one row. The outcome goes back through a TaskCompletionSource that ShowChooseTableDialog creates
 * and returns. The grid is built and filled on the first OnAppearing only, and its state is saved
 * each time the page disappears. OK, Cancel and the back button share the _closing flag, so only
 * the first of them pops the page and completes the task. OK returns the selected row's columns as
 * strings; the other two return Cancel with no data.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Threading.Tasks;

    using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

    using SyvaZa.WarehouseInsight.Portable;
    using SyvaZa.WarehouseInsight.Portable.Enums;

    using Xamarin.Forms;

    public class ChooseTableDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Created in InitGrid on the first appearance, so it is null until then; OnDisappearing
        /// and BtnOk_Clicked check for that.
        /// </summary>
        public WMDMDataGrid _Grid;
        /// <summary>
        /// Supplied by ShowChooseTableDialog and completed once, by whichever close path first sets
        /// _closing.
        /// </summary>
        private TaskCompletionSource<TableLookupDialogResult> _tcs;
        /// <summary>
        /// Set by the first close path so later taps or back presses return early; calling
        /// SetResult on an already completed source would throw.
        /// </summary>
        private bool _closing;
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ChooseTableDialog"/> class.
        /// </summary>
        public ChooseTableDialog(TaskCompletionSource<TableLookupDialogResult> tcs, string title, string prompt, int eventID, Dictionary<string, object> context, string workflowname) : base(false)
        {
            // Loaded stays false until the grid has been filled, so OnAppearing fetches data only
            // on the first appearance.
            this.Loaded = false;

            this._tcs = tcs;
            this.EventID = eventID;
            this.Context = context;
            this.WorkflowName = workflowname;
            this._lblTitle.Text = title;
            this.PromptText = prompt;

            this._OkCancelBar.KeyboardButton.IsVisible = false;
            // OK is enabled only by _Grid_RowSelected when a row is selected, so it cannot be
            // pressed before data has loaded.
            this._OkCancelBar.OKButton.IsEnabled = false;
        }
        #endregion

        #region events

        protected override async void OnAppearing()
        {
            // Handlers are attached on every appearance and detached in OnDisappearing, so each is
            // attached only once while the page is showing.
            this.OnBackPressed += this.ChooseTableDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked += this.BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked += this.BtnCancel_Clicked;

            // The page can appear more than once, for example after another modal page on top of
            // it closes; the NAV request and grid build run only the first time.
            if (!this.Loaded)
            {
                await this.InitGrid(this.Context, this.WorkflowName);
                this.Loaded = true;
            }

            base.OnAppearing();
        }

        private async Task InitGrid(Dictionary<string, object> context, string workflowname)
        {
            try
            {
                // The grid's key joins the workflow name and the dialog title (workflow "Pick" and
                // title "Bin" give "Pick_Bin") and adds the user id, so each lookup keeps its own
                // saved state. Columns are generated from the DataTable.
                this._Grid = new WMDMDataGrid($"{workflowname}_{this._lblTitle.Text}", UserManager.CombinedUserId, this) { IsVisible = true, AutoGenerateColumns = true };
                this._Grid.RowDoubleTap += this._Grid_RowDoubleTap;
                this._Grid.RowSelected += this._Grid_RowSelected;

                this._frmContent.Content = this._Grid;

                Dictionary<string, ColumnProperty> dataTableColumnDict = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
                DataTable dataTable = new DataTable();

                // EventID 0 selects the generic table lookup, whose rows sit under "list". Any
                // other id is sent as given, and its rows are read from "line". ParseDataSet also
                // fills dataTableColumnDict with the column properties the grid uses.
                if (this.EventID == 0)
                {
                    string response = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_genericTableLookup, context);
                    CommonFunctions.CheckError(response, true);
                    dataTable = DataUtils.ParseDataSet(response, "list", ref dataTableColumnDict);
                }
                else
                {
                    string response = await NAVConnectionManagement.Instance.GetResponseFromNAV(this.EventID, context);
                    CommonFunctions.CheckError(response, true);
                    dataTable = DataUtils.ParseDataSet(response, "line", ref dataTableColumnDict);
                }

                // NAVColumns must be set before _Grid_RowSelected will enable OK; it stays null if
                // the request fails.
                this._Grid.NAVColumns = dataTableColumnDict;
                this._Grid.ItemsSource = dataTable;
                this._Grid.SelectFirstRow();
            }
            catch (Exception ex)
            {
                // A failure in the request, the error check or parsing is shown to the user and
                // leaves the grid without rows, so OK stays disabled.
                WMDMExceptionHandle.ShowErrorMessage(null, "InitGrid", ex, true);
            }
        }

        private void _Grid_RowSelected(object sender, DataRow row)
        {
            if (row == null || this._Grid.NAVColumns == null)
            {
                this._OkCancelBar.OKButton.IsEnabled = false;
            }
            else
            {
                this._OkCancelBar.OKButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Only marks the double tap handled; a double tap neither chooses the row nor closes the
        /// dialog.
        /// </summary>
        private void _Grid_RowDoubleTap(object sender, DevExpress.Mobile.DataGrid.RowDoubleTapEventArgs e)
        {
            e.Handled = true;
        }

        protected override void OnDisappearing()
        {
            this.OnBackPressed -= this.ChooseTableDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked -= this.BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked -= this.BtnCancel_Clicked;
            if (this._Grid != null)
            {
                // Saves the grid's state under the key built in InitGrid.
                this._Grid.SaveState();
            }

            base.OnDisappearing();
        }

        private async void ChooseTableDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // The page is popped before the task is completed, so the awaiting caller resumes only
            // after the dialog is gone.
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(new TableLookupDialogResult(null, DialogResult.Cancel));
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(new TableLookupDialogResult(null, DialogResult.Cancel));
        }


        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                Dictionary<string, object> actionresults = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                if (this._Grid != null)
                {
                    // Every column of the selected row is returned as a string, and DBNull becomes
                    // an empty string. With no grid or no selection, the dictionary stays empty
                    // but the result is still OK.
                    DataRow currentRow = this._Grid.GetSelectedRow();
                    if (currentRow != null)
                    {
                        foreach (DataColumn col in currentRow.Table.Columns)
                        {
                            actionresults[col.ColumnName] = currentRow[col.ColumnName].ToString();
                        }
                    }
                }


                // The row is read before this check, so a second OK tap still builds the
                // dictionary but then returns without touching the task.
                if (_closing) return;
                _closing = true;
                await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                this._tcs.SetResult(new TableLookupDialogResult(actionresults, DialogResult.OK));
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(null, "BtnOk_Clicked", ex, true);
            }
        }
        #endregion

        #region properties
        public int EventID { get; set; }
        
        private bool Loaded { get; set; }
        private Dictionary<string, object> Context { get; set; }
        
        private string WorkflowName { get; set; }

        #endregion


        /// <summary>
        /// A function to provide a user with a dialog for choosing a row from a table.
        /// </summary>
        /// <param name="navigation">
        /// Navigation to push the dialog onto the stack
        /// </param>
        /// <param name="title">
        /// The title of the dialog.
        /// </param>
        /// <param name="prompt">
        /// The prompt of the dialog.
        /// </param>
        /// <param name="eventID">
        /// The event used to request the table rows.
        /// </param>
        /// <param name="context">
        /// The context sent with the request.
        /// </param>
        /// <param name="workflowname">
        /// The name of the workflow, used to store the grid state.
        /// </param>
        /// <returns>
        /// Returns a TableLookupDialogResult.
        /// </returns>
        public static Task<TableLookupDialogResult> ShowChooseTableDialog(INavigation navigation, string title, string prompt, int eventID, Dictionary<string, object> context, string workflowname)
        {
            // Create the TaskCompletionSource outside the function to give it a larger scope. The result session is set in the constructor in a private variable
            TaskCompletionSource<TableLookupDialogResult> tcs = new TaskCompletionSource<TableLookupDialogResult>();

            // Show the modal dialog using the newly created TaskCompletionSource
            navigation.PushModalAsync(new ChooseTableDialog(tcs, title, prompt, eventID, context, workflowname), ConfigManager.Instance.ShowPageAnimations);

            // PushModalAsync is not awaited; the returned task completes only when the user
            // presses OK, Cancel or back.
            return tcs.Task;
        }

    }
}
