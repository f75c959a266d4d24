// Stand-in for the Android API: Android.App (Activity and its lifecycle, Application).
// The host drives the lifecycle through the Perform* methods, as Android's Instrumentation does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Context
    {
        /// <summary>
        /// The application context, made when the first activity is created.
        /// </summary>
        public static Context Context { get; private set; }

        internal static void EnsureCreated()
        {
            if (Context == null)
            {
                Context = new Application();
            }
        }
    }

    public class Activity : Context
    {
        private static readonly List<Activity> s_running = new List<Activity>();

        /// <summary>
        /// Host side: the created, not yet destroyed activities, the foreground one last.
        /// </summary>
        public static IReadOnlyList<Activity> Running
        {
            get { return s_running; }
        }

        /// <summary>
        /// Host side: the top activity, or null when none runs.
        /// </summary>
        public static Activity Foreground
        {
            get { return s_running.LastOrDefault(); }
        }

        /// <summary>
        /// Host side: StartActivityForResult calls waiting for the host to answer them.
        /// </summary>
        public static readonly List<ActivityResultRequest> PendingResults = new List<ActivityResultRequest>();

        /// <summary>
        /// Host side: RequestPermissions calls waiting for the host to answer them.
        /// </summary>
        public static readonly List<PermissionRequest> PendingPermissionRequests = new List<PermissionRequest>();

        public Activity()
        {
            Window = new Window(this);
        }

        public bool IsResumed { get; private set; }

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Host side: starts the activity marked [Activity(MainLauncher = true)] in the assemblies:
        /// creates and resumes it now, on the calling (UI) thread.
        /// </summary>
        public static Activity StartLauncher(params Assembly[] assemblies)
        {
            Type type = assemblies.SelectMany(a => a.GetTypes())
                .First(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            return Launch(new Intent(null, type));
        }

        internal static Activity Launch(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            Activity current = Foreground;
            if (current != null && current.IsResumed)
            {
                current.PerformPause();
            }
            if (current != null && current.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                current.Finish();
            }
            activity.PerformCreate(null);
            activity.PerformResume();
            return activity;
        }

        public Intent Intent { get; private set; }

        public Window Window { get; }

        public void PerformCreate(Bundle savedInstanceState)
        {
            Application.EnsureCreated();
            s_running.Add(this);
            OnCreate(savedInstanceState);
        }

        public void PerformResume()
        {
            OnResume();
            IsResumed = true;
        }

        public void PerformPause()
        {
            OnPause();
            IsResumed = false;
        }

        public void PerformDestroy()
        {
            OnDestroy();
            s_running.Remove(this);
            UnregisterAllReceivers();
        }

        /// <summary>
        /// Host side: delivers an activity result, as Android does when the started screen returns.
        /// </summary>
        internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data)
        {
            OnActivityResult(requestCode, resultCode, data);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        /// <summary>
        /// Android's default: a key event goes to OnKeyDown or OnKeyUp by its action.
        /// </summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }

        /// <summary>
        /// Android's default: Back is tracked on the way down and acted on when released.
        /// </summary>
        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            return keyCode == Keycode.Back;
        }

        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return false;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        /// <summary>
        /// Ends the activity on the UI thread after the current work: pause if resumed, destroy, and
        /// resume the one below it.
        /// </summary>
        public void Finish()
        {
            if (IsFinishing)
            {
                return;
            }
            IsFinishing = true;
            Looper.MainLooper.Post(() =>
            {
                if (IsResumed)
                {
                    PerformPause();
                }
                PerformDestroy();
                Activity top = Foreground;
                if (top != null && !top.IsResumed)
                {
                    top.PerformResume();
                }
            });
        }

        /// <summary>
        /// The screen the intent asks for (a system settings screen here) is the host's to answer:
        /// the request waits in PendingResults.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            PendingResults.Add(new ActivityResultRequest(this, intent, requestCode));
        }

        /// <summary>
        /// Asks the user; when all are granted already, Android answers at once (on the UI thread).
        /// Otherwise the request waits in PendingPermissionRequests for the host.
        /// </summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var request = new PermissionRequest(this, permissions, requestCode);
            if (permissions.All(p => CheckSelfPermission(p) == Permission.Granted))
            {
                Looper.MainLooper.Post(() => request.Complete(true));
            }
            else
            {
                PendingPermissionRequests.Add(request);
            }
        }
    }

    /// <summary>
    /// Host side: a StartActivityForResult call; Complete gives the activity its result.
    /// </summary>
    public sealed class ActivityResultRequest
    {
        internal ActivityResultRequest(Activity activity, Intent intent, int requestCode)
        {
            Activity = activity;
            Intent = intent;
            RequestCode = requestCode;
        }

        public Activity Activity { get; }
        public Intent Intent { get; }
        public int RequestCode { get; }

        public void Complete(Result result, Intent data)
        {
            Activity.PendingResults.Remove(this);
            Activity.DispatchActivityResult(RequestCode, result, data);
        }
    }

    /// <summary>
    /// Host side: a RequestPermissions call; Complete answers it for every permission asked.
    /// </summary>
    public sealed class PermissionRequest
    {
        internal PermissionRequest(Activity activity, string[] permissions, int requestCode)
        {
            Activity = activity;
            Permissions = permissions;
            RequestCode = requestCode;
        }

        public Activity Activity { get; }
        public string[] Permissions { get; }
        public int RequestCode { get; }

        public void Complete(bool grant)
        {
            foreach (string permission in Permissions)
            {
                if (grant)
                {
                    Context.DeniedPermissions.Remove(permission);
                }
                else
                {
                    Context.DeniedPermissions.Add(permission);
                }
            }
            Activity.PendingPermissionRequests.Remove(this);
            Activity.OnRequestPermissionsResult(RequestCode, Permissions, Permissions.Select(p => Activity.CheckSelfPermission(p)).ToArray());
        }
    }
}
