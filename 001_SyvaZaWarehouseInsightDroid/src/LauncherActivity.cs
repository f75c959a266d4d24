/*
 * Initialises Xamarin.Forms, then loads the configuration, the translations and the profile before
 * handing over to MainActivity and finishing.
 */
using Android.App;
using Android.Content;
using Android.OS;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Droid
{
    /// <summary>
    /// Loads the saved configuration, translations and profile before the first page, then starts
    /// MainActivity.
    /// </summary>
    [Activity(Label = "WarehouseInsight", Icon = "@drawable/whi", Theme = "@style/MainTheme", MainLauncher = true, NoHistory = true)]
    public class LauncherActivity : Activity
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Forms.Init(this, savedInstanceState);
            // Registered right after Forms.Init, so the camera scanner instance is registered
            // before any later step runs.
            DependencyService.RegisterSingleton<ICameraScannerOverlay>(CameraScanner.Instance);

            // OnCreate is async void, so the lifecycle continues while this awaits, and
            // MainActivity starts only once the device config has loaded.
            await ConfigManager.Instance.LoadDeviceConfigFile(FileManager.Instance);
            TranslationManager.Instance.LoadTranslationsFromFile(FileManager.Instance, "SyvaZa.WarehouseInsight.Resources.translations.xml");
            ProfileManager.Instance.LoadProfileDocument();

            StartActivity(new Intent(this, typeof(MainActivity)));
            // Finishing keeps the launcher out of the back stack, matching NoHistory.
            Finish();
        }
    }
}
