/*
 * Fills scanner intent, barcode, prefix, suffix and camera settings for the current handset by
 * passing its manufacturer and model to the platform IConfigureDevice service.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
    public class DeviceConfigurator
    {
        /// <summary>
        /// The private constructor leaves only the static method usable.
        /// </summary>
        private DeviceConfigurator()
        {
        }
        public static void AutoConfigureDevice (ref string intentActionOut, 
            ref string intentCategoryOut, 
            ref string intentBarcodeStringOut, 
            ref string prefixOut, 
            ref string suffixOut, 
            ref string specialInstructionsOut, 
            ref bool showCameraScanningOut)
        {
            // Each ref argument carries the caller's current value in and whatever the service
            // assigns back out.
            DependencyService.Get<IConfigureDevice>().ConfigureDevice(DeviceInfo.Manufacturer, 
                DeviceInfo.Model, 
                ref intentActionOut, 
                ref intentCategoryOut, 
                ref intentBarcodeStringOut, 
                ref prefixOut, 
                ref suffixOut, ref 
                specialInstructionsOut, 
                ref showCameraScanningOut);
        }
    }
}
