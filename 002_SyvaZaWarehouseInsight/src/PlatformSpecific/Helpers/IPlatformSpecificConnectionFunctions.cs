/*
 * Declares platform queries for connectivity, host name, IP and MAC address, device ID and
 * operating system.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	public interface IPlatformSpecificConnectionFunctions
	{
		bool GetIsConnected();
		string DetermineDeviceHostName();
		string DetermineIpAddress();
		string GetMacAddress();
		string GetDeviceID();
		string GetOperatingSystem();
	}
}
