/*
 * Turns a raw scanned string into a typed Barcode object. GetBarcodeType recognizes a leading
 * %code% prefix case-insensitively and hands back the rest of the string. GetBarcode then builds
 * the matching subclass, and for license plates, locations and plain text it can fetch extra data
 * through asynchronous lookups when decodeScans is true. The four-argument overload wraps the core
 * one and falls back to a TextOnlyBarcode when unprefixed text fails to decode. A null result
 * means nothing usable was built, for example an invalid license plate or plain text with decoding
 * off.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class BarcodeFactory
    {
        /// <summary>
        /// The private constructor means the class is used only through its static methods.
        /// </summary>
        private BarcodeFactory() { }

        /// <summary>
        /// Core entry point. Exceptions from the subclass constructors or the lookups propagate to
        /// the caller, and the wrapper overload relies on that to choose its fallback. pageContext
        /// is only passed on for unprefixed text.
        /// </summary>
        public static async Task<Barcode> GetBarcode(string scannedBarcode, Dictionary<string, object> pageContext, bool decodeScans = true)
        {
            App.Logger.Trace("Start BarcodeFactory::GetBarcode");
            Barcode resultBarcode = null;
            bool logBarcodeScan = true;

            // Strip out control characters (from GS1-128 barcodes)
            scannedBarcode = new string(scannedBarcode.Where(c => !char.IsControl(c)).ToArray());

            scannedBarcode.ToLower();
            // Starts as the full scan; GetBarcodeType replaces it with the text after the prefix
            // when a prefix matches.
            string barcodeDataWithoutPrefix = scannedBarcode;
            switch (GetBarcodeType(scannedBarcode, ref barcodeDataWithoutPrefix))
            {
                case BarcodeType.AssemblyOrder:
                    resultBarcode = new AssemblyOrderBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.Badge:
                    logBarcodeScan = false; // Don't allow badges to be Logged via Barcode so we don't cause a loop where logging a barcode requires a badge bug the badge invokes the Log in the first place
                    resultBarcode = new BadgeBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.Bin:
                    resultBarcode = new BinBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.Configuration:
                    resultBarcode = new ConfigurationBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.InventoryCountSheet:
                    resultBarcode = new CountBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.InventoryCountTag:
                    resultBarcode = new TagBarcode(barcodeDataWithoutPrefix);
                    // Tag scans are kept out of the debug log as well.
                    logBarcodeScan = false;
                    break;

                case BarcodeType.LicensePlate:
                    // With decoding on, an invalid plate leaves resultBarcode null, while a valid
                    // one is built and its header data loaded before returning. With decoding off,
                    // the plate is built without any check or lookup.
                    if (decodeScans)
                    {
                        if (await DataUtils.IsLicensePlateValid(barcodeDataWithoutPrefix))
                        {
                            resultBarcode = new LPBarcode(barcodeDataWithoutPrefix);
                            await ((LPBarcode)resultBarcode).GetLPData();
                        }
                    }
                    else
                    {
                        resultBarcode = new LPBarcode(barcodeDataWithoutPrefix);
                    }
                    break;

                case BarcodeType.LicensePlateTemplate:
                    resultBarcode = new LPTemplateBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.Location:
                    resultBarcode = new LocationBarcode(barcodeDataWithoutPrefix);
                    // Location settings are fetched only when decoding; otherwise only
                    // LocationCode is set.
                    if (decodeScans)
                    {
                        await ((LocationBarcode)resultBarcode).GetLocationData();
                    }
                    break;

                case BarcodeType.ProductionOrder:
                    resultBarcode = new ProductionBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.PurchaseOrder:
                    resultBarcode = new PurchaseBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.SalesOrder:
                    resultBarcode = new SalesBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.TransferOrder:
                    resultBarcode = new TransferBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.WarehouseActivity:
                    resultBarcode = new ActivityBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.WarehouseReceipt:
                    resultBarcode = new ReceiptBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.WarehouseShipment:
                    resultBarcode = new ShipmentBarcode(barcodeDataWithoutPrefix);
                    break;

                case BarcodeType.Text:
                    // Item or Bin
                    if (decodeScans)
                    {
                        // Uses the cleaned full scan, since unprefixed text has nothing to strip.
                        // With decoding off nothing is built here and the method returns null.
                        resultBarcode = await DataUtils.QueryForBinOrItem(scannedBarcode, pageContext);
                    }
                    break;
            }

            // Logging happens after construction, so a scan whose parsing threw is never logged by
            // this method.
            if (logBarcodeScan)
            {
                App.Logger.Debug("Barcode scanned: {0}", scannedBarcode);
            }

            App.Logger.Trace("Stop BarcodeFactory::GetBarcode");

            return resultBarcode;
        }

        /// <summary>
        /// Wrapper overload with optional arguments. If the core call throws and the scan has no
        /// recognized prefix, the raw text comes back as a TextOnlyBarcode when defaultTextOnly is
        /// true. A prefixed scan, or any failure with defaultTextOnly false, rethrows.
        /// </summary>
        public static async Task<Barcode> GetBarcode(string scannedBarcode, bool defaultTextOnly = true, Dictionary<string, object> pageContext = null, bool decodeScans = true)
        {
            Barcode resultBarcode = null;
            try
            {
                resultBarcode = await GetBarcode(scannedBarcode, pageContext, decodeScans);
            }
            catch (Exception e)
            {
                string barcodeNoPrefix = "";
                // The type is worked out again here because the core method's stripped copy of the
                // data is not available in this scope.
                BarcodeType type = GetBarcodeType(scannedBarcode, ref barcodeNoPrefix);
                if ((defaultTextOnly) && (type == BarcodeType.Text))
                {
                    resultBarcode = new TextOnlyBarcode(scannedBarcode);
                }
                else
                {
                    throw e;
                }
            }

            return resultBarcode;
        }

        /// <summary>
        /// Matches prefixes against a lowercased copy but removes characters from the original, so
        /// the data keeps its case: "%LOC%Main" gives Location with data "Main". The count removed
        /// equals the prefix length. Every prefix ends in '%', so none is the start of another and
        /// the order of checks does not change the result. With no match the type is Text and the
        /// data is the whole input; a null input throws.
        /// </summary>
        public static BarcodeType GetBarcodeType(string scannedBarcode, ref string barcodeDataOut)
        {
            barcodeDataOut = scannedBarcode;

            string scanString = scannedBarcode.ToLower();

            // IndexOf returning 0 means the prefix sits at the very start; the same text appearing
            // later in the scan does not count.
            if (scanString.IndexOf("%a%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 3);
                return BarcodeType.WarehouseActivity;
            }

            else if (scanString.IndexOf("%b%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 3);
                return BarcodeType.Bin;
            }

            else if (scanString.IndexOf("%c%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 3);
                return BarcodeType.InventoryCountSheet;
            }

            else if (scanString.IndexOf("%p%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 3);
                return BarcodeType.ProductionOrder;
            }

            else if (scanString.IndexOf("%r%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 3);
                return BarcodeType.WarehouseReceipt;
            }

            else if (scanString.IndexOf("%wr%") == 0)
            {
                // Both "%r%" and "%wr%" map to WarehouseReceipt; the longer prefix removes four
                // characters instead of three.
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.WarehouseReceipt;
            }

            else if (scanString.IndexOf("%ao%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.AssemblyOrder;
            }

            else if (scanString.IndexOf("%t%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 3);
                return BarcodeType.TransferOrder;
            }

            else if (scanString.IndexOf("%s%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 3);
                return BarcodeType.SalesOrder;
            }

            else if (scanString.IndexOf("%so%") == 0)
            {
                // Both "%s%" and "%so%" map to SalesOrder, each removing its own length.
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.SalesOrder;
            }

            else if (scanString.IndexOf("%po%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.PurchaseOrder;
            }

            else if (scanString.IndexOf("%ws%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.WarehouseShipment;
            }

            else if (scanString.IndexOf("%tg%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.InventoryCountTag;
            }

            else if (scanString.IndexOf("%bg%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.Badge;
            }

            else if (scanString.IndexOf("%lp%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 4);
                return BarcodeType.LicensePlate;
            }

            else if (scanString.IndexOf("%lpt%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 5);
                return BarcodeType.LicensePlateTemplate;
            }

            else if (scanString.IndexOf("%loc%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 5);
                return BarcodeType.Location;
            }

            else if (scanString.IndexOf("%config%") == 0)
            {
                barcodeDataOut = scannedBarcode.Remove(0, 8);
                return BarcodeType.Configuration;
            }

            return BarcodeType.Text;
        }
    }
}
