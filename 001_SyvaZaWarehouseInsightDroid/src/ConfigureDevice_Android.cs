using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.ConfigureDevice_Android))]
namespace SyvaZa.WarehouseInsight.Droid
{
    /// <summary>
    /// No scanner model has settings of its own here, so the values passed in stay as they are.
    /// </summary>
    public class ConfigureDevice_Android : IConfigureDevice
    {
        public void ConfigureDevice(string manufacturer, string model, ref string intentActionOut, ref string intentCategoryOut, ref string intentBarcodeStringOut, ref string prefixOut, ref string suffixOut, ref string specialInstructions, ref bool showCameraScanning)
        {
        }
    }
}
