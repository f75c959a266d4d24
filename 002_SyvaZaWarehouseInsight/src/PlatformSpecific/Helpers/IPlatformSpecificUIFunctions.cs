/*
 * Declares keyboard show and hide, and a toggle that takes the current visibility.
 */
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	public interface IPlatformSpecificUIFunctions
	{
		bool ToggleKeyboard(bool keyboardVisible);
		void ShowKeyboard();
		void HideKeyboard();
	}
}
