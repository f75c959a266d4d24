/*
 * Shows a modal Yes/No page, and its answer is delivered through a TaskCompletionSource created by
 * either ShowConfirmDialog overload. The OK button and the Enter key reported by App.KeyManager
 * both answer Yes through DoYes, while Cancel and the back button answer No. A shared _closing
 * flag lets only the first of these pop the page and complete the task. Handlers are attached in
 * OnAppearing and removed in OnDisappearing.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    using System;
    using System.Threading.Tasks;

    using SyvaZa.WarehouseInsight.Portable;
    using SyvaZa.WarehouseInsight.Portable.Enums;

    using Xamarin.Forms;

    /// <summary>
    /// A yes/no confirmation dialog.
    /// </summary>
    public class ConfirmDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Completed once, with Yes or No, after the page has been popped.
        /// </summary>
        protected TaskCompletionSource<DialogResult> _tcs;

        /// <summary>
        /// Guards every close path so the task is set only once; a second SetResult would throw.
        /// </summary>
        private bool _closing;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfirmDialog"/> class.
        /// </summary>
        /// <param name="tcs">
        /// The TCS.
        /// </param>
        /// <param name="title">
        /// The title.
        /// </param>
        /// <param name="prompt">
        /// The prompt.
        /// </param>
        public ConfirmDialog(TaskCompletionSource<DialogResult> tcs, string title, string prompt) : base(true)
        {
            this._tcs = tcs;
            this._lblTitle.Text = title;
            this.PromptText = prompt;
            // OK and Cancel are relabelled with translated yes and no texts, matching the Yes and
            // No results they produce.
            this._OkCancelBar.OKButton.Text = TranslationManager.Instance.GetTranslation("btn_yes");
            this._OkCancelBar.CancelButton.Text = TranslationManager.Instance.GetTranslation("btn_no");
            this._OkCancelBar.OKButton.Focus();

            this._OkCancelBar.KeyboardButton.IsVisible = false;
        }

        #region events

        /// <summary>
        /// Hooking up events for page navigation and hardware button presses.
        /// </summary>
        protected override void OnAppearing()
        {
            // Enter on the key manager counts as Yes while this page is showing. Removing the
            // handler in OnDisappearing stops it from answering after the page is gone.
            App.KeyManager.EnterPressed += this.KeyManager_EnterPressed;
            this.OnBackPressed += this.ConfirmDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked += this.BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked += this.BtnCancel_Clicked;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.KeyManager.EnterPressed -= this.KeyManager_EnterPressed;
            this.OnBackPressed -= this.ConfirmDialog_OnBackPressed;
            this._OkCancelBar.OKButton.Clicked -= this.BtnOk_Clicked;
            this._OkCancelBar.CancelButton.Clicked -= this.BtnCancel_Clicked;
            base.OnDisappearing();
        }

        private async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
        {
            e.Handled = true;
            await this.DoYes();
        }

        /// <summary>
        /// Software Back Button click Event. Closes dialog and returns No.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private async void ConfirmDialog_OnBackPressed(object sender, EventArgs e)
        {
            if (this._closing)
            {
                return;
            }

            this._closing = true;
            // Popping before SetResult means the caller continues only after the dialog has left
            // the modal stack.
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(DialogResult.No);
        }


        /// <summary>
        /// Generic Back button click event. Closes dialog and returns No.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (this._closing)
            {
                return;
            }

            this._closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(DialogResult.No);
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)

        {
            await this.DoYes();
        }

        public static Task<DialogResult> ShowConfirmDialog(string title, string prompt)
        {
            TaskCompletionSource<DialogResult> tcs = new TaskCompletionSource<DialogResult>();
            // Uses the main page's navigation when no INavigation is passed. The push is not
            // awaited, and the task completes when the user answers.
            Application.Current.MainPage.Navigation.PushModalAsync(new ConfirmDialog(tcs, title, prompt), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }

        public static Task<DialogResult> ShowConfirmDialog(INavigation navigation, string title, string prompt)
        {
            TaskCompletionSource<DialogResult> tcs = new TaskCompletionSource<DialogResult>();
            navigation.PushModalAsync(new ConfirmDialog(tcs, title, prompt), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }

        private async Task DoYes()
        {
            // Both Enter and OK reach this method, so this check stops a key press and a tap from
            // both completing the task.
            if (this._closing)
            {
                return;
            }

            this._closing = true;
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            this._tcs.SetResult(DialogResult.Yes);
        }
        #endregion
    }
}
