/*
 * Shows a first-run configuration page and reports the user's choice to the caller through a
 * TaskCompletionSource. ShowInitializeConfigPage pushes the page and hands back the task, and the
 * page later pops itself and sets the result. The manual button gives true. A scanned
 * configuration barcode is applied directly and gives false, and so does the back button. Barcode
 * events are handled only between OnAppearing and OnDisappearing, and an optional camera image
 * starts a camera scan whose barcode arrives through the same handler.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using SyvaZa.WarehouseInsight.PlatformSpecific.Other;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous
{
    public class InitializeConfigPage : ContentPage
    {
        /// <summary>
        /// Shared with the caller of ShowInitializeConfigPage; whichever exit path runs first
        /// supplies the bool that completes the caller's awaited task.
        /// </summary>
        protected System.Threading.Tasks.TaskCompletionSource<bool> _tcs;

        protected Xamarin.Forms.Button _manualConfigureButton;

        /// <summary>
        /// Created only when showCameraScanning is true; otherwise it stays null and is never added
        /// to the layout.
        /// </summary>
        private Image CameraScannerButton;

        public InitializeConfigPage(System.Threading.Tasks.TaskCompletionSource<bool> tcs, string specialInstructions, bool showCameraScanning)
        {

            _tcs = tcs;

            Title = TranslationManager.Instance.GetTranslation("init_config_title");

            _manualConfigureButton = new Xamarin.Forms.Button
            {
                Text = TranslationManager.Instance.GetTranslation("init_config_manual_btn"),
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = ColorCollections.ButtonBG,
            };
            _manualConfigureButton.Clicked += ManualConfigureButton_Clicked;

            if(showCameraScanning)
            {
                // The image is square, sized to a fifth of the screen width, so a screen 1080 wide
                // gives a 216 by 216 image.
                double imageSize = DependencyService.Get<IPlatformSpecificCommonFunctions>().GetScreenSize().Width / 5;
                CameraScannerButton = new Image
                {
                    Source = ImageSource.FromResource("SyvaZa.WarehouseInsight.Resources.camerascanimage.png"),
                    Margin = new Thickness(0, 30, 0, 0),
                    WidthRequest = imageSize,
                    HeightRequest = imageSize
                };
                            
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += async (s, e) =>
                {
                    // Without camera permission the user first sees an explanation and then the
                    // platform permission request; the scan below is started after that either
                    // way.
                    if (!DependencyService.Get<ICameraScannerOverlay>().IsPermissionGranted())
                    {
                        // The translated text carries literal backslash-n and backslash-u2022
                        // sequences, which are turned into real line breaks and bullet characters
                        // before display.
                        var msg = TranslationManager.Instance.GetTranslation("config_use_camera_permission_prompt").Replace("\\n", Environment.NewLine);
                        msg = msg.Replace("\\u2022", "•");
                        await Messages.ShowMessage(this, msg);
                        DependencyService.Get<ICameraScannerOverlay>().RequestPermissions();
                    }

                    // Selects the camera as the scan source before starting the scan; a resulting
                    // barcode reaches this page through KeyManager_BarcodeEntered while the page
                    // is showing.
                    ConfigManager.Instance.UseCameraScanner = true;
                    await App.KeyManager.Scan();

                };
                CameraScannerButton.GestureRecognizers.Add(tapGestureRecognizer);
            }

            StackLayout theSwitchLayout = new StackLayout
            {
                Children =
                {
                    new Label {
                        Text = TranslationManager.Instance.GetTranslation("init_config_prompt1"),
                        TextColor = Color.Black,
                        HorizontalTextAlignment = TextAlignment.Center,
                    },
                    new Label {
                        Text = TranslationManager.Instance.GetTranslation("init_config_prompt2"),
                        TextColor = Color.Black,
                        HorizontalTextAlignment = TextAlignment.Center
                    }
                },
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            if (showCameraScanning)
            {
                theSwitchLayout.Children.Add(CameraScannerButton);
                theSwitchLayout.Children.Add(new Label
                {
                    Text = TranslationManager.Instance.GetTranslation("init_config_camera_prompt"),
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center
                });
            }
            StackLayout theStackLayout = new StackLayout
            {
                Children =
                {
                    new Image
                    {
                        Source = "warehouseinsightlogo.png",
                        HeightRequest = 100,
                        WidthRequest = 100
                    },
                    theSwitchLayout,
                    _manualConfigureButton
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 30, 10, 10)


            };

            Content = theStackLayout;
        }

        protected override void OnAppearing()
        {
            // Subscribing here and unsubscribing in OnDisappearing limits barcode handling to
            // while this page is shown, and keeps handlers from stacking up when the page
            // reappears.
            App.KeyManager.BarcodeEntered += KeyManager_BarcodeEntered;
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.KeyManager.BarcodeEntered -= KeyManager_BarcodeEntered;
            base.OnDisappearing();
        }

        async void ManualConfigureButton_Clicked(object sender, EventArgs e)
        {
            // Disabling the button first stops a second tap from popping again. The result is set
            // only after the pop finishes, so the caller resumes with this page gone and receives
            // true, meaning it should go on to configure manually.
            _manualConfigureButton.IsEnabled = false;
            await Application.Current.MainPage.Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
            _tcs.SetResult(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Back navigation completes the caller's task with false, the same value a successful
            // configuration scan gives.
            _tcs.SetResult(false);
            return base.OnBackButtonPressed();
        }

        private async void KeyManager_BarcodeEntered(object sender, BarcodeScannedEventArgs e)
        {
            try
            {
                // Parses the last scan with its letter case kept; any barcode that is not a
                // ConfigurationBarcode is ignored and the page stays open.
                Barcode b = await BarcodeFactory.GetBarcode(App.KeyManager.LastScannedBarcodeWithCase, false, null, true);
                if(b is ConfigurationBarcode)
                {
                    ConfigManager.Instance.ApplyConfigBarcode(b as ConfigurationBarcode, FileManager.Instance);
                    await Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
                    _tcs.SetResult(false); //we do not need to send them to the config page since the configuration barcode will configure everything and we don't want to popup the configure email dialog
                }
            }
            catch(Exception ex)
            {
                // Errors from parsing, applying the configuration or navigating are reported on
                // this page instead of escaping the async void handler.
                WMDMExceptionHandle.ShowErrorMessage(this, "InitializeConfigPage", ex, true);
            }
        }

        /// <summary>
        /// The push is not awaited, so the task is returned at once and completes only when the
        /// page sets a result.
        /// </summary>
        public static Task<bool> ShowInitializeConfigPage(string specialInstructions, bool showCameraScanning)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            Application.Current.MainPage.Navigation.PushAsync(new InitializeConfigPage(tcs, specialInstructions, showCameraScanning), ConfigManager.Instance.ShowPageAnimations);
            return tcs.Task;
        }
    }
}
