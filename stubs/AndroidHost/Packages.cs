// Stand-in for the Android side of the packages the Android head initialises: Xamarin.Essentials
// (Platform), Plugin.CurrentActivity, ZXing.Net.Mobile (Android and Forms.Android), FFImageLoading
// (Forms renderer) and DevExpress.Mobile (Forms). Without native renderers there is nothing for
// their Init calls to register.
using Android.App;
using Android.OS;
using Android.Content.PM;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }

        /// <summary>
        /// Essentials asks for no permissions in this host, so no request waits for this result.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public sealed class CrossCurrentActivity
    {
        public static CrossCurrentActivity Current { get; } = new CrossCurrentActivity();

        public Activity Activity { get; set; }

        public void Init(Activity activity, Bundle bundle)
        {
            Activity = activity;
        }
    }
}

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        /// <summary>
        /// The scanner page here asks for no camera permission, so no request waits for this result.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }
    }
}

namespace DevExpress.Mobile
{
    public static class Forms
    {
        public static void Init()
        {
        }
    }
}
