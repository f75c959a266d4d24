/*
 * Reads and writes plain clipboard text for the shared code through Android's clipboard service,
 * which is fetched from MainActivity.Instance on every access, so that activity must exist before
 * either method runs.
 */
using Android.Content;
using SyvaZa.WarehouseInsight.Portable;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.ClipboardService_Android))]
namespace SyvaZa.WarehouseInsight.Droid
{
    public class ClipboardService_Android : IClipboardService
    {
        private ClipboardManager Clipboard => (ClipboardManager)MainActivity.Instance.GetSystemService(Context.ClipboardService);

        public string GetTextFromClipboard()
        {
            return Clipboard.Text;
        }

        public void SendTextToClipboard(string text)
        {
            Clipboard.Text = text;
        }
    }
}
