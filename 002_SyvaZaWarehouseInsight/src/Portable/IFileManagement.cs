/*
 * Declares awaitable file text loading, embedded resource reading, and saving text to a file.
 */
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable
{
	public interface IFileManagement
	{
		Task<string> LoadTextFromFile(string filename);
		string LoadTextFromResource(string resourcename);
		void SaveTextToFile(string filename, string text);
	}
}
