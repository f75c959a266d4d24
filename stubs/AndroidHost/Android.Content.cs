// Stand-in for the Android API: Android.Content, Android.Content.PM and Android.Content.Res
// (Context, broadcasts, intents, permissions, clipboard, resources).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        private sealed class Registration
        {
            public Context Context;
            public BroadcastReceiver Receiver;
            public IntentFilter Filter;
        }

        private static readonly List<Registration> s_receivers = new List<Registration>();
        private static readonly ContentResolver s_contentResolver = new ContentResolver();

        /// <summary>
        /// Host side: the permissions the user has not granted. Every permission is granted unless the
        /// host adds it here or denies it in a PermissionRequest.
        /// </summary>
        public static readonly HashSet<string> DeniedPermissions = new HashSet<string>();

        public ContentResolver ContentResolver
        {
            get { return s_contentResolver; }
        }

        public Resources Resources
        {
            get { return Resources.System; }
        }

        /// <summary>
        /// Host side: the app's private files folder (FilesDir); the host sets it before starting the app.
        /// </summary>
        public static string FilesDirPath { get; set; } = Path.Combine(Path.GetTempPath(), "android-app-files");

        /// <summary>
        /// Host side: intents the app started that name none of its activities (a viewer, an
        /// installer); the app outside is the host's.
        /// </summary>
        public static readonly List<Intent> StartedSystemIntents = new List<Intent>();

        public const string WindowService = "window";
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";

        /// <summary>
        /// Created when first asked for, as Android does.
        /// </summary>
        public Java.IO.File FilesDir
        {
            get
            {
                Directory.CreateDirectory(FilesDirPath);
                return new Java.IO.File(FilesDirPath);
            }
        }

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case WindowService: return WindowManagerImpl.Instance;
                case ClipboardService: return ClipboardManager.Instance;
                case InputMethodService: return Android.Views.InputMethods.InputMethodManager.Instance;
                default: return null;
            }
        }

        public Permission CheckSelfPermission(string permission)
        {
            return DeniedPermissions.Contains(permission) ? Permission.Denied : Permission.Granted;
        }

        /// <summary>
        /// Returns the sticky intent that matches, and nothing here is sticky, so null.
        /// </summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_receivers)
            {
                s_receivers.Add(new Registration { Context = this, Receiver = receiver, Filter = filter });
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (s_receivers)
            {
                if (s_receivers.RemoveAll(r => r.Receiver == receiver) == 0)
                {
                    throw new ArgumentException("Receiver not registered: " + receiver);
                }
            }
        }

        /// <summary>
        /// Delivers the intent on the UI thread to every registered receiver whose filter matches, as
        /// Android does: later, not inside this call.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            List<Registration> targets;
            lock (s_receivers)
            {
                targets = s_receivers.Where(r => r.Filter.Matches(intent)).ToList();
            }
            foreach (Registration target in targets)
            {
                Looper.MainLooper.Post(() =>
                {
                    bool stillRegistered;
                    lock (s_receivers)
                    {
                        stillRegistered = s_receivers.Contains(target);
                    }
                    if (stillRegistered)
                    {
                        target.Receiver.OnReceive(target.Context, intent);
                    }
                });
            }
        }

        /// <summary>
        /// Starts the activity class the intent names, on the UI thread after the current work, as
        /// Android does; any other intent goes to StartedSystemIntents.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            if (intent.ComponentType == null)
            {
                StartedSystemIntents.Add(intent);
                return;
            }
            Looper.MainLooper.Post(() => Activity.Launch(intent));
        }

        internal void UnregisterAllReceivers()
        {
            lock (s_receivers)
            {
                s_receivers.RemoveAll(r => r.Context == this);
            }
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    /// <summary>
    /// The clipboard GetSystemService("clipboard") gives; the host may read or set Text.
    /// </summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Instance = new ClipboardManager();

        public string Text { get; set; }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";

        private readonly List<string> _categories = new List<string>();
        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; private set; }

        public ICollection<string> Categories
        {
            get { return _categories.Count == 0 ? null : _categories; }
        }

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Bundle Extras
        {
            get { return _extras; }
        }

        internal Type ComponentType { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            if (_extras == null)
            {
                _extras = new Bundle();
            }
            _extras.PutString(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras?.GetString(name);
        }

        public override string ToString()
        {
            return $"Intent {{ act={Action} cat={string.Join(",", _categories)} dat={Data} typ={Type} cmp={ComponentType?.FullName} }}";
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();
        private readonly List<string> _categories = new List<string>();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action)
        {
            _actions.Add(action);
        }

        public void AddCategory(string category)
        {
            _categories.Add(category);
        }

        /// <summary>
        /// Android's rule: the intent's action is one of the filter's, and each of the intent's
        /// categories is one of the filter's.
        /// </summary>
        internal bool Matches(Intent intent)
        {
            return _actions.Contains(intent.Action) && (intent.Categories == null || intent.Categories.All(_categories.Contains));
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver()
        {
        }

        /// <summary>
        /// Opens a file: URI; nothing here provides content: URIs.
        /// </summary>
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            if (uri.Scheme != "file")
            {
                throw new FileNotFoundException("No content provider: " + uri);
            }
            return File.OpenRead(uri.Path);
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        private Resources()
        {
        }

        /// <summary>
        /// The one set of resources; the host may change its DisplayMetrics before starting the app.
        /// </summary>
        public static Resources System { get; } = new Resources();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2 };
    }
}
