// Stand-in for the Android side of the Xamarin.Forms package (Xamarin.Forms.Platform.Android):
// FormsAppCompatActivity and Forms.Init. There are no native renderers: the host reads the
// Xamarin.Forms element tree itself.
using System;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V7.App.AppCompatActivity
    {
        private Application _application;
        private bool _started;

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            Application.Current = application;
            _application = application;
        }

        /// <summary>
        /// The first resume starts the Forms application; later ones resume it.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (_application == null)
            {
                return;
            }
            if (_started)
            {
                _application.SendResume();
            }
            else
            {
                _started = true;
                _application.SendStart();
            }
        }

        protected override void OnPause()
        {
            _application?.SendSleep();
            base.OnPause();
        }

        /// <summary>
        /// Back goes to the top modal page, else the main page; if neither handles it the activity
        /// ends.
        /// </summary>
        public override void OnBackPressed()
        {
            Page mainPage = _application?.MainPage;
            Page modal = mainPage?.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    mainPage.Navigation.PopModalAsync();
                }
                return;
            }
            if (mainPage != null && mainPage.SendBackButtonPressed())
            {
                return;
            }
            base.OnBackPressed();
        }
    }

    /// <summary>
    /// Device.Info from the display metrics.
    /// </summary>
    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private static global::Android.Util.DisplayMetrics Metrics
        {
            get { return global::Android.Content.Res.Resources.System.DisplayMetrics; }
        }

        public override Size PixelScreenSize
        {
            get { return new Size(Metrics.WidthPixels, Metrics.HeightPixels); }
        }

        public override Size ScaledScreenSize
        {
            get { return new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density); }
        }

        public override double ScalingFactor
        {
            get { return Metrics.Density; }
        }
    }

    /// <summary>
    /// The system styles Device.Styles names, sized as Android's text appearances.
    /// </summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(22),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(18),
                [Device.Styles.BodyStyleKey] = LabelStyle(14),
                [Device.Styles.CaptionStyleKey] = LabelStyle(14),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(18),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14)
            };
        }

        private static Style LabelStyle(double fontSize)
        {
            return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// Sets Device.PlatformServices (posting to the main Looper), Device.Info and the idiom (tablet
        /// from 600 dp smallest width, as Android), and registers the system resources.
        /// </summary>
        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Device.PlatformServices = new Platform.Android.AndroidPlatformServices();
            Device.Info = new Platform.Android.AndroidDeviceInfo();
            var metrics = global::Android.Content.Res.Resources.System.DisplayMetrics;
            Device.SetIdiom(Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600 ? TargetIdiom.Tablet : TargetIdiom.Phone);
            DependencyService.Register<Platform.Android.ResourcesProvider>();
        }
    }
}
