/*
 * Declares awaitable text save and load, a file existence check, and appending text or bytes to a
 * named file.
 */
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable
{
	public interface ISaveAndLoad
	{
		Task SaveText(string filename, string text);
		Task<string> LoadText(string filename);
		Task<bool> FileExists(string filename);
		Task AppendTextToFile(string filename, string text);
		Task AppendBytesToFile(string filename, byte[] bytes);
	}
}
