/*
 * Declares calls that hide or show the on-screen keyboard.
 */
namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	public interface IKeyboardHelper
	{
		void HideKeyboard();
		void ShowKeyboard();
	}
}
