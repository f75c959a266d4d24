/*
 * Declares saving and loading the device configuration file as text.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	public interface IPlatformSpecificConfigurationFunctions
	{
		void SaveDeviceConfigFile(string configText);
		string LoadDeviceConfigFile();
	}
}
