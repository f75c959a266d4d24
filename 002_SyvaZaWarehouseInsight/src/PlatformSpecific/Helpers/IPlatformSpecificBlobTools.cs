/*
 * Declares one call that downloads images and returns a string.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	public interface IPlatformSpecificBlobTools
	{
		string DownloadImages();
	}
}
