using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using SyvaZa.WarehouseInsight.Droid.HelperClasses;

namespace SyvaZa.WarehouseInsight.Droid
{
    /// <summary>
    /// Single instance that owns the floating camera scan button drawn over other apps.
    /// </summary>
    public sealed class CameraScanner : SyvaZa.WarehouseInsight.Portable.ICameraScannerOverlay
    {
        #region Private Properties
        private static readonly CameraScanner _instance = new CameraScanner();
        private ImageView ScanButtonOverlay { get; set; }
        private int ButtonLastX { get; set; }
        private int ButtonLastY { get; set; }
        private int ButtonFirstX { get; set; }
        private int ButtonFirstY { get; set; }
        private bool ButtonMoving { get; set; }
        #endregion

        #region Constructor
        private CameraScanner()
        {
        }
        #endregion

        #region Public Functions
        public static CameraScanner Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Have we been granted permission to display over top of other apps?
        /// </summary>
        /// <returns></returns>
        public bool IsPermissionGranted()
        {
            return Android.Provider.Settings.CanDrawOverlays(MainActivity.Instance);
        }

        /// <summary>
        /// Requests permission to display over top of other apps.
        /// Only works on Android API 23 and up
        /// </summary>
        public void RequestPermissions()
        {
            if (!this.IsPermissionGranted())
            {
                Intent intent = new Intent("android.settings.action.MANAGE_OVERLAY_PERMISSION");
                MainActivity.Instance.StartActivityForResult(intent, 0);
                return;
            }
        }

        /// <summary>
        /// Create the image on the layout and add the handlers
        /// </summary>
        /// <returns>Task - async function</returns>
        private async Task CreateScanButtonOverlay()
        {
            // Touch is hooked as well as Click so that a drag can move the button without it also
            // counting as a scan.
            ScanButtonOverlay = new ImageView(MainActivity.Instance);
            ScanButtonOverlay.SetImageResource(Resource.Drawable.camerascanimage);
            ScanButtonOverlay.Touch += ScanButtonOverlay_Touch;
            ScanButtonOverlay.Click += ScanButton_Click;

            // In Lollipop and later, we need to add over the status bar so we can hide it
            // with the scan guide. Use different windowType value
            var windowOverlayType = WindowManagerTypes.ApplicationOverlay;
            // ApplicationOverlay only exists from Android 8; older versions fall back to the phone
            // window type.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O /* Android 8*/)
            {
                windowOverlayType = WindowManagerTypes.Phone;
            }

            // Default the scan button to 60 dp so it's a good size.
            DisplayMetrics metrics = MainActivity.Instance.Resources.DisplayMetrics;
            // For example, at density 2.0 the button is 120 by 120 pixels.
            int scanSize = Convert.ToInt32(Math.Round(60 * metrics.Density));

            // NotFocusable keeps key and barcode input going to the activity underneath instead of
            // the overlay.
            var param = new WindowManagerLayoutParams(scanSize, scanSize, windowOverlayType, Android.Views.WindowManagerFlags.NotFocusable, Android.Graphics.Format.Translucent);
            param.Gravity = GravityFlags.NoGravity;

            // X and Y are offsets from the gravity origin, and a saved position from an earlier
            // run is reused.
            Xamarin.Forms.Point buttonStartLocation = await GetButtonStartLocation();
            param.X = Convert.ToInt32(buttonStartLocation.X);
            param.Y = Convert.ToInt32(buttonStartLocation.Y);

            // Add to window
            var wm = MainActivity.Instance.GetWindowManager();
            wm.AddView(ScanButtonOverlay, param);
        }

        /// <summary>
        /// Handle draging the scan button around.
        /// We need this because we won't be adding a new page with our handlers on it to the app
        /// So this is the only way to have a draggable button thats available regardless of which page
        /// the app is on.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ScanButtonOverlay_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            // Figure out how far we've moved since we did the initial TouchDown event
            var diffX = ButtonLastX - ButtonFirstX;
            // These differences come from the previous event, so on a Move they trail the current
            // position by one event.
            var diffY = ButtonLastY - ButtonFirstY;

            // Left unhandled unless the button is dragged, so a plain tap still raises Click.
            e.Handled = false;
            switch (e.Event.Action)
            {
                // First touch, store the start coordinates
                case Android.Views.MotionEventActions.Down:
                    ButtonLastX = (int)e.Event.RawX;
                    ButtonLastY = (int)e.Event.RawY;
                    ButtonFirstX = ButtonLastX;
                    ButtonFirstY = ButtonLastY;
                    // Cleared on every new press so a finished drag does not block the next tap.
                    ButtonMoving = false;
                    break;
                // Moving around
                case Android.Views.MotionEventActions.Move:
                    // How far have we moved since the last move?
                    int changeX = (int)e.Event.RawX - ButtonLastX;
                    int changeY = (int)e.Event.RawY - ButtonLastY;
                    // Save for future moves
                    ButtonLastX = (int)e.Event.RawX;
                    ButtonLastY = (int)e.Event.RawY;

                    // Ignore the first bit of a move because Android likes to interpret it
                    // as more of a tap
                    if (Math.Abs(diffX) >= 5 || Math.Abs(diffY) >= 5)
                    {

                        // Count pointers so we don't move around when we're doing two-finger zoom
                        if (e.Event.PointerCount == 1)
                        {
                            var scanButtonParam = (Android.Views.WindowManagerLayoutParams)ScanButtonOverlay.LayoutParameters;

                            scanButtonParam.X += changeX;
                            scanButtonParam.Y += changeY;

                            e.Handled = true;

                            // Move it to the new spot
                            var wm = MainActivity.Instance.GetWindowManager();
                            wm.UpdateViewLayout(ScanButtonOverlay, scanButtonParam);

                            // Set here so the Click raised at the end of the drag does not start a
                            // scan.
                            ButtonMoving = true;
                        }
                    }
                    break;
            }
            return;
        }

        /// <summary>
        /// Create the scan button overlay if needed, and set it to visible
        /// </summary>
        /// <returns></returns>
        public async Task ShowScanButton()
        {
            // Created lazily and only once overlay permission exists; without permission nothing
            // is shown.
            if (Instance.ScanButtonOverlay == null && Instance.IsPermissionGranted())
            {
                await Instance.CreateScanButtonOverlay();
            }

            if (ScanButtonOverlay != null)
            {
                // Only an Invisible view is changed, so a Gone view stays hidden.
                if (ScanButtonOverlay.Visibility.Equals(Android.Views.ViewStates.Invisible))
                {
                    ScanButtonOverlay.Visibility = Android.Views.ViewStates.Visible;
                }
            }
        }

        /// <summary>
        /// Make sure the scan button overlay is set to hidden
        /// </summary>
        public void HideScanButton()
        {
            if (ScanButtonOverlay != null)
            {
                if (ScanButtonOverlay.Visibility.Equals(Android.Views.ViewStates.Visible))
                {
                    ScanButtonOverlay.Visibility = Android.Views.ViewStates.Invisible;
                }
            }
        }

        public void SetOverlayVisible(bool visible)
        {
            if (visible)
            {
                ShowScanButton();
            }
            else
            {
                HideScanButton();
            }
        }

        public bool IsScanButtonVisible()
        {
            if (ScanButtonOverlay != null && ScanButtonOverlay.Visibility == Android.Views.ViewStates.Visible)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save the scan button's location for a restart
        /// </summary>
        public void SaveButtonLocation()
        {
            if (ScanButtonOverlay != null)
            {
                var scanButtonParam = (Android.Views.WindowManagerLayoutParams)ScanButtonOverlay.LayoutParameters;

                SaveAndLoad_Android sal = new SaveAndLoad_Android();
                // Stored as "X,Y" in pixels, the format GetButtonStartLocation parses back.
                sal.SaveText("camerascanner.txt", $"{scanButtonParam.X},{scanButtonParam.Y}");
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Saved location that we moved the scan button to
        /// </summary>
        /// <returns></returns>
        private async Task<Xamarin.Forms.Point> GetButtonStartLocation()
        {
            Xamarin.Forms.Point p = new Xamarin.Forms.Point();

            SaveAndLoad_Android sal = new SaveAndLoad_Android();
            string content = await sal.LoadText("camerascanner.txt");

            // Any content that does not split into exactly two parts, empty content included,
            // falls back to the default position.
            string[] coords = content.Split(',');
            if (coords.Count() == 2)
            {
                // A non-numeric part makes Convert throw, and the exception reaches the caller.
                p.X = Convert.ToInt32(coords[0]);
                p.Y = Convert.ToInt32(coords[1]);
            }
            else
            {
                // If there's no location stored, start in the center of the screen.
                DisplayMetrics screenSize = MainActivity.Instance.Resources.DisplayMetrics;
                // For example, on a 1080 by 1920 screen this gives X = 490 and Y = -860.
                p.X = Convert.ToInt32(screenSize.WidthPixels / 2) - 50;
                p.Y = (Convert.ToInt32(screenSize.HeightPixels / 2) - 100) * -1;
            }

            return p;
        }

        /// <summary>
        /// Handler for when the scan button overlay is clicked.
        /// Don't scan if we're in the middle of moving the button to a new location
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ScanButton_Click(object sender, EventArgs e)
        {
            // No scan while hidden or right after a drag.
            if (ScanButtonOverlay.Visibility == Android.Views.ViewStates.Visible && !ButtonMoving)
            {
                await App.KeyManager.Scan();
            }
        }

        #endregion
    }
}
