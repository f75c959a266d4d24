// Stand-in for the Android API: Android.Widget, .Graphics, .Net, .Net.Wifi, .Provider, .Util and
// Android.Manifest.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Widget
{
    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>
        /// Host side: the drawable id last set.
        /// </summary>
        public int ImageResourceId { get; private set; }

        public void SetImageResource(int resId)
        {
            ImageResourceId = resId;
        }
    }
}

namespace Android.Graphics
{
    public enum Format
    {
        Translucent = -3
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly System.Uri _uri;

        private Uri(System.Uri uri)
        {
            _uri = uri;
        }

        public static Uri Parse(string uriString)
        {
            // System.Uri throws UriFormatException for a relative or malformed string, while
            // Android's Uri.parse does not validate its input and does not throw.
            return new Uri(new System.Uri(uriString));
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri(new System.Uri(file.AbsolutePath));
        }

        public string Scheme
        {
            get { return _uri.Scheme; }
        }

        public string Path
        {
            get { return System.Uri.UnescapeDataString(_uri.AbsolutePath); }
        }

        public override string ToString()
        {
            return _uri.OriginalString;
        }
    }
}

namespace Android.Net.Wifi
{
    public class WifiManager : Java.Lang.Object
    {
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        /// <summary>
        /// Host side: whether the user allowed this app to draw over other apps (off by default).
        /// </summary>
        public static bool OverlayPermissionGranted { get; set; }

        public static bool CanDrawOverlays(Context context)
        {
            return OverlayPermissionGranted;
        }

        public static class Secure
        {
            public const string AndroidId = "android_id";

            private static readonly Dictionary<string, string> s_values = new Dictionary<string, string>
            {
                // A stable 64-bit hex id, like Android's, derived from the machine name.
                [AndroidId] = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)).Take(8).Select(b => b.ToString("x2")))
            };

            public static string GetString(ContentResolver resolver, string name)
            {
                string value;
                return s_values.TryGetValue(name, out value) ? value : null;
            }

            /// <summary>
            /// The host sets the device id with this (AndroidId).
            /// </summary>
            public static bool PutString(ContentResolver resolver, string name, string value)
            {
                // This stores the value and returns true with no permission check. On Android,
                // writing a secure setting needs WRITE_SECURE_SETTINGS, and an app without it gets
                // a SecurityException.
                s_values[name] = value;
                return true;
            }
        }
    }
}
