// Stand-in for the Android API: Android.Views and Android.Views.InputMethods (View, window, window
// manager, key and motion events, soft keyboard).
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
        }

        public event EventHandler Click;

        public event EventHandler<TouchEventArgs> Touch;

        public ViewStates Visibility { get; set; } = ViewStates.Visible;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        /// <summary>
        /// The token of the window the view is attached to; null when not attached.
        /// </summary>
        public Android.OS.IBinder WindowToken { get; internal set; }

        /// <summary>
        /// Raises Click; false when nobody listens, as in Android.
        /// </summary>
        public bool PerformClick()
        {
            if (Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    /// <summary>
    /// An activity's window; its DecorView is the top view and carries the window's token.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        public Window(Context context)
        {
            DecorView = new View(context) { WindowToken = new Android.OS.Binder() };
        }

        public View DecorView { get; }
    }

    public abstract class ViewGroup : View
    {
        protected ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams(int w, int h, WindowManagerTypes type, WindowManagerFlags flags, Android.Graphics.Format format) : base(w, h)
        {
            Type = type;
            Flags = flags;
            Format = format;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public GravityFlags Gravity { get; set; }

        public WindowManagerTypes Type { get; set; }

        public WindowManagerFlags Flags { get; set; }

        public Android.Graphics.Format Format { get; set; }
    }

    public enum WindowManagerTypes
    {
        Phone = 2002,
        ApplicationOverlay = 2038
    }

    [Flags]
    public enum WindowManagerFlags
    {
        NotFocusable = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0
    }

    public interface IWindowManager : IJavaObject
    {
        void AddView(View view, ViewGroup.LayoutParams @params);

        void UpdateViewLayout(View view, ViewGroup.LayoutParams @params);
    }

    /// <summary>
    /// The window manager that GetSystemService("window") gives. Host side: Views lists the windows
    /// added to it, such as overlays.
    /// </summary>
    public sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        private readonly List<View> _views = new List<View>();

        private WindowManagerImpl()
        {
        }

        public static WindowManagerImpl Instance { get; } = new WindowManagerImpl();

        public IReadOnlyList<View> Views
        {
            get { return _views; }
        }

        public void AddView(View view, ViewGroup.LayoutParams @params)
        {
            if (_views.Contains(view))
            {
                throw new InvalidOperationException("View " + view + " has already been added to the window manager.");
            }
            // The view is added whatever its window type, with no check of the draw-over-apps
            // permission. On Android, an overlay type without that permission throws
            // WindowManager.BadTokenException.
            view.LayoutParameters = @params;
            _views.Add(view);
        }

        public void UpdateViewLayout(View view, ViewGroup.LayoutParams @params)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException("View=" + view + " not attached to window manager");
            }
            view.LayoutParameters = @params;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    public sealed class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; private set; }

        public float RawX { get; private set; }

        public float RawY { get; private set; }

        /// <summary>
        /// Nothing here sets these values, so a new instance reads as Down at 0,0 with PointerCount
        /// 0. An Android MotionEvent always has at least one pointer.
        /// </summary>
        public int PointerCount { get; private set; }
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0,
        ShiftOn = 0x1,
        AltOn = 0x2,
        CtrlOn = 0x1000
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) : this(action, code, DefaultChar(code), MetaKeyStates.None)
        {
        }

        /// <summary>
        /// Host side: a key with the character it types and the meta keys held, as a keyboard's
        /// character map would give them.
        /// </summary>
        public KeyEvent(KeyEventActions action, Keycode code, int unicodeChar, MetaKeyStates metaState)
        {
            Action = action;
            KeyCode = code;
            UnicodeChar = unicodeChar;
            MetaState = metaState;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        public int UnicodeChar { get; }

        public MetaKeyStates MetaState { get; }

        public bool IsAltPressed
        {
            get { return (MetaState & MetaKeyStates.AltOn) != 0; }
        }

        public bool IsShiftPressed
        {
            get { return (MetaState & MetaKeyStates.ShiftOn) != 0; }
        }

        public bool IsCtrlPressed
        {
            get { return (MetaState & MetaKeyStates.CtrlOn) != 0; }
        }

        /// <summary>
        /// The character the default keyboard map gives a key without meta keys.
        /// </summary>
        private static int DefaultChar(Keycode code)
        {
            if (code >= Keycode.A && code <= Keycode.Z)
            {
                return 'a' + (code - Keycode.A);
            }
            if (code >= Keycode.Num0 && code <= Keycode.Num9)
            {
                return '0' + (code - Keycode.Num0);
            }
            switch (code)
            {
                case Keycode.Space: return ' ';
                case Keycode.Enter: return '\n';
                case Keycode.Tab: return '\t';
                case Keycode.Comma: return ',';
                case Keycode.Period: return '.';
                case Keycode.Minus: return '-';
                case Keycode.Equals: return '=';
                case Keycode.Slash: return '/';
                case Keycode.Semicolon: return ';';
                case Keycode.Apostrophe: return '\'';
                case Keycode.Grave: return '`';
                case Keycode.LeftBracket: return '[';
                case Keycode.RightBracket: return ']';
                case Keycode.Backslash: return '\\';
                case Keycode.At: return '@';
                case Keycode.Plus: return '+';
                case Keycode.Star: return '*';
                case Keycode.Pound: return '#';
                default: return 0;
            }
        }
    }

    /// <summary>
    /// Android's key codes, with Xamarin.Android's names (ToString gives them).
    /// </summary>
    public enum Keycode
    {
        Unknown = 0,
        SoftLeft = 1,
        SoftRight = 2,
        Home = 3,
        Back = 4,
        Call = 5,
        Endcall = 6,
        Num0 = 7,
        Num1 = 8,
        Num2 = 9,
        Num3 = 10,
        Num4 = 11,
        Num5 = 12,
        Num6 = 13,
        Num7 = 14,
        Num8 = 15,
        Num9 = 16,
        Star = 17,
        Pound = 18,
        DpadUp = 19,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
        DpadCenter = 23,
        VolumeUp = 24,
        VolumeDown = 25,
        Power = 26,
        Camera = 27,
        Clear = 28,
        A = 29,
        B = 30,
        C = 31,
        D = 32,
        E = 33,
        F = 34,
        G = 35,
        H = 36,
        I = 37,
        J = 38,
        K = 39,
        L = 40,
        M = 41,
        N = 42,
        O = 43,
        P = 44,
        Q = 45,
        R = 46,
        S = 47,
        T = 48,
        U = 49,
        V = 50,
        W = 51,
        X = 52,
        Y = 53,
        Z = 54,
        Comma = 55,
        Period = 56,
        AltLeft = 57,
        AltRight = 58,
        ShiftLeft = 59,
        ShiftRight = 60,
        Tab = 61,
        Space = 62,
        Sym = 63,
        Explorer = 64,
        Envelope = 65,
        Enter = 66,
        Del = 67,
        Grave = 68,
        Minus = 69,
        Equals = 70,
        LeftBracket = 71,
        RightBracket = 72,
        Backslash = 73,
        Semicolon = 74,
        Apostrophe = 75,
        Slash = 76,
        At = 77,
        Num = 78,
        Headsethook = 79,
        Focus = 80,
        Plus = 81,
        Menu = 82,
        Notification = 83,
        Search = 84,
        PageUp = 92,
        PageDown = 93,
        Escape = 111,
        ForwardDel = 112,
        CtrlLeft = 113,
        CtrlRight = 114,
        MoveHome = 122,
        MoveEnd = 123,
        Insert = 124,
        F1 = 131,
        F2 = 132,
        F3 = 133,
        F4 = 134,
        F5 = 135,
        F6 = 136,
        F7 = 137,
        F8 = 138,
        F9 = 139,
        F10 = 140,
        F11 = 141,
        F12 = 142
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1
    }

    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2
    }

    /// <summary>
    /// The soft keyboard GetSystemService("input_method") gives. Host side: IsSoftInputShown.
    /// </summary>
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();

        public bool IsSoftInputShown { get; private set; }

        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            // The token and flags are ignored, so any call hides the keyboard. Android hides it
            // only for the window that holds input focus, and with ImplicitOnly it leaves a
            // keyboard that was shown explicitly.
            bool wasShown = IsSoftInputShown;
            IsSoftInputShown = false;
            return wasShown;
        }

        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
            IsSoftInputShown = !IsSoftInputShown;
        }
    }
}
