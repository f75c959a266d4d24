/*
 * Returns scanner settings for a manufacturer and model through ref parameters, so any value the
 * caller passes in stays unless the implementation overwrites it.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
    public interface IConfigureDevice
	{
		void ConfigureDevice(string manufacturer, string model, ref string intentActionOut, ref string intentCategoryOut, ref string intentBarcodeStringOut, ref string prefixOut, ref string suffixOut, ref string specialInstructions, ref bool showCameraScanning);
	}
}
