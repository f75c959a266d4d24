/*
 * Shows a sorted context dictionary as a read-only grid in a modal dialog and reports through a
 * TaskCompletionSource whether it closed with OK (true) or with Cancel or back (false). The static
 * ShowInspectContextDialog creates the source, starts the modal push without awaiting it and
 * returns the task. The constructor turns the dictionary into a data table through
 * ZoomInfoRepository and binds it to the grid. The handlers are attached on appearing and removed
 * on disappearing, and the shared _closing flag lets only the first close action pop the page and
 * set the result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.Mobile.DataGrid;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class InspectContextDialog : BaseOKCancelDialogPage
    {
        TaskCompletionSource<bool> _tcs;
        /// <summary>
        /// Never cleared once set, so of the three close handlers only the first to run pops the
        /// page and calls SetResult.
        /// </summary>
        bool _closing;

        GridControl _dataGrid = new GridControl();

		public InspectContextDialog(TaskCompletionSource<bool> tcs, SortedDictionary<string, object> context): base(false)
        {
			_tcs = tcs;

			Title = "Context Inspection";
			_lblTitle.Text = "Context Inspection";
            PromptText = "";

            var data = new ZoomInfoRepository(context);

            // Setup the DataGrid
            _dataGrid.ColumnsAutoWidth = true;
            // The grid binds to the data table, not to the dictionary, so later changes to the
            // dictionary do not show up.
            _dataGrid.ItemsSource = data.ToDataTable();
            _dataGrid.AllowEditRows = false;
            _dataGrid.AllowDeleteRows = false;
            _dataGrid.ColumnsAutoWidth = true;
            _dataGrid.AllowGroup = true;
            _dataGrid.AllowResizeColumns = false;

            // Setup the Frame Content
            SizeChanged += InspectContextDialog_SizeChanged;
            _frmContent.Content = _dataGrid;
        }

        private void InspectContextDialog_SizeChanged(object sender, EventArgs e)
        {
            // Recomputed on each size change. With a page height of 800, a title of 40 and a bar
            // of 60, the grid gets 800 - 40 - 60 - 50 = 650.
            _dataGrid.HeightRequest = Height - _lblTitle.Height - _OkCancelBar.Height - 50;
            _dataGrid.WidthRequest = Width;
        }

        public static Task<bool> ShowInspectContextDialog(INavigation navigation, SortedDictionary<string, object> context)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The task returned below completes only when one of the close handlers pops the
            // dialog.
            navigation.PushModalAsync(new InspectContextDialog(tcs, context), ConfigManager.Instance.ShowPageAnimations);

            return tcs.Task;
        }

		protected override void OnAppearing()
		{
			this.OnBackPressed += ZoomDialog_OnBackPressed;
			_OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
			_OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			this.OnBackPressed -= ZoomDialog_OnBackPressed;
			_OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
			_OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

			base.OnDisappearing();
		}


		private async void ZoomDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // Close the Dialog
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

            // Back is treated like Cancel and reports false once the page has left the stack.
            _tcs.SetResult(false);
        }

        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // Close the Dialog
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

            _tcs.SetResult(false);
        }
        async void BtnOk_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // Close the Dialog
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

            // Only OK reports true, and the caller resumes after the page has been popped.
            _tcs.SetResult(true);
        }
    }
}
