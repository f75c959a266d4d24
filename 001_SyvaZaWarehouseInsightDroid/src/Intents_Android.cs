using Android.Content;
using SyvaZa.WarehouseInsight.Droid.HelperClasses;
using SyvaZa.WarehouseInsight.Portable;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.Intents_Android))]
namespace SyvaZa.WarehouseInsight.Droid
{
    public class Intents_Android : IIntents
    {
        public void RunIntent(string uri)
        {
            MainActivity.Instance.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
        }

        /// <summary>
        /// Opens a file of the app's files folder with the app that handles it, e.g. an update package.
        /// </summary>
        public void OpenFile(string filename)
        {
            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(Android.Net.Uri.FromFile(new Java.IO.File(SaveAndLoad_Android.GetPath(filename))), "application/vnd.android.package-archive");
            intent.AddFlags(ActivityFlags.NewTask);
            MainActivity.Instance.StartActivity(intent);
        }
    }
}
