/*
 * Shows a modal text-entry dialog and returns the typed value through a TaskCompletionSource that
 * the static ShowEnterTextDialog creates and returns. The constructor builds either a multi-line
 * Editor or a single-line entry and caps its length in the TextChanged handlers. It also
 * subscribes to barcode scans for the dialog's whole lifetime, while the button, back and
 * Enter-key handlers are attached only while the page is showing. OK, Enter and a scan with
 * CloseOnBarcodeScan set all go through DoOK, which validates, unsubscribes from scans, pops the
 * modal and then completes the task. Cancel and back complete the task with an empty Cancel
 * result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class EnterTextDialog : BaseOKCancelDialogPage
    {
        /// <summary>
        /// The caller awaits this source's task. DoOK completes it with the entered value, and the
        /// cancel and back handlers complete it with an empty Cancel result, each after the page
        /// has been popped.
        /// </summary>
        TaskCompletionSource<InputBoxResult> _tcs;

        /// <summary>
        /// Set while DoOK runs, so a second OK, Enter or scan arriving during validation or the pop
        /// animation returns early instead of popping again. It is cleared only when validation
        /// fails.
        /// </summary>
        bool _closing;

        // Local References
        public WMDMEntry _edtSingleLine;

        public Editor _edtMultiLine;

        public Boolean MultiLine { get; set; }

        bool CloseOnBarcodeScan { get; set; }

        int MaxLength { get; set; }

        bool Required { get; set; }

        bool DecodeScans { get; set; } = true;

        public EnterTextDialog(TaskCompletionSource<InputBoxResult> tcs, string title, string prompt, string defaultValue, 
                                  int maxLength, bool multiline, bool isPassword, bool closeOnBarcodeScan, 
                                  bool required, string placeholder, bool decodeScans) : base(true)
        {
            _tcs = tcs;
            this.MultiLine = multiline;
            CloseOnBarcodeScan = closeOnBarcodeScan;
            MaxLength = maxLength;
            Required = required;
            DecodeScans = decodeScans;

            // A maxLength of 0 means no limit: with int.MaxValue the comparisons in the
            // TextChanged handlers never truncate.
            if (MaxLength == 0)
            {
                MaxLength = int.MaxValue;
            }
            
            _lblTitle.Text = title;
            PromptText = prompt;

            // Only one of the two editors is created and the other field stays null, so every
            // later access branches on MultiLine.
            if (multiline)
            {
                _edtMultiLine = new Editor
                {
                    Text = defaultValue,
					FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
                };

                _edtMultiLine.TextChanged += MultiLine_TextChanged;
                _edtMultiLine.Placeholder = placeholder;
            }
            else
            {
                _edtSingleLine = new WMDMEntry
                {
                    Text = defaultValue,
                    IsPassword = isPassword,
					FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize)
                };

                _edtSingleLine.TextChanged += SingleLine_TextChanged;
                _edtSingleLine.Placeholder = placeholder;
            }

            if (multiline)
            {
                _slDialogContent.Children.Add(_edtMultiLine);
            }
            else
            {
                _slDialogContent.Children.Add(_edtSingleLine);
            }

            // Subscribed until the dialog closes rather than per appearance, so scans keep
            // arriving while another modal sits on top; the handler filters those out.
            App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
        }

        private void MultiLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trims the text back to MaxLength characters; with MaxLength 5, a paste of "ABCDEFG"
            // becomes "ABCDE". Setting Text raises TextChanged again, but then the length equals
            // MaxLength and nothing changes.
            if (e.NewTextValue.Length > MaxLength)
            {
                _edtMultiLine.Text = _edtMultiLine.Text.Remove(MaxLength);
            }
        }

        private void SingleLine_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue.Length > MaxLength)
            {
                _edtSingleLine.Text = _edtSingleLine.Text.Remove(MaxLength);
            }
        }

        /// <summary>
        /// The handlers attached here are removed in OnDisappearing, so each appearance adds them
        /// once. Focus goes to whichever editor exists.
        /// </summary>
        protected override void OnAppearing()
        {

            this.OnBackPressed += EnterTextDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            if (MultiLine)
            {
                _edtMultiLine.Focus();
            }
            else
            {
                _edtSingleLine.Focus();
            }

            base.OnAppearing();

            App.KeyManager.EnterPressed += KeyManager_EnterPressed;
        }

        protected override void OnDisappearing()
        {
            this.OnBackPressed -= EnterTextDialog_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

			App.KeyManager.EnterPressed -= KeyManager_EnterPressed;

			base.OnDisappearing();

            if (MultiLine)
            {
                _edtMultiLine.Unfocus();
            }
            else
            {
                _edtSingleLine.Unfocus();
            }
        }

		private async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
		{
			// Handled is set before the first await, so it is already true when control returns to
			// whoever raised the event.
			e.Handled = true;
			await DoOK();
		}

		async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            // The dialog compares itself with the last entry of the main page's modal stack.
            var stack = Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack;

            // Ignore scans unless this dialog is the top modal, so a closed dialog takes none.
            if (stack.Count == 0 || stack[stack.Count - 1] != this)
                return;

            // The scan replaces any existing text with barcode.OriginalBarcode. The TextChanged
            // handler still cuts that text to MaxLength.
            var barcode = await BarcodeFactory.GetBarcode(e.Barcode, true, null, DecodeScans);

            if (MultiLine)
            {
                _edtMultiLine.Text = barcode.OriginalBarcode;
            }
            else
            {
                _edtSingleLine.Text = barcode.OriginalBarcode;
            }

            // A scan then submits like OK, including the Required check in ValidateValue.
            if (CloseOnBarcodeScan)
            {
                await DoOK();
            }
        }

        private async void EnterTextDialog_OnBackPressed(object sender, EventArgs e)
        {
            // The barcode subscription is not tied to appearance, so it must be removed here
            // before the page is popped.
            App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            // Close the Dialog
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

            // A cancel returns an empty string, not the text that was typed.
            _tcs.SetResult(new InputBoxResult("", DialogResult.Cancel));
        }
        
        async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            // Close the Dialog
            await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

            _tcs.SetResult(new InputBoxResult("", DialogResult.Cancel));
        }

        async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await DoOK();
        }

        /// <summary>
        /// Returns false only when Required is set and the active editor's text is null or empty.
        /// In that case it shows the translated error first and puts focus back on the editor.
        /// Whitespace-only text passes.
        /// </summary>
        private async Task<bool> ValidateValue()
        {
            string value = MultiLine ? _edtMultiLine.Text : _edtSingleLine.Text;

            if (Required && string.IsNullOrEmpty(value))
            {
                await Messages.ShowError(null, TranslationManager.Instance.GetTranslation("err_must_enter_value"));

                if (MultiLine)
                {
                    _edtMultiLine.Focus();
                }
                else
                {
                    _edtSingleLine.Focus();
                }

                return false;
            }

            return true;
        }

        private async Task DoOK()
        {
            if (_closing)
                return;
            _closing = true;

            if (await ValidateValue())
            {
                // Read before the pop, so the result is the text exactly as it was validated.
                string value = MultiLine ? _edtMultiLine.Text : _edtSingleLine.Text;

                App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;

                // Close the Dialog
                await this.Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);

                // Completed only after PopModalAsync finishes, so the caller resumes with the
                // dialog already off the modal stack.
                _tcs.SetResult(new InputBoxResult(value, DialogResult.OK));
            }
            else
            {
                _closing = false;
            }
        }
        /// <summary>
        /// The push is not awaited, and the returned task completes only when the dialog closes,
        /// not when it appears.
        /// </summary>
        public static Task<InputBoxResult> ShowEnterTextDialog(INavigation navigation, string title, 
                                                               string prompt, string defaultValue, int MaxLength, 
                                                               bool multiline, bool isPassword, bool closeOnBarcodeScan, 
                                                               bool required = false, string placeholder = "", bool decodeScans = true)
        {
            var tcs = new TaskCompletionSource<InputBoxResult>();
            navigation.PushModalAsync(new EnterTextDialog(tcs, title, prompt, defaultValue, MaxLength, 
                                                          multiline, isPassword, closeOnBarcodeScan, 
                                                          required, placeholder, decodeScans), ConfigManager.Instance.ShowPageAnimations);

            return tcs.Task;
        }
    }
}
