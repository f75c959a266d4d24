/*
 * Checks the scanner input routes of a configured device: keystroke timing, broadcast intents and
 * the camera overlay. It also covers configuration barcodes read on the landing page and how scans
 * decode into barcode types on a workflow screen. Start writes Config.xml directly instead of
 * scanning a configuration barcode, so no sign-in is needed. Scans and Config read back what the
 * device sent as event 700 requests and what it saved. Here the ErpStandIn is a field created and
 * given sample data per test instance and disposed together with the device folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Device;
using Xunit;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The scanner modes on a configured device (the timer wedge, the broadcast receiver, the
    /// camera scan button), the landing page's configuration barcode and the barcode types.
    /// </summary>
    public sealed class ScanningTests : IDisposable
    {
        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");
        /// <summary>
        /// Created before the constructor runs; disposed in Dispose before the device folder is
        /// removed.
        /// </summary>
        private readonly ErpStandIn _erp = new ErpStandIn();

        public ScanningTests()
        {
            // Sample data is loaded before any test starts a device, because Start expects the
            // sample menu.
            _erp.UseSampleData();
        }

        public void Dispose()
        {
            _erp.Dispose();
            Directory.Delete(_deviceFolder, true);
        }

        /// <summary>
        /// Starts a device configured for the ERP stand-in with no sign-in (login mode 0) and the
        /// given "key=value" options; the sample menu loads.
        /// </summary>
        internal static Handheld Start(string deviceFolder, ErpStandIn erp, params string[] options)
        {
            // Builds one OPTION element per "key=value". The fixed company, web service and
            // login_mode=0 come first and the given options are appended, so a repeated key is
            // written twice.
            var config = new XElement("CONFIG");
            foreach (string option in new[] { "company=CRONUS", "webservice=" + erp.WebService, "login_mode=0" }.Concat(options))
            {
                // Splits at the first "=", so a value such as "Blocked=0" may contain "=". Each
                // option needs an "=", since IndexOf returning -1 makes Substring throw.
                int equals = option.IndexOf('=');
                config.Add(new XElement("OPTION", new XAttribute("key", option.Substring(0, equals)), new XAttribute("value", option.Substring(equals + 1))));
            }
            // Overwrites any Config.xml already in the folder, including one the device rewrote.
            config.Save(Path.Combine(deviceFolder, "Config.xml"));
            Handheld device = Handheld.Start(deviceFolder);
            // With login mode 0, the device opens straight on the landing page.
            Assert.StartsWith("== Warehouse Insight\n", device.Screen);
            return device;
        }

        private static XElement Block(string type, XElement next, params XElement[] values)
        {
            // XElement skips null content, so a null next adds no next element. The values array
            // becomes child elements.
            return new XElement("block", new XAttribute("type", type), values, next == null ? null : new XElement("next", next));
        }

        private string[] Scans()
        {
            // Keeps event 700 requests and takes their second space-separated token. For example,
            // "700 barcode=Item1 ..." gives "barcode=Item1"; a barcode containing a space would be
            // cut there.
            return _erp.Requests.Where(r => r.StartsWith("700 ")).Select(r => r.Split(' ')[1]).ToArray();
        }

        private string Config(string key)
        {
            // Reads the file the device saved. Single throws if the key is missing or present more
            // than once.
            return (string)XDocument.Load(Path.Combine(_deviceFolder, "Config.xml")).Root.Elements("OPTION").Single(o => (string)o.Attribute("key") == key).Attribute("value");
        }

        [Fact]
        public void TimerWedgeSendsAKeyBurstAsBarcodeAndDropsASingleKey()
        {
            using (Handheld device = Start(_deviceFolder, _erp, "barcode_wedge=2", "barcode_keystroke_interval=50"))
            {
                // The five typed keys arrive as one barcode under wedge mode 2.
                device.Do("type Item1");
                Assert.Equal(new[] { "barcode=Item1" }, Scans());

                device.Do("type x");
                // A single typed key is not taken as a scan, so the list is unchanged.
                Assert.Equal(new[] { "barcode=Item1" }, Scans());
            }
        }

        [Fact]
        public void BroadcastReceiverIsGoneWhilePausedAndFollowsAChangedIntentAction()
        {
            // Wedge mode 0, with the intent action, category and extra name the receiver listens
            // for.
            using (Handheld device = Start(_deviceFolder, _erp, "barcode_wedge=0", "android_intent_action=com.example.SCAN",
                "android_intent_category=android.intent.category.DEFAULT", "android_intent_barcode_string=data"))
            {
                device.Do("pause");
                device.Do("intent WHILE-PAUSED");
                device.Do("resume");
                device.Do("intent AFTER-RESUME");
                // The intent sent while paused is never recorded, so only the one after resume
                // reaches event 700.
                Assert.Equal(new[] { "barcode=AFTER-RESUME" }, Scans());

                device.Do("menu");
                device.Do("tap Configure");
                device.Do("menu");
                device.Do("tap Barcoding");
                device.Do("fill Intent Action = com.example.OTHER");
                device.Do("menu");
                device.Do("tap Close");
                // Close asks whether to keep the changes; Yes saves them and returns to the
                // landing page.
                Assert.StartsWith("== Warehouse Insight\n", device.Do("tap Yes"));
                Assert.Equal("com.example.OTHER", Config("android_intent_action"));

                // The device broadcasts with the new action: only a receiver registered again
                // after the change gets it.
                device.Do("intent AFTER-CHANGE");
                // Both scans are recorded in the order sent.
                Assert.Equal(new[] { "barcode=AFTER-RESUME", "barcode=AFTER-CHANGE" }, Scans());
            }
        }

        [Fact]
        public void BarcodingPageAsksForTheOverlayThenTheScanButtonScansAndKeepsItsPlace()
        {
            using (Handheld device = Start(_deviceFolder, _erp))
            {
                device.Do("menu");
                device.Do("tap Configure");
                device.Do("menu");
                device.Do("tap Barcoding");
                string screen = device.Do("tap Use camera scanning");
                // Turning camera scanning on shows the barcode format switches, all starting off,
                // followed by a message about camera access.
                Assert.Contains("\nUse camera scanning <on>\nBarcode formats\n- AZTEC <off>\n", screen);
                Assert.EndsWith("\n! Message: Camera scanning needs access to the camera.\n\u2022 Allow it on the next screen. [OK]", screen);
                device.Do("answer OK");
                // Grants the camera permission that the message announced.
                device.Do("allow");
                Assert.Contains("\n- QR CODE <on>\n", device.Do("tap QR CODE"));
                device.Do("menu");
                device.Do("tap Close");
                // Once saved, the landing page shows the floating scan button as "(overlay)".
                Assert.EndsWith("\nCRONUS\n(overlay)", device.Do("tap Yes"));
                Assert.Equal("true", Config("use_camera_scanner"));
                Assert.Equal("true", Config("barcode_format_qrcode"));

                // Tapping the button opens an empty camera screen.
                Assert.Equal("== ", device.Do("tap overlay"));
                // A camera reading returns to the landing page and is sent like any other scan.
                Assert.StartsWith("== Warehouse Insight\n", device.Do("camera Cam-1"));
                Assert.Equal(new[] { "barcode=Cam-1" }, Scans());

                // Pausing hides the button and writes its position to camerascanner.txt.
                Assert.DoesNotContain("(overlay)", device.Do("pause"));
                Assert.Equal("490,-860", File.ReadAllText(Path.Combine(_deviceFolder, "camerascanner.txt")));
                // Resume brings the button back.
                Assert.EndsWith("\n(overlay)", device.Do("resume"));
            }
        }

        [Fact]
        public void ScanButtonStartsWhereCamerascannerTxtSaysAfterARestart()
        {
            // Written before the device starts, so the saved position is read at startup.
            File.WriteAllText(Path.Combine(_deviceFolder, "camerascanner.txt"), "12,34");
            using (Handheld device = Start(_deviceFolder, _erp, "use_camera_scanner=true"))
            {
                device.Do("allow");
                device.Do("menu");
                // Reload rebuilds the landing page and keeps the button.
                Assert.EndsWith("\n(overlay)", device.Do("tap Reload"));
                device.Do("pause");
            }
            // The position read at start is written back unchanged on pause.
            Assert.Equal("12,34", File.ReadAllText(Path.Combine(_deviceFolder, "camerascanner.txt")));
        }

        [Fact]
        public void LandingConfigBarcodeAsksThePasswordThenSavesAndSignsInAgainWithReload()
        {
            // Wedge mode 1 frames scans with "[" and "]", and a configuration password is set.
            using (Handheld device = Start(_deviceFolder, _erp, "barcode_wedge=1", "barcode_prefix=[", "barcode_suffix=]", "config_password=4321"))
            {
                // The framed scan holds the "%config%" prefix followed by OPTION elements;
                // reload=1 asks for a reload after saving.
                string barcode = "type [%config%<ANY><OPTION key=\"company\" value=\"Fabrikam\"/><OPTION key=\"reload\" value=\"1\"/></ANY>]";
                // Because config_password is set, the barcode is not applied until the password is
                // entered.
                Assert.Equal("== \nConfiguration Password\n(OK)\n(Cancel)\nEnter the configuration password.\n[Password: ]", device.Do(barcode));
                device.Do("fill Password = 1111");
                Assert.EndsWith("\nCRONUS\n! Error: Configuration password incorrect [OK]", device.Do("tap OK"));
                device.Do("answer OK");
                // A wrong password leaves the saved company as it was.
                Assert.Equal("CRONUS", Config("company"));

                // Counted here so the check below only looks at requests made after the correct
                // password.
                int before = _erp.Requests.Length;
                device.Do(barcode);
                device.Do("fill Password = 4321");
                // The right password saves the options, and with reload the landing page shows the
                // new company.
                Assert.EndsWith("\nFabrikam", device.Do("tap OK"));
                Assert.Equal("Fabrikam", Config("company"));
                // The reload requests the menu (event 80000, form 27) again with the new company.
                Assert.Contains(_erp.Requests.Skip(before), r => r.StartsWith("80000 form_id=27 ") && r.Contains(" company=Fabrikam "));
            }
        }

        [Fact]
        public void LandingConfigBarcodeWithNoPasswordSetOrReloadIsOnlySavedAndABadOneIsRefused()
        {
            using (Handheld device = Start(_deviceFolder, _erp, "barcode_wedge=0", "android_intent_action=SCAN", "android_intent_barcode_string=data"))
            {
                int before = _erp.Requests.Length;
                // With no config_password and no reload, the option is saved without a prompt and
                // no request is made.
                Assert.EndsWith("\nCRONUS", device.Do("intent %config%<ANY><OPTION key=\"config_id\" value=\"WH2\"/></ANY>"));
                Assert.Equal("WH2", Config("config_id"));
                Assert.Equal(before, _erp.Requests.Length);

                // Unclosed XML is refused. The message shows the text with its entities decoded.
                Assert.EndsWith("\nCRONUS\n! Error: The configuration barcode is not valid: <ANY><OPTION key=\"company\"> [OK]",
                    device.Do("intent %config%&lt;ANY&gt;&lt;OPTION key=\"company\"&gt;"));
            }
        }

        /// <summary>
        /// A workflow screen shows each scan in its status bar: the barcode's type and the fields
        /// the scan's entry block names.
        /// </summary>
        [Fact]
        public void WorkflowScreenShowsEachPrefixParsedAndTheServerDecodedTypes()
        {
            // Each pair is an entry block type and a status template naming the barcode fields
            // that block's scans carry.
            string[][] entries =
            {
                new[] { "wmdmcontrollerhandledocumentbarcode", "[barcode.DocumentNumber] [barcode.ProdOrderLineNumber] [barcode.Operation] [barcode.SerialNumber] [barcode.LotNumber]" },
                new[] { "wmdmcontrollerhandlebinbarcode", "[barcode.BinNumber]" },
                new[] { "wmdmcontrollerhandletagbarcode", "[barcode.TagBinCode]/[barcode.ShelfNumber]" },
                new[] { "wmdmcontrollerhandlelptemplatescan", "[barcode.TemplateName]" },
                new[] { "wmdmcontrollerhandlelicenseplatescan", "[barcode.LicenseNumber] [barcode.SourceNumber] [barcode.Status] [barcode.LPBinCode] [barcode.LPLineCount]" },
                new[] { "wmdmcontrollerhandlelocationscan", "[barcode.LocationCode] [barcode.LocationName] [barcode.RequireReceive] [barcode.RequireShipment] [barcode.RequirePutAways] [barcode.RequirePicks] [barcode.DirectedPicksAndPutAways] [barcode.BinsMandatoryInLocation]" },
                new[] { "wmdmcontrollerhandleitembarcode", "[barcode.ItemNumber] [barcode.Description] [barcode.BinCode] [barcode.BinQuantity] [barcode.PurchaseUnitOfMeasure]" },
                new[] { "wmdmcontrollertextonlybarcode", "[barcode.OriginalBarcode]" }
            };
            // Builds one chain per pair: entry block, then wmdmbarcodetocontext, then
            // wmdmsetstatus, whose expression is a text block starting with the barcode type.
            _erp.Reply(96001, "workflow", "receive", new XElement("xml", entries.Select(e => Block(e[0],
                Block("wmdmbarcodetocontext", Block("wmdmsetstatus", null, new XElement("value", new XAttribute("name", "expression"),
                    new XElement("block", new XAttribute("type", "text"), new XElement("field", new XAttribute("name", "TEXT"), "[barcode.Type] " + e[1])))))))).ToString());
            // Keeps the columns of the sample form 27 table by cutting the file at "<ROWS>", and
            // gives no rows, so the workflow's menu is empty.
            _erp.Reply(80000, "form_id", "24", File.ReadAllText(Path.Combine(_erp.Folder, "80000.form_id=27.xml")).Split(new[] { "<ROWS>" }, StringSplitOptions.None)[0] + "<ROWS/></TABLE>");
            // An unknown plain barcode gets an error from event 700, so the scan should fall back
            // to text only.
            _erp.Reply(700, "barcode", "NoSuch", "<ERROR>Unknown barcode</ERROR>");
            _erp.Reply(95001, "lp_number", "LP0002", "<ERROR>No such license plate</ERROR>");

            using (Handheld device = Start(_deviceFolder, _erp, "barcode_wedge=0", "android_intent_action=SCAN", "android_intent_barcode_string=data"))
            {
                device.Do("tap Receive");
                // Prefixes sit between "%" signs and match in any case (%s% and %SO%). Values are
                // uppercased (so-1 becomes SO-1), but tag and bin text keep their case. Fields
                // that are empty leave trailing spaces. A tag with no "/" has an empty bin part.
                // The production barcode's op:, sn: and ln: parts fill Operation, SerialNumber and
                // LotNumber.
                string[][] scans =
                {
                    new[] { "%s%so-1", "SalesBarcode SO-1    " },
                    new[] { "%SO%so-2", "SalesBarcode SO-2    " },
                    new[] { "%po%po-1", "PurchaseBarcode PO-1    " },
                    new[] { "%t%to-1", "TransferBarcode TO-1    " },
                    new[] { "%r%re-1", "ReceiptBarcode RE-1    " },
                    new[] { "%wr%re-2", "ReceiptBarcode RE-2    " },
                    new[] { "%ws%sh-1", "ShipmentBarcode SH-1    " },
                    new[] { "%ao%ao-1", "AssemblyOrderBarcode AO-1    " },
                    new[] { "%c%cs-1", "CountBarcode CS-1    " },
                    new[] { "%a%act-1 2", "ActivityBarcode ACT-1    " },
                    new[] { "%p%pr-1 10000 op:10 sn:s1 ln:l1", "ProductionBarcode PR-1 10000 10 S1 L1" },
                    new[] { "%b%a-02", "BinBarcode A-02" },
                    new[] { "%tg%b1/s2", "TagBarcode b1/s2" },
                    new[] { "%tg%s3", "TagBarcode /s3" },
                    new[] { "%lpt%tpl", "LPTemplateBarcode TPL" },
                    new[] { "%lp%lp0001", "LPBarcode LP0001 PO-1001 QUARANTINED A-01 2" },
                    new[] { "%loc%white", "LocationBarcode WHITE Main warehouse True True False True False True" },
                    new[] { "1000", "ItemBarcode 1000 Bicycle A-01 12 BOX" },
                    new[] { "A-01", "BinBarcode A-01" },
                    new[] { "NoSuch", "TextOnlyBarcode NoSuch" }
                };
                foreach (string[] scan in scans)
                {
                    // Each scan's status line is the last line of the screen.
                    Assert.EndsWith("\n" + scan[1], device.Do("intent " + scan[0]));
                }
                // The license plate is looked up through event 95001 and the location through
                // event 601.
                Assert.Contains(_erp.Requests, r => r.StartsWith("95001 lp_number=LP0001 "));
                Assert.Contains(_erp.Requests, r => r.StartsWith("601 temp_loc_code=WHITE "));

                // Without its second part, the activity barcode is rejected and the error echoes
                // the scanned value.
                Assert.EndsWith("\n! Error: Invalid activity barcode [act-1] [OK]", device.Do("intent %a%act-1"));
                device.Do("answer OK");
                // An ERROR element in the 95001 reply is shown as the error.
                Assert.EndsWith("\n! Error: No such license plate [OK]", device.Do("intent %lp%lp0002"));
            }
        }
    }
}
