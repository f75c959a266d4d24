/*
 * Declares running an intent from a URI and opening a file.
 */
namespace SyvaZa.WarehouseInsight.Portable
{
	public interface IIntents
	{
		void RunIntent(string uri);
		void OpenFile(string filename);
	}
}
