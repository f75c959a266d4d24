using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.ConfigurationChanged_Android))]
namespace SyvaZa.WarehouseInsight.Droid
{
    /// <summary>
    /// After a configuration change the barcode receiver and the camera scan button follow the new
    /// settings.
    /// </summary>
    public class ConfigurationChanged_Android : IConfigurationChanged
    {
        public void ConfigurationChanged()
        {
            MainActivity.Instance.UnregisterBarcodeReciever();
            if (ConfigManager.Instance.BarcodeWedge == BarcodeWedgeType.AndroindIntent)
            {
                MainActivity.Instance.RegisterBarcodeReceiver();
            }

            CameraScanner.Instance.SetOverlayVisible(ConfigManager.Instance.UseCameraScanner);
        }
    }
}
