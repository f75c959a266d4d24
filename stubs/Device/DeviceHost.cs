// Stand-in for the handheld device (see Handheld.cs): the part that lives in the device's own
// AppDomain. It owns the UI thread, runs the commands on it and plays the renderers' part.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using SyvaZa.WarehouseInsight.Droid;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;
using AndroidApplication = Android.App.Application;
using Application = Xamarin.Forms.Application;

namespace Device
{
    public sealed class DeviceHost : MarshalByRefObject
    {
        /// <summary>
        /// Longer than the app's own waits (Task.Delay up to 500 ms) and keystroke timers.
        /// </summary>
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(700);
        private static readonly TimeSpan CommandTimeout = TimeSpan.FromMinutes(2);

        private sealed class Request
        {
            public Func<object> Work;
            public object Result;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        }

        private readonly BlockingCollection<Request> _requests = new BlockingCollection<Request>();
        private readonly HashSet<Element> _attached = new HashSet<Element>();
        private readonly List<object> _alerts = new List<object>();
        private List<Page> _chain = new List<Page>();
        private VisualElement _focused;
        private Application _app;
        private bool _updating;
        private bool _dirty;
        private int _idleWorkers;
        private Thread _thread;
        private volatile bool _stopped;
        private volatile bool _quit;
        private volatile string _screen = "";

        public string Screen
        {
            get { return _screen; }
        }

        public bool HasQuit
        {
            get { return _quit; }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void Start(string filesDir)
        {
            _thread = new Thread(Loop) { Name = "main", IsBackground = true };
            _thread.Start();
            Invoke(() => Boot(filesDir));
        }

        public void Stop()
        {
            _stopped = true;
            _thread.Join(TimeSpan.FromSeconds(5));
        }

        public string Do(string command)
        {
            return _quit ? "the device has quit" : (string)Invoke(() => Execute(command.Trim()));
        }

        public string ClipboardText()
        {
            return (string)Invoke(() => ((ClipboardManager)AndroidApplication.Context?.GetSystemService(Context.ClipboardService))?.Text);
        }

        public string[] StartedIntents()
        {
            return Invoke(() => Context.StartedSystemIntents.Select(i => i.ToString()).ToArray()) as string[] ?? new string[0];
        }

        public string GrantOverlayPermission()
        {
            return Do("allow");
        }

        private object Invoke(Func<object> work)
        {
            var request = new Request { Work = work };
            _requests.Add(request);
            return request.Done.Wait(CommandTimeout) ? request.Result : "device: no answer within " + CommandTimeout.TotalSeconds + " s (the UI thread is busy)";
        }

        /// <summary>
        /// The UI thread: runs requests and, between them, the work that comes due.
        /// </summary>
        private void Loop()
        {
            Looper.PrepareMainLooper();
            while (!_stopped)
            {
                TimeSpan? due = Looper.MainLooper.NextDueIn;
                int wait = due == null ? 20 : (int)Math.Min(20, due.Value.TotalMilliseconds);
                Request request;
                if (_requests.TryTake(out request, wait))
                {
                    try
                    {
                        request.Result = request.Work();
                    }
                    catch (Exception e)
                    {
                        request.Result = "device: " + e;
                    }
                    request.Done.Set();
                }
                else
                {
                    RunQuiet(null);
                }
            }
        }

        private string Boot(string filesDir)
        {
            Directory.CreateDirectory(filesDir);
            Context.FilesDirPath = filesDir;

            var culture = new CultureInfo("en-US");
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            Xamarin.Essentials.DeviceInfo.Manufacturer = "Generic";
            Xamarin.Essentials.DeviceInfo.Model = "Handheld";
            Xamarin.Essentials.DeviceInfo.Name = "handheld";

            // As logcat would, the device reports every exception that reaches the UI thread's loop,
            // also those the app marks handled.
            AndroidEnvironment.UnhandledExceptionRaiser += (sender, e) => Console.Error.WriteLine("device: exception on the UI thread: " + e.Exception);

            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _alerts.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _alerts.Add(args));

            _idleWorkers = BusyWorkers();
            Act(() => Activity.StartLauncher(typeof(MainActivity).Assembly));
            Settle();
            return Render();
        }

        private string Execute(string command)
        {
            int space = command.IndexOf(' ');
            string verb = space < 0 ? command : command.Substring(0, space);
            string text = space < 0 ? "" : command.Substring(space + 1).Trim();

            _idleWorkers = BusyWorkers();
            if (_alerts.Count > 0 && (verb == "tap" || verb == "fill" || verb == "type" || verb == "menu"))
            {
                return "an alert is open: answer it first";
            }

            string refused;
            switch (verb)
            {
                case "tap":
                    refused = Tap(text);
                    break;
                case "fill":
                    refused = Fill(text);
                    break;
                case "key":
                    refused = Key(text);
                    break;
                case "type":
                    refused = Type(text);
                    break;
                case "intent":
                    refused = Broadcast(text);
                    break;
                case "camera":
                    refused = Camera(text);
                    break;
                case "draw":
                    refused = Draw(text);
                    break;
                case "answer":
                    refused = Answer(text);
                    break;
                case "menu":
                    refused = Menu();
                    break;
                case "back":
                    refused = Key("Back");
                    break;
                case "pause":
                    refused = Lifecycle(false);
                    break;
                case "resume":
                    refused = Lifecycle(true);
                    break;
                case "wait":
                    refused = Wait(text);
                    break;
                case "allow":
                    refused = Allow();
                    break;
                case "quit":
                    refused = Quit();
                    break;
                default:
                    return "unknown command: " + command;
            }
            if (refused != null)
            {
                return refused;
            }
            Settle();
            return Render();
        }

        private string Tap(string text)
        {
            Target target = Target.Find(Read().Taps, text);
            if (target == null)
            {
                return "not on screen: " + text;
            }
            if (!target.Enabled)
            {
                return "not enabled: " + text;
            }
            Act(() => target.Act(null));
            return null;
        }

        private string Fill(string text)
        {
            int equals = text.IndexOf('=');
            if (equals < 0)
            {
                return "fill needs NAME = TEXT";
            }
            string name = text.Substring(0, equals).Trim();
            string value = text.Substring(equals + 1).Trim();
            Target target = Target.Find(Read().Fields, name);
            if (target == null)
            {
                return "not on screen: " + name;
            }
            if (!target.Enabled)
            {
                return "not enabled: " + name;
            }
            string refused = null;
            Act(() => refused = target.Act(value));
            return refused;
        }

        /// <summary>
        /// A key pressed and released, through the activity as Android delivers it. An open alert
        /// takes Back (cancelled) and keeps every other key from the activity.
        /// </summary>
        private string Key(string name)
        {
            Keycode code;
            if (!Enum.TryParse(name, true, out code))
            {
                return "unknown key: " + name;
            }
            if (_alerts.Count > 0)
            {
                if (code != Keycode.Back)
                {
                    return "an alert is open: answer it first";
                }
                object alert = _alerts[_alerts.Count - 1];
                _alerts.Remove(alert);
                Act(() => Close(alert, null));
                return null;
            }
            return Press(new KeyEvent(KeyEventActions.Down, code), new KeyEvent(KeyEventActions.Up, code));
        }

        /// <summary>
        /// Each character as a keyboard wedge sends it: the key of a US keyboard that types it (with
        /// Shift where needed) and the character itself.
        /// </summary>
        private string Type(string text)
        {
            foreach (char c in text)
            {
                Keycode code;
                bool shift;
                KeyFor(c, out code, out shift);
                MetaKeyStates meta = shift ? MetaKeyStates.ShiftOn : MetaKeyStates.None;
                string refused = Press(new KeyEvent(KeyEventActions.Down, code, c, meta), new KeyEvent(KeyEventActions.Up, code, c, meta));
                if (refused != null)
                {
                    return refused;
                }
                RunQuiet(null);
            }
            return null;
        }

        private string Press(KeyEvent down, KeyEvent up)
        {
            Activity activity = Activity.Foreground;
            if (activity == null || !activity.IsResumed)
            {
                return "the app is not in the foreground";
            }
            Act(() => activity.DispatchKeyEvent(down));
            Act(() => activity.DispatchKeyEvent(up));
            return null;
        }

        private static void KeyFor(char c, out Keycode code, out bool shift)
        {
            const string plain = "`-=[]\\;',./";
            const string shifted = "~_+{}|:\"<>?";
            const string shiftedDigits = ")!@#$%^&*(";
            Keycode[] punctuation = { Keycode.Grave, Keycode.Minus, Keycode.Equals, Keycode.LeftBracket, Keycode.RightBracket, Keycode.Backslash, Keycode.Semicolon, Keycode.Apostrophe, Keycode.Comma, Keycode.Period, Keycode.Slash };

            shift = char.IsUpper(c) || shifted.IndexOf(c) >= 0 || shiftedDigits.IndexOf(c) >= 0;
            char lower = char.ToLowerInvariant(c);
            if (lower >= 'a' && lower <= 'z')
            {
                code = Keycode.A + (lower - 'a');
            }
            else if (c >= '0' && c <= '9')
            {
                code = Keycode.Num0 + (c - '0');
            }
            else if (shiftedDigits.IndexOf(c) >= 0)
            {
                code = Keycode.Num0 + shiftedDigits.IndexOf(c);
            }
            else if (plain.IndexOf(c) >= 0 || shifted.IndexOf(c) >= 0)
            {
                code = punctuation[Math.Max(plain.IndexOf(c), shifted.IndexOf(c))];
            }
            else
            {
                code = c == ' ' ? Keycode.Space : c == '\t' ? Keycode.Tab : Keycode.Unknown;
            }
        }

        /// <summary>
        /// The scanner's broadcast, as the app's configuration tells the scanner to send it.
        /// </summary>
        private string Broadcast(string text)
        {
            if (AndroidApplication.Context == null)
            {
                return "the app is not running";
            }
            ConfigManager config = ConfigManager.Instance;
            var intent = new Intent(config.AndroidIntentAction);
            if (!string.IsNullOrEmpty(config.AndroidIntentCategory))
            {
                intent.AddCategory(config.AndroidIntentCategory);
            }
            intent.PutExtra(config.AndroidIntentBarcodeString, text);
            AndroidApplication.Context.SendBroadcast(intent);
            return null;
        }

        private string Camera(string text)
        {
            ZXingScannerPage scanner = Chain().OfType<ZXingScannerPage>().LastOrDefault();
            if (scanner == null)
            {
                return "no camera scanner is open";
            }
            Act(() => scanner.ReadBarcode(text));
            return null;
        }

        /// <summary>
        /// One pen stroke through the points "X,Y X,Y ..." on the signature pad of the top page.
        /// </summary>
        private string Draw(string text)
        {
            Page top = Chain().LastOrDefault();
            SignaturePad.Forms.SignaturePadView pad = top == null ? null : top.Descendants().OfType<SignaturePad.Forms.SignaturePadView>().FirstOrDefault();
            if (pad == null)
            {
                return "no signature pad is open";
            }
            var points = new List<Point>();
            foreach (string pair in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] xy = pair.Split(',');
                double x, y;
                if (xy.Length != 2 || !double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                {
                    return "draw needs points X,Y X,Y ...";
                }
                points.Add(new Point(x, y));
            }
            Act(() => pad.AddStroke(points));
            return null;
        }

        private string Answer(string text)
        {
            if (_alerts.Count == 0)
            {
                return "no alert is open";
            }
            object alert = _alerts[_alerts.Count - 1];
            string button = Buttons(alert).FirstOrDefault(b => b == text) ?? Buttons(alert).FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            if (button == null)
            {
                return "not on the alert: " + text;
            }
            _alerts.Remove(alert);
            Act(() => Close(alert, button));
            return null;
        }

        internal static IEnumerable<string> Buttons(object alert)
        {
            var a = alert as AlertArguments;
            var sheet = alert as ActionSheetArguments;
            IEnumerable<string> buttons = a != null ? new[] { a.Accept, a.Cancel } : sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel });
            return buttons.Where(b => b != null);
        }

        /// <summary>
        /// Closes an alert with the pressed button, or with none when Back cancelled it.
        /// </summary>
        private static void Close(object alert, string button)
        {
            var a = alert as AlertArguments;
            if (a != null)
            {
                a.SetResult(button != null && button == a.Accept);
            }
            else
            {
                ((ActionSheetArguments)alert).SetResult(button);
            }
        }

        private string Menu()
        {
            FlyoutPage flyout = _chain.OfType<FlyoutPage>().LastOrDefault();
            if (flyout == null)
            {
                return "no side menu here";
            }
            Act(() => flyout.IsPresented = true);
            return null;
        }

        private string Lifecycle(bool resume)
        {
            Activity activity = Activity.Foreground;
            if (activity == null || activity.IsResumed == resume)
            {
                return resume ? "nothing to resume" : "nothing to pause";
            }
            Act(resume ? (Action)activity.PerformResume : activity.PerformPause);
            return null;
        }

        /// <summary>
        /// The user allows the app to draw over other apps in the system settings and comes back.
        /// </summary>
        private string Allow()
        {
            Android.Provider.Settings.OverlayPermissionGranted = true;
            // Android's settings screen always returns "cancelled".
            foreach (ActivityResultRequest request in Activity.PendingResults.Where(r => r.Intent.Action == "android.settings.action.MANAGE_OVERLAY_PERMISSION").ToList())
            {
                Act(() => request.Complete(Result.Canceled, null));
            }
            return null;
        }

        private string Wait(string text)
        {
            int ms;
            if (!int.TryParse(text, out ms))
            {
                return "wait needs milliseconds";
            }
            Stopwatch clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < ms)
            {
                RunQuiet(null);
                Thread.Sleep((int)Math.Max(1, Math.Min(10, ms - clock.ElapsedMilliseconds)));
            }
            return null;
        }

        private string Quit()
        {
            foreach (Activity activity in Activity.Running.Reverse().ToList())
            {
                if (activity.IsResumed)
                {
                    Act(activity.PerformPause);
                }
                Act(activity.PerformDestroy);
            }
            _quit = true;
            return null;
        }

        /// <summary>
        /// Runs the queued work until the app is idle (no UI work queued, no more background work
        /// running than before the command) and the top page no longer changes.
        /// </summary>
        private void Settle()
        {
            for (int round = 0; round < 100; round++)
            {
                // The queue is checked after the workers, as a finishing worker posts its continuation.
                if (RunQuiet(Quiet) && BusyWorkers() <= _idleWorkers && Looper.MainLooper.NextDueIn != TimeSpan.Zero && !UpdatePages())
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Thread-pool workers running work now (Task.Run, timer callbacks), in the whole process.
        /// </summary>
        private static int BusyWorkers()
        {
            int max, available, io;
            ThreadPool.GetMaxThreads(out max, out io);
            ThreadPool.GetAvailableThreads(out available, out io);
            return max - available;
        }

        /// <summary>
        /// Runs the work that is due, or with a quiet time until idle. False when an exception the
        /// app left unhandled stopped it (it is reported by the handler set in Boot).
        /// </summary>
        private static bool RunQuiet(TimeSpan? quiet)
        {
            try
            {
                if (quiet == null)
                {
                    Looper.MainLooper.RunDue();
                }
                else
                {
                    Looper.MainLooper.RunUntilIdle(quiet.Value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs work the device starts on the UI thread (a tap, a key, a lifecycle step); an
        /// exception it throws is reported and does not stop the device.
        /// </summary>
        private static void Act(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("device: exception on the UI thread: " + e);
            }
        }

        /// <summary>
        /// The renderers' part: new pages get their platform, the pages that left the screen
        /// disappear (innermost first) and the new ones appear (outermost first). A change made by
        /// an Appearing or Disappearing handler starts the round again. True when the top page
        /// changed.
        /// </summary>
        private bool UpdatePages()
        {
            if (_updating)
            {
                _dirty = true;
                return true;
            }
            _updating = true;
            bool changed = false;
            try
            {
                do
                {
                    _dirty = false;
                    changed |= UpdatePagesOnce();
                }
                while (_dirty);
            }
            finally
            {
                _updating = false;
            }
            return changed;
        }

        private bool UpdatePagesOnce()
        {
            Application app = Application.Current;
            if (app?.MainPage != null)
            {
                if (_app != app)
                {
                    // Android's platform shows a modal page and the page under it at once; other
                    // navigation is shown on the UI thread right after.
                    _app = app;
                    app.ModalPushed += (sender, e) => UpdatePages();
                    app.ModalPopped += (sender, e) => UpdatePages();
                    app.PropertyChanged += (sender, e) => PostUpdate(e.PropertyName == nameof(Application.MainPage));
                }
                Attach(app.MainPage);
                foreach (Page modal in app.MainPage.Navigation.ModalStack)
                {
                    Attach(modal);
                }
            }

            List<Page> chain = Shown(Chain());
            if (chain.SequenceEqual(_chain))
            {
                return false;
            }
            List<Page> old = _chain;
            _chain = chain;
            for (int i = old.Count - 1; i >= 0 && !_dirty; i--)
            {
                if (!chain.Contains(old[i]))
                {
                    Act(old[i].SendDisappearing);
                }
            }
            foreach (Page page in chain.Where(p => !old.Contains(p)))
            {
                if (_dirty)
                {
                    break;
                }
                Act(page.SendAppearing);
            }
            return true;
        }

        private void PostUpdate(bool navigated)
        {
            if (navigated)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => UpdatePages());
            }
        }

        /// <summary>
        /// The pages on screen from the outside in: the top modal page (else the main page), then
        /// each container's current page (a navigation page's top, a side-menu page's detail).
        /// </summary>
        private static List<Page> Chain()
        {
            var chain = new List<Page>();
            Application app = Application.Current;
            if (!(Activity.Foreground is FormsAppCompatActivity) || app?.MainPage == null)
            {
                return chain;
            }
            Page page = app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;
            while (page != null)
            {
                chain.Add(page);
                var container = page as IPageContainer<Page>;
                page = container != null ? container.CurrentPage : (page as FlyoutPage)?.Detail;
            }
            return chain;
        }

        /// <summary>
        /// The pages whose views are in the window: the chain, with a side-menu page's menu page
        /// beside its detail (Android keeps the closed drawer attached, so the menu page appears too).
        /// </summary>
        private static List<Page> Shown(List<Page> chain)
        {
            return chain.SelectMany(p => p is FlyoutPage flyout && flyout.Flyout != null ? new[] { p, flyout.Flyout } : new[] { p }).ToList();
        }

        /// <summary>
        /// What a renderer does when it is made for an element: a page gets its platform (so its
        /// alerts show), a side-menu page closes its open menu on Back, and every element can take
        /// focus. Elements added later are attached as they come.
        /// </summary>
        private void Attach(Element element)
        {
            if (!_attached.Add(element))
            {
                return;
            }
            var page = element as Page;
            if (page != null)
            {
                page.IsPlatformEnabled = true;
                page.DescendantAdded += (sender, e) => Attach(e.Element);
                var navigation = page as NavigationPage;
                if (navigation != null)
                {
                    navigation.Pushed += (sender, e) => PostUpdate(true);
                    navigation.Popped += (sender, e) => PostUpdate(true);
                    navigation.PoppedToRoot += (sender, e) => PostUpdate(true);
                }
                var flyout = page as FlyoutPage;
                if (flyout != null)
                {
                    flyout.PropertyChanged += (sender, e) => PostUpdate(e.PropertyName == nameof(FlyoutPage.Detail));
                    flyout.BackButtonPressed += (sender, e) =>
                    {
                        if (flyout.IsPresented && !flyout.ShouldShowSplitMode)
                        {
                            flyout.IsPresented = false;
                            e.Handled = true;
                        }
                    };
                }
            }
            var visual = element as VisualElement;
            if (visual != null)
            {
                visual.FocusChangeRequested += OnFocusChangeRequested;
            }
            foreach (Element child in element.LogicalChildren.ToList())
            {
                Attach(child);
            }
        }

        /// <summary>
        /// One element has focus at a time; a hidden or disabled one cannot take it.
        /// </summary>
        private void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            var element = (VisualElement)sender;
            if (e.Focus)
            {
                if (!element.IsVisible || !element.IsEnabled)
                {
                    return;
                }
                if (_focused != null && _focused != element)
                {
                    SetFocused(_focused, false);
                }
                _focused = element;
                SetFocused(element, true);
            }
            else if (_focused == element)
            {
                _focused = null;
                SetFocused(element, false);
            }
            e.Result = true;
        }

        private static void SetFocused(VisualElement element, bool focused)
        {
            // IsFocused is read-only: set through its key, as the renderers do.
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }

        private ScreenReader Read()
        {
            List<Page> chain = Chain();
            string none = Activity.Foreground == null ? "(home screen)" : "(" + Activity.Foreground.GetType().Name + ")";
            return ScreenReader.Read(chain, _alerts, none);
        }

        private string Render()
        {
            _screen = Read().ToString();
            return _screen;
        }
    }
}
