/*
 * Shows a modal page with a signature pad and an optional name field, and hands the outcome back
 * to the caller through a TaskCompletionSource. ShowCaptureSignatureDialog creates the source,
 * pushes the page and returns its task, which completes only when one of the close paths runs. OK,
 * Cancel and the back action each pop the page first and then set the result. The shared _closing
 * flag lets only the first of them finish. Button and back handlers are attached in OnAppearing
 * and detached in OnDisappearing, so each showing has one subscription per event.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SignaturePad.Forms;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    /// <summary>
    /// Usage: SignatureDialogResult result = await CaptureSignatureDialog.ShowCaptureSignatureDialog(Navigation, "Capture Signature", "Please sign", true);
    /// </summary>

    public class CaptureSignatureDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// Completed once per dialog. SetResult on an already completed source would throw, and the
        /// _closing checks prevent that second call.
        /// </summary>
        TaskCompletionSource<SignatureDialogResult> _tcs;
        /// <summary>
        /// Set by whichever close path gets there first; later OK, Cancel or back events then
        /// return without doing anything.
        /// </summary>
        bool _closing;

        public SignaturePadView SignaturePad { get; private set; }
        public bool AskForName { get; set; }
        public Entry UserName { get; private set; }

        public CaptureSignatureDialog(TaskCompletionSource<SignatureDialogResult> tcs, string title, string prompt, bool askForName) : base(true)
        {
            _tcs = tcs;
            AskForName = askForName;

            _lblTitle.Text = title;
            // The base prompt area is left empty because the prompt is drawn as the pad's caption
            // instead.
            PromptText = "";

            SignaturePad = new SignaturePadView
            {
                StrokeWidth = 3,
                StrokeColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 100,
                WidthRequest = 100
            };
            ImageConstructionSettings imageSettings;
            imageSettings = new ImageConstructionSettings();
            imageSettings.BackgroundColor = Color.White;
            imageSettings.StrokeColor = Color.Black;
            SignaturePad.CaptionText = prompt;

            // to capture name
            var userName = new Entry
            {
                Margin = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = TranslationManager.Instance.GetTranslation("sign_username_prompt"),
                IsVisible = askForName,
                Text = string.Empty,                
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
            };
            // The entry is always added to the layout and only hidden when askForName is false, so
            // UserName is never null in the OK handler.
            UserName = userName;


            _slDialogContent.Children.Add(SignaturePad);
            _slDialogContent.Children.Add(UserName);
        }

        protected override void OnAppearing()
        {
            OnBackPressed += CaptureSignatureDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            OnBackPressed -= CaptureSignatureDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

            base.OnDisappearing();
        }

        private async void CaptureSignatureDialog_OnBackPressed(Object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            // dismiss the dialog before leave from keyboard handler
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // A cancelled signature carries an empty name and no image.
            _tcs.SetResult(new SignatureDialogResult("", null, DialogResult.Cancel));
        }


        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new SignatureDialogResult("", null, DialogResult.Cancel));
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Only an exact empty string is rejected, so a name made of spaces passes. When
                // AskForName is false, the hidden field's text is returned unchecked.
                if ((UserName.Text == "") && (AskForName == true))
                {
                    await Messages.ShowError(null, TranslationManager.Instance.GetTranslation("sign_msg_name_missing"));
                    UserName.Focus();
                    // Returns before _closing is set, so the dialog stays open for another try.
                    return;
                }

                SignaturePad.Focus(); // in order to sign the last point after click OK (prevent v1.5.1's bug)
                // The short pause after focusing gives the pad time to commit the final stroke
                // before the image is read.
                await Task.Delay(100);

                Stream image = await SignaturePad.GetImageStreamAsync(SignatureImageFormat.Png, true, true);
                // A null stream is treated as nothing drawn and keeps the dialog open.
                if (image == null)
                {
                    await Messages.ShowError(null, TranslationManager.Instance.GetTranslation("sign_msg_signature_missing"));
                    return;
                }

                // The PNG bytes become a Base64 string, so the result carries the image as text.
                var imagebyte = (image as MemoryStream).ToArray();
                String Base64 = System.Convert.ToBase64String(imagebyte);

                // The flag is checked only here, after validation and image capture, so a rejected
                // OK never blocks a later Cancel.
                if (_closing) return;
                _closing = true;
                await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                _tcs.SetResult(new SignatureDialogResult(UserName.Text, Base64, DialogResult.OK));
            }
            catch (Exception ex)
            {
                // Any failure while validating or capturing is reported to the user. The dialog
                // stays on screen and no result is set.
                WMDMExceptionHandle.ShowErrorMessage(null, "CaptureSignatureDialog", ex);
            }
        }

        public static Task<SignatureDialogResult> ShowCaptureSignatureDialog(INavigation navigation, string title, string prompt, bool askForName)
        {
            var _tcs = new TaskCompletionSource<SignatureDialogResult>();
            // The push is not awaited. The caller awaits the returned task instead, which finishes
            // when the user closes the dialog.
            navigation.PushModalAsync(new CaptureSignatureDialog(_tcs, title, prompt, askForName), ConfigManager.Instance.ShowPageAnimations);
            return _tcs.Task;
        }

    }



}
