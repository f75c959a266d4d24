/*
 * Asks the user whether to install the version that AutoUpdater reports, and returns the answer
 * through a TaskCompletionSource. ShowDialog creates the source, pushes the dialog modally and
 * returns its task. The handlers later pop the dialog and complete the task: true after a
 * download, false when the user declines. During a download both buttons are disabled, and the
 * hidden progress bar is shown and handed to AutoUpdater so it can report progress.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.Effects;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous
{
    public class AutoUpdateDialog : BaseOKCancelDialogPage
    {
        protected TaskCompletionSource<bool> _tcs;
        ProgressBar _progressBar;


        /// <summary>
        /// The task source comes from ShowDialog, and each exit path pops this dialog before it
        /// sets the result.
        /// </summary>
        public AutoUpdateDialog(TaskCompletionSource<bool> tcs)
            : base(true)
        {
            _tcs = tcs;
            _lblTitle.Text = "Update";
            PromptText = $"There is an update available: {AutoUpdater.Instance.DownloadVersion.ToString()}.\nDo you wish to update now?";

            _OkCancelBar.OKButton.Text = "UPDATE";
            _OkCancelBar.CancelButton.Text = "LATER";

            _OkCancelBar.OKButton.Focus();

            _OkCancelBar.KeyboardButton.IsVisible = false;

            _progressBar = new ProgressBar
            {
                Progress = 0,
                WidthRequest = 300,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
            };

            _slDialogContent.Children.Add(_progressBar);
        }

        protected override void OnAppearing()
        {
            OnBackPressed += ConfirmDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            base.OnAppearing();
        }

        private async void ConfirmDialog_OnBackPressed(object sender, EventArgs e)
        {
            // Cancel is disabled while InstallUpdate downloads, so the back key does nothing until
            // the download has finished.
            if (!_OkCancelBar.CancelButton.IsEnabled)
                return;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(false);
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(false);

        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await InstallUpdate();
        }

        private async Task InstallUpdate()
        {
            _progressBar.IsVisible = true;
            _OkCancelBar.OKButton.IsEnabled = false;
            _OkCancelBar.CancelButton.IsEnabled = false;

            // Waiting 100 ms gives the UI a chance to show the progress bar and the disabled
            // buttons before the download starts.
            await Task.Delay(100);
            await AutoUpdater.Instance.DownloadLatestVersion(_progressBar);

            await Navigation.PopModalAsync(false);
            _tcs.SetResult(true);
        }

        public static Task<bool> ShowDialog()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            Application.Current.MainPage.Navigation.PushModalAsync(new AutoUpdateDialog(tcs), false);
            return tcs.Task;
        }
    }
}
