// Stand-in for ZXing.Net.Mobile.Forms (ZXingScannerPage) and ZXing.Net.Mobile's
// MobileBarcodeScanningOptions. The camera is a device: the host hands the open page the text it
// read through ReadBarcode, which raises OnScanResult with a real ZXing.Result.
using System.Collections.Generic;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool AutoRotate { get; set; }
        public bool UseFrontCameraIfAvailable { get; set; }
        public bool TryHarder { get; set; }
        public bool UseCode39ExtendedMode { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);

        public ZXingScannerPage(MobileBarcodeScanningOptions options)
        {
            Options = options ?? new MobileBarcodeScanningOptions();
        }

        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; }

        /// <summary>
        /// True from construction; a page that is not scanning ignores what the camera reads.
        /// </summary>
        public bool IsScanning { get; set; } = true;

        /// <summary>
        /// Host side: the camera read text. The result's format is the first format the options
        /// allow, or QR_CODE when they list none.
        /// </summary>
        public void ReadBarcode(string text)
        {
            if (!IsScanning)
            {
                return;
            }

            BarcodeFormat format = Options.PossibleFormats != null && Options.PossibleFormats.Count > 0 ? Options.PossibleFormats[0] : BarcodeFormat.QR_CODE;
            OnScanResult?.Invoke(new Result(text, null, null, format));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
