/*
 * Declares reading text from the clipboard and sending text to it.
 */
namespace SyvaZa.WarehouseInsight.Portable
{
	public interface IClipboardService
	{
		string GetTextFromClipboard();
		void SendTextToClipboard(string text);
	}
}
