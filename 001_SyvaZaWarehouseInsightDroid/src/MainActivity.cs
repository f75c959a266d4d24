using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using FFImageLoading.Forms.Platform;

using Plugin.CurrentActivity;

using SyvaZa.WarehouseInsight.Droid.HelperClasses;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Library;
using SyvaZa.WarehouseInsight.Library.Extensions;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using ZXing.Net.Mobile.Android;
using ZXing.Net.Mobile.Forms.Android;


namespace SyvaZa.WarehouseInsight.Droid
{
    /// <summary>
    /// Handling screen size and orientation changes itself keeps the activity, and its receiver and
    /// overlay, from being recreated on rotation.
    /// </summary>
    [Activity(Label = "WarehouseInsight", Icon = "@drawable/whi", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        internal static MainActivity Instance { get; private set; }

        private BarcodeWedgeBroadcastReceiver BarcodeWedgeReceiver { get; set; }
        private IntentFilter BarcodeWedgeIntentFilter { get; set; }

        public static readonly int PickImageId = 1000;

        public TaskCompletionSource<Stream> PickImageTaskCompletionSource { set; get; }

        public ImageView ScanButtonOverlay { get; set; }
        private bool WasScanButtonShowing { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // NOTE: This must be before base.OnCreate or the icons get all scaled oddly
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);

            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            DevExpress.Mobile.Forms.Init();

            CachedImageRenderer.Init(true);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            // Set before LoadApplication because App startup and CameraScanner reach the activity
            // through Instance.
            Instance = this;

            // This used to be before the Init() calls, however Xamarin.Forms.Core 2.3.4 made the OnAppCreating(this)
            // call not a static, so we need to init the object, first, before replacing it. Also the ScanBarcode call
            // in App needed to be moved (which was there because the old one called OnAppCreating against the static)
            LoadApplication(new App());

            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.UseWindowSoftInputModeAdjust(Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>(), WindowSoftInputModeAdjust.Resize);

            // Setup unhandled exception handlers BEFORE Core gets oonto any real work.
            // This way, they probably won't get suppressed by the Xamarin.Forms handlers.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            // Initializes access to current activity.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);

            CheckAppPermissions();

            // Remembered so OnResume brings the button back only if it was showing.
            WasScanButtonShowing = ConfigManager.Instance.UseCameraScanner;
            if (ConfigManager.Instance.UseCameraScanner)
            {
                // Not awaited, so OnCreate goes on before the overlay exists.
                CameraScanner.Instance.ShowScanButton();
            }

            BarcodeWedgeReceiver = null;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // This call is needed for XF-Essentials (currently used for TextToSpeech & Phone plugins)
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // This call is needed for the Barcodes (ZXing.Net.Mobile plugin)
            PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // All three handlers get every result; each one ignores request codes it does not own.
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The receiver lives only between OnResume and OnPause, and is registered only when
            // the configured wedge mode is broadcast intent.
            if (BarcodeWedgeReceiver == null && ConfigManager.Instance.BarcodeWedge == BarcodeWedgeType.AndroindIntent)
            {
                RegisterBarcodeReceiver();
            }

            // This is for restarting the app when it got backgrounded via the Phone/OK buttons
            if (ConfigManager.Instance.UseCameraScanner && WasScanButtonShowing)
            {
                CameraScanner.Instance.ShowScanButton();
            }
        }

        public void RegisterBarcodeReceiver()
        {
            try
            {
                // Just in case
                UnregisterBarcodeReciever();

                // Create new object
                BarcodeWedgeReceiver = new BarcodeWedgeBroadcastReceiver(ConfigManager.Instance.AndroidIntentBarcodeString);
                BarcodeWedgeIntentFilter = new IntentFilter(ConfigManager.Instance.AndroidIntentAction);
                BarcodeWedgeIntentFilter.AddCategory(ConfigManager.Instance.AndroidIntentCategory);

                // Start listening for broadcast
                RegisterReceiver(BarcodeWedgeReceiver, BarcodeWedgeIntentFilter);
            }
            catch (Exception e)
            {
                App.Logger.Error("Error creating barcode intent receiver.");
                App.Logger.Error(e.Message);
            }
        }

        public void UnregisterBarcodeReciever()
        {
            if (BarcodeWedgeReceiver != null)
            {
                this.UnregisterReceiver(BarcodeWedgeReceiver);
                BarcodeWedgeReceiver = null;
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            UnregisterBarcodeReciever();

            // Visibility is captured before HideScanButton runs, since hiding would make this read
            // false.
            WasScanButtonShowing = CameraScanner.Instance.IsScanButtonVisible();
            CameraScanner.Instance.SaveButtonLocation();
            CameraScanner.Instance.HideScanButton();
        }

        void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            // Java-side exceptions are logged and left unhandled so the process does not go on
            // in a broken state.
            App.Logger.Error($"Unhandled Exception: {e.Exception?.Message}");
            App.Logger.Error(e.Exception?.StackTrace);
            e.Handled = false;
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            App.Logger.Error($"Unhandled Exception: {ex.Message}");
            App.Logger.Error(ex.StackTrace);
        }

        void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            var ex = e.Exception;
            App.Logger.Error($"Unhandled Exception: {ex.Message}");
            App.Logger.Error(ex.Source);
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent intent)
        {
            base.OnActivityResult(requestCode, resultCode, intent);

            // A cancelled or empty pick completes the task with null so the awaiting code does not
            // hang.
            if (requestCode == PickImageId)
            {
                if ((resultCode == Result.Ok) && (intent != null))
                {
                    Android.Net.Uri uri = intent.Data;
                    Stream stream = ContentResolver.OpenInputStream(uri);

                    // Set the Stream as the completion of the Task
                    PickImageTaskCompletionSource.SetResult(stream);
                }
                else
                {
                    PickImageTaskCompletionSource.SetResult(null);
                }
            }
        }

        // NOTE: We override what happens for key press, too, because it's hard to have one without the other for barcode scanners.
        //       Apparently enter keypress occurs BEFORE simulating the scanners tap, tab, & enter keypresses.
        [Android.Runtime.Register("onKeyDown", "(ILandroid/view/KeyEvent;)Z", "GetOnKeyDown_ILandroid_view_KeyEvent_Handler")]
        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            bool handled = false;
            if (keyCode == Keycode.DpadDown)
            {
                handled = App.KeyManager.ProcessDownKey(null);
            }
            else if (keyCode == Keycode.DpadUp)
            {
                handled = App.KeyManager.ProcessUpKey(null);
            }
            else if (keyCode == Keycode.DpadLeft)
            {
                handled = App.KeyManager.ProcessLeftKey(null);
            }
            else if (keyCode == Keycode.DpadRight)
            {
                handled = App.KeyManager.ProcessRightKey(null);
            }
            else
            {
                char character = (char)e.UnicodeChar;
                string strKeycode = e.KeyCode.ToString();

                App.KeyManager.ProcessKeyPress(character, e.KeyCode.ToString(), e.IsAltPressed, e.IsShiftPressed, e.IsCtrlPressed);
            }
            // Arrow keys the key manager does not handle, and every other key, still go on to the
            // default handling.
            return handled ? handled : base.OnKeyDown(keyCode, e);
        }

        /// <summary>
        /// Intercept all key events.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>True if the enter key was pressed and handled</returns>
        [Android.Runtime.Register("dispatchKeyEvent", "(Landroid/view/KeyEvent;)Z", "GetDispatchKeyEvent_Landroid_view_KeyEvent_Handler")]
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            bool handled = false;

            // Only the Enter release is handled here; the press still passes through to OnKeyDown.
            if ((e.KeyCode == Keycode.Enter) && (e.Action == KeyEventActions.Up))
            {
                KeyPressedEventArgs eventArgs = new KeyPressedEventArgs(e.KeyCode.ToString(), e.IsAltPressed, e.IsCtrlPressed, e.IsShiftPressed);

                App.KeyManager.ProcessEnterKey(this, eventArgs);

                handled = eventArgs.Handled;
            }

            if (handled == true)
            {
                return true;
            }

            return base.DispatchKeyEvent(e);
        }

        public bool CheckAppPermissions()
        {
            if ((int)Build.VERSION.SdkInt < 23 /* 23 is android Marshmallow (6) */ )
            {
                return true;
            }
            else
            {
                // Asks only when neither storage permission is granted; false means a request is
                // pending and the result arrives in OnRequestPermissionsResult with code 100.
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != global::Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != global::Android.Content.PM.Permission.Granted)
                {
                    var permissions = new string[]
                     {
                    Android.Manifest.Permission.ReadExternalStorage,
                    Android.Manifest.Permission.WriteExternalStorage
                     };

                    ActivityCompat.RequestPermissions(this, permissions, 100);
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// Returns the x-platform version of the window manager
        /// </summary>
        /// <returns></returns>
        public IWindowManager GetWindowManager()
        {
            // Gives the window manager that the scan overlay is added to and moved with.
            return this.GetSystemService("window").JavaCast<IWindowManager>();
        }
    }

}
