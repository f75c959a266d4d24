// Stand-in for the Android API: Android.OS (Bundle, Build.VERSION).
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    public interface IBinder : IJavaObject
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public ICollection<string> KeySet()
        {
            return _values.Keys;
        }

        public Java.Lang.Object Get(string key)
        {
            string value;
            // The stored string comes back wrapped in a JavaObject, where Xamarin.Android would
            // give a Java.Lang.String.
            return _values.TryGetValue(key, out value) && value != null ? new JavaObject(value) : null;
        }

        public string GetString(string key)
        {
            string value;
            return _values.TryGetValue(key, out value) ? value : null;
        }

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The device's API level; the host may set it before starting the app.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        LollipopMr1 = 22,
        M = 23,
        N = 24,
        NMr1 = 25,
        O = 26,
        OMr1 = 27,
        P = 28,
        Q = 29,
        R = 30
    }
}
