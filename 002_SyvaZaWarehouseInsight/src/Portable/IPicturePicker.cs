/*
 * Declares an awaitable call that returns a picked image as a stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable
{
	public interface IPicturePicker
	{
		Task<Stream> GetImageStreamAsync();
	}
}
