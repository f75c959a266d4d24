/*
 * Shows a modal, grid-based picker of license plate documents fetched from NAV with the caller's
 * context dictionary. The caller receives its answer through the supplied TaskCompletionSource. OK
 * returns a dictionary holding the selected row's "No_" when a row is selected. Cancel and back
 * both return null with DialogResult.Cancel. The grid is fetched and built only on the first
 * appearance. Button and back handlers are attached on appear and detached on disappear, and a
 * shared closing flag lets only the first close action pop the page and complete the task.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Components;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class LicensePlateListDialog : BaseOKCancelDialogPage
    {
        #region Private Members

        TaskCompletionSource<TableLookupDialogResult> _tcs;
        protected int _lastSelectedIndex;
        private Dictionary<string, object> Context;
        /// <summary>
        /// Set by whichever close path runs first. TaskCompletionSource.SetResult throws if called
        /// twice, so later OK, cancel or back events must return early.
        /// </summary>
        private bool _closing;

        #endregion

        #region Properties

        public WMDMDataGrid DataGrid { get; set; }

        protected bool ShowAssigned { get; set; }
        protected bool AllowNew { get; set; }
        protected bool AllowRemove { get; set; }

        /// <summary>
        /// Keeps InitGrid from running again when the page reappears after another page was shown
        /// over it.
        /// </summary>
        private bool Loaded { get; set; }
        #endregion

        #region Constructor

        public LicensePlateListDialog(TaskCompletionSource<TableLookupDialogResult> tcs, string title, string prompt, bool showAssigned, bool allowNew, bool allowRemove, Dictionary<string, object> context)
            : base(true)
        {
            _tcs = tcs;
            AllowNew = allowNew;
            AllowRemove = allowRemove;
            ShowAssigned = showAssigned;
            Context = context;

            _lblTitle.Text = title;
            PromptText = prompt;

            _OkCancelBar.KeyboardButton.IsVisible = false;
        }

        #endregion

        #region Form Events

        protected override async void OnAppearing()
        {
            OnBackPressed += ChooseTableDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            if (!Loaded)
            {
                // The flag is set before the await, so an appearance while the request is still
                // pending does not start a second load.
                Loaded = true;
                await InitGrid(Context);
            }

            // On the first appearance the base call runs only after the grid data has arrived and
            // been bound.
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            OnBackPressed -= ChooseTableDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

            base.OnDisappearing();
        }

        #endregion

        #region Init Methods

        private async Task InitGrid(Dictionary<string, object> context)
        {
            _lastSelectedIndex = 1;
            DataGrid = new WMDMDataGrid("LPListDialog", UserManager.CombinedUserId, this);
            _frmContent.Content = DataGrid;

            // The caller's context is sent unchanged as the request parameters, and the reply is
            // checked for an error before it is parsed.
            string xmlres = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.LicensePlateMgmt_getDocList, context);
            CommonFunctions.CheckError(xmlres, true);

            // ParseDataSet fills this case-insensitive map of column properties by reference while
            // it builds the data set from the "line" elements. The grid then uses the map to
            // describe its columns.
            Dictionary<string, ColumnProperty> navCols = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
            var dsResult = DataUtils.ParseDataSet(xmlres, "line", ref navCols);
            DataGrid.NAVColumns = navCols;
            DataGrid.ItemsSource = dsResult;
            DataGrid.SelectFirstRow();
        }

        #endregion

        #region Buttons

        private async void ChooseTableDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (_closing)
                return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new TableLookupDialogResult(null, DialogResult.Cancel));
        }

        async void BtnCancel_Clicked(System.Object sender, System.EventArgs e)
        {
            if (_closing)
                return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new TableLookupDialogResult(null, DialogResult.Cancel));
        }

        async void BtnOk_Clicked(System.Object sender, System.EventArgs e)
        {
            if (_closing)
                return;
            _closing = true;
            // Case-insensitive keys let the caller read "No_" in any casing.
            Dictionary<string, object> actionresults = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            DataRow selectedRow = DataGrid.GetSelectedRow();
            if (selectedRow != null)
            {
                // With no row selected, the dictionary stays empty but the result is still OK.
                actionresults["No_"] = selectedRow["No_"].ToString();
            }

            // The page is popped before the task completes, so the awaiting caller resumes with
            // the dialog already gone.
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

            _tcs.SetResult(new TableLookupDialogResult(actionresults, DialogResult.OK));
        }

        #endregion
    }
}
