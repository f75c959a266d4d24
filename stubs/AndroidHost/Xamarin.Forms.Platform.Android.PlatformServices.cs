// Stand-in for the Android side of the Xamarin.Forms package: its IPlatformServices (Device's
// services) and the animation Ticker, both running on the main Looper.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Looper = global::Android.OS.Looper;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly Dictionary<NamedSize, double> s_namedSizes = new Dictionary<NamedSize, double>
        {
            [NamedSize.Default] = 14,
            [NamedSize.Micro] = 10,
            [NamedSize.Small] = 14,
            [NamedSize.Medium] = 17,
            [NamedSize.Large] = 22,
            [NamedSize.Body] = 14,
            [NamedSize.Header] = 96,
            [NamedSize.Title] = 24,
            [NamedSize.Subtitle] = 16,
            [NamedSize.Caption] = 12
        };

        internal AndroidPlatformServices()
        {
        }

        /// <summary>
        /// Host side: set when the app asked to quit (Application.Quit).
        /// </summary>
        public bool QuitRequested { get; private set; }

        public bool IsInvokeRequired
        {
            get { return !Looper.MainLooper.IsCurrentThread; }
        }

        public string RuntimePlatform
        {
            get { return Device.Android; }
        }

        public OSAppTheme RequestedTheme
        {
            // Always Light in this stub, whatever the device's night mode; Xamarin.Forms on
            // Android reads the night-mode bits of the current configuration's UI mode.
            get { return OSAppTheme.Light; }
        }

        public void BeginInvokeOnMainThread(Action action)
        {
            Looper.MainLooper.Post(action);
        }

        /// <summary>
        /// Runs the callback on the UI thread after each interval while it returns true.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Looper.MainLooper.PostDelayed(() =>
            {
                if (callback())
                {
                    StartTimer(interval, callback);
                }
            }, interval);
        }

        public Ticker CreateTicker()
        {
            return new LooperTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(input)));
        }

        public string GetMD5Hash(string input)
        {
            return Hex(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(input)));
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            // A fixed table in this stub: targetElementType and useOldSizes are ignored, while
            // Xamarin.Forms on Android returns other sizes when useOldSizes is true.
            return s_namedSizes[size];
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// A plain estimate of a text view's size: about 0.55 em a character, 1.2 em a line,
        /// wrapped to the width given; other elements have no native size.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text;
            double fontSize;
            double padding;
            switch (view)
            {
                case Label label:
                    text = label.Text ?? label.FormattedText?.ToString();
                    fontSize = label.FontSize;
                    padding = 0;
                    break;
                case Button button:
                    text = button.Text;
                    fontSize = button.FontSize;
                    padding = 12;
                    break;
                case Entry entry:
                    text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                    fontSize = entry.FontSize;
                    padding = 12;
                    break;
                default:
                    return new SizeRequest(Size.Zero);
            }
            double width = (text ?? "").Length * fontSize * 0.55;
            int lines = 1;
            double maxWidth = widthConstraint - 2 * padding;
            if (maxWidth > 0 && width > maxWidth)
            {
                lines = (int)Math.Ceiling(width / maxWidth);
                width = maxWidth;
            }
            return new SizeRequest(new Size(width + 2 * padding, lines * fontSize * 1.2 + 2 * padding));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                HttpResponseMessage response = await client.GetAsync(uri, cancellationToken);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
            }
        }

        /// <summary>
        /// Nothing in the app uses Forms' isolated storage (UriImageSource's cache).
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // This stub throws, unlike Xamarin.Forms on Android, which returns a store backed by
            // the app's isolated storage.
            throw new NotSupportedException("Isolated storage is not provided by this host.");
        }

        /// <summary>
        /// Device.OpenUri: a view intent for the Uri, as Forms starts it on Android.
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            global::Android.App.Application.Context.StartActivity(new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, global::Android.Net.Uri.Parse(uri.AbsoluteUri)));
        }

        public void QuitApplication()
        {
            QuitRequested = true;
        }

        private static string Hex(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Ticks about every 16 ms on the UI thread while enabled (while an animation runs).
    /// </summary>
    internal sealed class LooperTicker : Ticker
    {
        private bool _enabled;
        private bool _scheduled;

        protected override void EnableTimer()
        {
            _enabled = true;
            Schedule();
        }

        protected override void DisableTimer()
        {
            _enabled = false;
        }

        private void Schedule()
        {
            if (!_scheduled)
            {
                _scheduled = true;
                Looper.MainLooper.PostBusy(Tick, TimeSpan.FromMilliseconds(16));
            }
        }

        private void Tick()
        {
            _scheduled = false;
            if (!_enabled)
            {
                return;
            }
            SendSignals(-1);
            if (_enabled)
            {
                Schedule();
            }
        }
    }
}
