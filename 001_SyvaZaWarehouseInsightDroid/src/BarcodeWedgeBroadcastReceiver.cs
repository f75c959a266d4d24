/*
 * Receives broadcast intents from a barcode-wedge scanner and hands the scanned text to the app's
 * key manager. The constructor sets the name of the intent extra that holds the barcode. When an
 * intent lacks that extra and trace logging is on, all of the intent's extras are logged instead.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace SyvaZa.WarehouseInsight.Droid
{
    public class BarcodeWedgeBroadcastReceiver : BroadcastReceiver
    {
        private string IntentBarcode { get; set; }

        public BarcodeWedgeBroadcastReceiver(string intentBarcode)
        {
            this.IntentBarcode = intentBarcode;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            var barcode = intent.GetStringExtra(this.IntentBarcode);
            if (!string.IsNullOrEmpty(barcode))
            {
                // Store the value in a handy place, in case they need it later
                App.KeyManager.LastScannedBarcode = barcode;
                App.KeyManager.LastScannedBarcodeWithCase = barcode;

                // The event is raised after both stored fields are set, so handlers that read
                // LastScannedBarcode already see this scan.
                App.KeyManager.OnBarcodeEntered(this, barcode);
            }
            // This will log the Intent details when it has trouble reading the barcode
            else if (App.Logger.IsTraceEnabled())
            {
                LogIntentExtras(intent);
            }
        }

        public void LogIntentExtras(Intent intent)
        {
            Bundle bundle = intent.Extras;
            if (bundle == null)
            {
                return;
            }

            // Logs every extra as a key and value pair. A null value is passed to the trace as
            // null.
            foreach (string key in bundle.KeySet())
            {
                var value = bundle.Get(key);
                App.Logger.Trace("Intent Extra: [{0}] = [{1}]", key, value?.ToString());
            }
            return;
        }
    }
}
