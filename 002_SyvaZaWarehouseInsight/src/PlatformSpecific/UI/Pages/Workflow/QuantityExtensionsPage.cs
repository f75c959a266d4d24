/*
 * Shows a modal page of quantity extension input controls for a QuantityExtensionHeader, and
 * reports OK or Cancel through a TaskCompletionSource. ShowQtyExtensionDialog is the entry point:
 * it pushes the page and returns the task without waiting for the push. The controls are built
 * once on the first appearance. The focused control is remembered when the page disappears and
 * refocused when it returns. Text-only barcode scans go to QuantityExtensionManager, and OK, the
 * ENTER key and the Enter event all pass through validation before the page closes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZXing.Net.Mobile.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Components;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class QuantityExtensionsPage : BaseOKCancelDialogPage
    {
        #region Private Properties

        TaskCompletionSource<DialogResult> _tcs;
        bool _closing;
        private QuantityExtensionHeader QtyExtension { get; set; }
        private Dictionary<string, object> PageContext { get; set; }
        private bool Loaded { get; set; }
        private int DecimalPlaces { get; set; }
        /// <summary>
        /// Captured in OnDisappearing and refocused in OnAppearing and after camera scans, so input
        /// resumes in the same control.
        /// </summary>
        private View LastFocusedControl { get; set; }

        #endregion

        public QuantityExtensionsPage(TaskCompletionSource<DialogResult> tcs, QuantityExtensionHeader extension, int decimalPlaces, Dictionary<string, object> context) : base(true)
        {
            _tcs = tcs;
            QtyExtension = extension;
            DecimalPlaces = decimalPlaces;
            PageContext = context;
            _lblTitle.Text = QtyExtension.PageTitle;
            // The dialog content stack is placed in the scroll view; the extension controls are
            // later added to that stack.
            _slScrollView.Content = _slDialogContent;
        }

        #region Page Methods

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
            App.KeyManager.KeyPressed += KeyManager_KeyPressed;
            OnBackPressed += QuantityExtensionsPage_OnBackPressed;

            _OkCancelBar.OKButton.Clicked += BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked += BtnCancel_Clicked;
            App.KeyManager.EnterPressed += KeyManager_EnterPressed;

            if (!Loaded)
            {
                // The flag is set before the build is awaited, so a reappearance during the build
                // does not add the controls twice.
                Loaded = true;
                await QuantityExtensionControlBuilder.BuildExtensionsControlsAsync(QtyExtension, DecimalPlaces, PageContext,
                    Navigation, _slDialogContent);
            }
            if (LastFocusedControl != null)
            {
                LastFocusedControl.Focus();
            }
        }


        protected override void OnDisappearing()
        {
            if (QtyExtension != null)
            {
                // Asks the manager which built control has focus. A null result keeps the control
                // remembered earlier.
                View focusedView = QuantityExtensionManager.Instance.GetFocusedControl(QtyExtension);
                if (focusedView != null)
                {
                    LastFocusedControl = focusedView;
                }
            }
            App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            App.KeyManager.KeyPressed -= KeyManager_KeyPressed;
            OnBackPressed -= QuantityExtensionsPage_OnBackPressed;
            _OkCancelBar.OKButton.Clicked -= BtnOk_Clicked;
            _OkCancelBar.CancelButton.Clicked -= BtnCancel_Clicked;
            App.KeyManager.EnterPressed -= KeyManager_EnterPressed;
            base.OnDisappearing();
        }

        #endregion

        #region Barcode Scanning Events

        private async void KeyManager_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            // ENTER from KeyPressed and the separate EnterPressed event both lead to DoOK; its
            // closing flag keeps the dialog from completing twice.
            string key = e.Key.ToUpper();
            switch (key)
            {
                case "ENTER":
                    await DoOK();
                    break;
            }
        }

        private async void KeyManager_EnterPressed(object sender, KeyPressedEventArgs e)
        {
            // Marks the key as consumed before validating.
            e.Handled = true;
            await DoOK();
        }

        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            await BarcodeFactory.GetBarcode(e.Barcode, true, null, true);
            var modalPages = Application.Current.MainPage.Navigation.ModalStack;
            // Scans are processed only while this page is the top of the application's modal
            // stack, so scans made while another modal page covers it are ignored here.
            if (modalPages.Count > 0 && modalPages[modalPages.Count - 1] == this)
            {
                //If barcode scanned from camera, the last focused elem (textbox) has lost it's focus, so we need to focus it once again
                if (sender is ZXingScannerPage && LastFocusedControl != null)
                {
                    LastFocusedControl.Focus();
                    // A short pause lets the refocus take effect before the scan text is applied
                    // to the control.
                    await Task.Delay(50);
                }

                Barcode oBarcode = await BarcodeFactory.GetBarcode(e.Barcode, true, PageContext, true);
                ProcessBarcodeScan(oBarcode);
            }
        }

        private void ProcessBarcodeScan(Barcode oBarcode)
        {
            try
            {
                // Only text-only barcodes are forwarded, and only when an extension header exists;
                // other barcode types have no effect on this page.
                if (oBarcode is TextOnlyBarcode && QtyExtension != null)
                {
                    QuantityExtensionManager.Instance.ProcessTextScan(QtyExtension, oBarcode.OriginalBarcode);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown without a page argument and do not close the dialog.
                WMDMExceptionHandle.ShowErrorMessage(null, nameof(QuantityExtensionsPage), ex, true);
            }
        }
        #endregion

        #region Button Events

        private async void QuantityExtensionsPage_OnBackPressed(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.Cancel);
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.Cancel);
        }

        private async void BtnOk_Clicked(object sender, EventArgs e)
        {
            await DoOK();
        }

        private async Task DoOK()
        {
            // A failed validation returns before the closing flag is set, so the page stays open
            // for correction and OK can be tried again.
            if (!await QuantityExtensionManager.Instance.ValidateExtensionControls(QtyExtension, PageContext))
            {
                return;
            }
            // Validation runs first; this check then ensures only one close path pops the page and
            // sets the result.
            if (_closing) return;
            _closing = true;
            await Navigation.PopModalAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(DialogResult.OK);
        }

        #endregion

        public static Task<DialogResult> ShowQtyExtensionDialog(INavigation navigation, QuantityExtensionHeader extension, int decimalPlaces, Dictionary<string, object> context)
        {
            TaskCompletionSource<DialogResult> tcs = new TaskCompletionSource<DialogResult>();
            // The push is not awaited. The returned task completes only when OK, Cancel or back
            // calls SetResult after popping the page.
            navigation.PushModalAsync(new QuantityExtensionsPage(tcs, extension, decimalPlaces, context), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }
    }
}
