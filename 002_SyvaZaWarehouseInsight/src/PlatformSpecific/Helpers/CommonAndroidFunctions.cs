/*
 * Thin static wrappers over Xamarin.Forms: the installed app version comes from the platform
 * service, and label font sizes come from the named-size table.
 */
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using Xamarin.Forms.Xaml;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.OfflineApplication;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	static class CommonAndroidFunctions
	{
		public static string GetCachedVersion()
        {
			return DependencyService.Get<IPlatformSpecificCommonFunctions> ().GetCachedVersion ();
        }

        public static double GetLabelSize(Portable.Enums.WMDMNamedSize size)
        {
            // The cast assumes WMDMNamedSize values match NamedSize values numerically.
            return Device.GetNamedSize((NamedSize)size, typeof(Label));
        }
    }
}
