// Stand-in for the Android Support Library API as Xamarin.Android binds it: Android.Support.V4.App,
// .V4.Content and .V7.App.
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return context.CheckSelfPermission(permission);
        }
    }
}

namespace Android.Support.V4.App
{
    public class ActivityCompat : Android.Support.V4.Content.ContextCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // This forwards the request with no API-level check. Before API 23, the library
            // instead reports the current grants to the activity's result callback.
            activity.RequestPermissions(permissions, requestCode);
        }
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Activity
    {
    }
}
