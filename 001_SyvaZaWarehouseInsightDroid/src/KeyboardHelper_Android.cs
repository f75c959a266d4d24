/*
 * Hides or shows the soft keyboard through the input method service of MainActivity.Instance.
 */
using Android.Content;
using Android.Views.InputMethods;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.KeyboardHelper_Android))]
namespace SyvaZa.WarehouseInsight.Droid
{
    public class KeyboardHelper_Android : IKeyboardHelper
    {
        private InputMethodManager InputMethods => (InputMethodManager)MainActivity.Instance.GetSystemService(Context.InputMethodService);

        public void HideKeyboard()
        {
            // The decor view's window token identifies the activity's window, so hiding works
            // whichever view has focus.
            InputMethods.HideSoftInputFromWindow(MainActivity.Instance.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }

        public void ShowKeyboard()
        {
            // This toggles the keyboard, so calling it while the keyboard is already shown hides
            // it.
            InputMethods.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.None);
        }
    }
}
