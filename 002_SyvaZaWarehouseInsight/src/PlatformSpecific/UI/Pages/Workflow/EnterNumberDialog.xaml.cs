/*
 * Shows a modal dialog for entering a number and returns the answer through a
 * TaskCompletionSource. ShowEnterNumberDialog creates the source, pushes the dialog and returns
 * its task. The dialog pops itself before completing that task. Cancel and back give 0 with
 * Cancel. OK gives the entered decimal, but only after the min, max and required checks pass. OK
 * can come from the button, the Enter key, or a barcode scan when CloseOnBarcodeScan is set, and
 * the _closing flag stops these from running DoOK concurrently.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Resources;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls;
using DevExpress.XamarinForms.Core.Native;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class EnterNumberDialog : BaseOKCancelDialogPage
    {
        TaskCompletionSource<InputNumberDialogResult> _tcs;
        /// <summary>
        /// Set while DoOK validates and closes, so a second OK from any source is ignored; it is
        /// cleared only when validation fails, and stays set after a successful close.
        /// </summary>
        private bool _closing;

        protected decimal MinValue { get; set; }
        protected decimal MaxValue { get; set; }
        protected int DecimalPlaces { get; set; }
        protected bool CloseOnBarcodeScan { get; set; }
        protected bool Required { get; set; }

        NumericEntry _numericTextBox = new NumericEntry();

        public EnterNumberDialog(TaskCompletionSource<InputNumberDialogResult> tcs, string title, string prompt, decimal defaultValue, decimal minValue, decimal maxValue, int decimalPlaces, bool closeOnBarcodeScan, bool required) : base(true)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this.DecimalPlaces = decimalPlaces;
            this.CloseOnBarcodeScan = closeOnBarcodeScan;
            this.Required = required;

            _tcs = tcs;

            _lblTitle.Text = title;
            PromptText = prompt;

            _numericTextBox.Text = defaultValue.ToString();
            _numericTextBox.DecimalPlaces = decimalPlaces;

            _slDialogContent.Children.Add(_numericTextBox);

            // This subscription is tied to the dialog's lifetime rather than its visibility; the
            // handler removes it on the first scan after the task has completed.
            App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
        }

        protected override async void OnAppearing()
        {
            OnBackPressed += EnterNumberDialogPage_OnBackPressed;

            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;

            await Task.Delay(300);
            _numericTextBox.Focus();

            base.OnAppearing();
            // Subscribe to the enter key so OK action will occur when it's pressed. The pause
            // keeps the release of an Enter that opened the dialog from confirming it; a dialog
            // that closed during the pause is not subscribed.
            var stack = Application.Current.MainPage.Navigation.ModalStack;
            // Enter is also left unsubscribed when another modal page was pushed on top of this
            // dialog during the delay.
            if (stack.Count > 0 && stack[stack.Count - 1] == this)
                App.KeyManager.EnterPressed += KeyManager_EnterPressed;
        }

        protected override void OnDisappearing()
        {
            OnBackPressed -= EnterNumberDialogPage_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;

            // Unsubscribe to the enter key event
            App.KeyManager.EnterPressed -= KeyManager_EnterPressed;

            _numericTextBox.Unfocus();

            base.OnDisappearing();
        }

        private async void EnterNumberDialogPage_OnBackPressed(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            // Cancelling reports 0 whatever the entry holds, and the task completes only after the
            // page is off the modal stack.
            _tcs.SetResult(new InputNumberDialogResult(0, Portable.Enums.DialogResult.Cancel));
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(new InputNumberDialogResult(0, Portable.Enums.DialogResult.Cancel));
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await DoOK();
        }

        private async Task DoOK()
        {
            if (_closing)
                return;
            _closing = true;
            // ValidateValue has already shown the error and refocused the entry, so clearing the
            // flag lets the user correct the value and confirm again.
            if (!await ValidateValue())
            {
                _closing = false;
            }
            else
            {
                // Popping before SetResult means code awaiting the task resumes with this dialog
                // already removed from the modal stack.
                await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
                _tcs.SetResult(new InputNumberDialogResult(_numericTextBox.GetValueAsDecimal(), Portable.Enums.DialogResult.OK));
            }
        }

        private async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
        {
            // The key counts as consumed even when validation then fails and the dialog stays
            // open.
            e.Handled = true;
            await DoOK();
        }

        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            // A completed task means the dialog has closed, so this is where the barcode
            // subscription is finally removed.
            if (_tcs.Task.IsCompleted)
            {
                App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
                return;
            }

            bool handled = false;
            if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack!=null && Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count!=0)
            {
                IReadOnlyList<Page> modalStack = Application.Current.MainPage.Navigation.ModalStack;

                // A scan is ignored while another modal page sits above this dialog; it is
                // processed when this dialog is topmost or the modal stack is empty.
                if (modalStack.Count > 0 && modalStack[modalStack.Count - 1] != this)
                {
                    handled = true;
                }
            }
            if (handled==false)
            {
                Barcode barcode = await BarcodeFactory.GetBarcode(e.Barcode, true, null, true);
                // Only a TextOnlyBarcode replaces the entry text; other barcode types leave it
                // unchanged but still trigger DoOK when CloseOnBarcodeScan is set.
                if(barcode is TextOnlyBarcode)
                {
                    // The scanned text is read as a decimal when fractions are allowed, and as an
                    // integer when DecimalPlaces is 0 or less.
                    if(DecimalPlaces > 0)
                    {
                        _numericTextBox.Text = barcode.OriginalBarcode.GetDecimal().ToString();
                    }
                    else
                    {
                        _numericTextBox.Text = barcode.OriginalBarcode.GetInt(0).ToString();
                    }
                }

                if(CloseOnBarcodeScan)
                {
                    await DoOK();
                }
            }
        }
        
        /// <summary>
        /// Checks run in the order min, max, required, and the first failure returns false. A min
        /// or max failure also clamps the text to the bound: with MinValue 1, an entry of 0 becomes
        /// 1, so the next OK passes. Required treats 0 as no value, so with MinValue 0 and Required
        /// set, an entry of 0 is still rejected.
        /// </summary>
        private async Task<bool> ValidateValue()
        {
            decimal value = _numericTextBox.GetValueAsDecimal();

            if (value < MinValue)
            {
                await Messages.ShowError(null, string.Format(TranslationManager.Instance.GetTranslation("enter_number_min_value"), MinValue));
                _numericTextBox.Text = MinValue.ToString();
                _numericTextBox.Focus();
                return false;
            }

            if (value > MaxValue)
            {
                await Messages.ShowError(null,  string.Format(TranslationManager.Instance.GetTranslation("enter_number_max_value"), MaxValue));
                _numericTextBox.Text = MaxValue.ToString();
                _numericTextBox.Focus();
                return false;
            }

            if ((Required) && (value == 0))
            {
                await Messages.ShowError(null, TranslationManager.Instance.GetTranslation("err_must_enter_value"));
                _numericTextBox.Focus();
                return false;
            }

            return true;
        }

        public static Task<InputNumberDialogResult> ShowEnterNumberDialog(INavigation navigation, string title, string prompt, decimal defaultValue, decimal minValue, decimal maxValue, int decimalPlaces, bool closeOnBarcodeScan, bool required)
        {
            TaskCompletionSource<InputNumberDialogResult> _tcs = new TaskCompletionSource<InputNumberDialogResult>();

            // The push is not awaited; the returned task completes when the user confirms or
            // cancels, not when the page appears.
            navigation.PushModalAsync(new EnterNumberDialog(_tcs, title, prompt, defaultValue, minValue, maxValue, decimalPlaces, closeOnBarcodeScan, required), ConfigManager.Instance.ShowPageAnimations);

            return _tcs.Task;
        }
    }
}
