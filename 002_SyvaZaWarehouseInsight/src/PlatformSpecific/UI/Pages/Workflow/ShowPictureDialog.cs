/*
 * Shows an image built from a picture string as a modal dialog that closes itself after a
 * countdown. A one-second timer, started in the constructor, shows the remaining seconds and
 * closes the dialog when they run out. The "stay" button stops the countdown and leaves the
 * picture open. Close, back and the timer all pop the page and complete the task with true, and a
 * shared closing flag makes sure only one of them does it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class ShowPictureDialog : BaseOKCancelDialogPage
    {
        TaskCompletionSource<bool> _tcs;
        bool _closing;
        /// <summary>
        /// Set by every button and by back. The next timer tick then clears the prompt and ends the
        /// timer instead of closing the dialog.
        /// </summary>
        bool _stopTimer;
        readonly Image _img;
        readonly Label _prompt;
        string _timermessage = "";

        public ShowPictureDialog(TaskCompletionSource<bool> tcs, string title, string pictureString, int displayTime)
            : base(true)
        {
            _tcs = tcs;
            _lblTitle.Text = title;
            _prompt = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.Black,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };

            _timermessage = TranslationManager.Instance.GetTranslation("picture_msg_timer");

            // The base message label is hidden because _prompt shows the countdown text.
            _lblMessage.IsVisible = false;

            var imagestream = ImageManager.GetCustomImageBytes(pictureString);

            _img = ImageManager.LoadImageFromStream(imagestream);
            _img.HorizontalOptions = LayoutOptions.FillAndExpand;
            _img.VerticalOptions = LayoutOptions.FillAndExpand;
            _img.Aspect = Aspect.AspectFit;
            _slDialogContent.Children.Add(_prompt);
            _slDialogContent.Children.Add(_img);
            _slScrollView.Content = _slDialogContent;
            _OkCancelBar.KeyboardButton.IsVisible = false;
            _OkCancelBar.CancelButton.Text = TranslationManager.Instance.GetTranslation("picture_btn_stay");
            _OkCancelBar.OKButton.Text = TranslationManager.Instance.GetTranslation("btn_close");

            _stopTimer = false;
            // The countdown starts when the dialog is constructed, not when it appears.
            Device.StartTimer(
                  new TimeSpan(0, 0, 1),
                  () =>
                  {
                      if (_stopTimer)
                      {
                          _prompt.Text = "";
                          return false;
                      }
                      // The translated text is used as a format string, with the remaining seconds
                      // as its argument.
                      _prompt.Text = string.Format(_timermessage, displayTime);
                      displayTime--;
                      // Worked example with displayTime 3: the ticks show 3, 2 and 1, and on the
                      // third tick the value reaches 0 and the dialog closes. A displayTime of 0
                      // or less shows its value once and closes on the first tick.
                      if (displayTime > 0)
                      {
                          return true;
                      }

                      _stopTimer = true;
                      // Navigation and completion are posted to the main thread, and the timer
                      // itself returns false so it does not tick again.
                      Device.BeginInvokeOnMainThread(async () =>
                                                     {
                                                         try
                                                         {
                                                             // Back or Close may already have popped the page;
                                                             // the flag prevents a second pop and a second
                                                             // SetResult.
                                                             if (_closing) return;
                                                             _closing = true;
                                                             await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                                                             _tcs.SetResult(true);
                                                         }
                                                         catch (Exception ex)
                                                         {
                                                             WMDMExceptionHandle.ShowErrorMessage(null, nameof(ShowPictureDialog), ex, true);
                                                         }
                                                     });
                      return false;
                  });
        }

        protected override void OnAppearing()
        {
            OnBackPressed += ShowPictureDialog_OnBackPressed;

            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnStay_Clicked;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            OnBackPressed -= ShowPictureDialog_OnBackPressed;

            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnStay_Clicked;

            base.OnDisappearing();
        }

        private async void ShowPictureDialog_OnBackPressed(object sender, EventArgs e)
        {
            // Stopping the timer first keeps a later tick from trying to close the page again.
            _stopTimer = true;
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(true);
        }

        private void BtnStay_Clicked(object sender, EventArgs e)
        {
            // Only the countdown stops; the dialog stays open until Close or back is used.
            _stopTimer = true;
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            _stopTimer = true;
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(true);
        }
    }
}
