using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Device;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The first start of the app on an empty device and its configuration barcode.
    /// </summary>
    public sealed class FirstRunTests : IDisposable
    {
        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");

        public void Dispose()
        {
            Directory.Delete(_deviceFolder, true);
        }

        [Fact]
        public void EmptyDeviceShowsFirstRunPageAndSavesFirstRunDefaults()
        {
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                // Screens are compared as text: the page title after "==", then its elements, with
                // buttons in parentheses and entry fields in brackets, which is how the taps and
                // fills below name them.
                Assert.Equal("== Device Setup\nThis device is not configured yet.\nScan a configuration barcode to set it up.\n(image)\nTap the camera to scan the barcode.\n(Configure manually)", device.Screen);

                string screen = device.Do("tap Configure manually");
                Assert.StartsWith("== System\nDevice code\n", screen);
                Assert.Contains("Web service URL", screen);

                // Quitting leaves the app for the home screen. Config.xml is read only after the
                // device is disposed, so the first-run defaults must already be on disk by then.
                Assert.Equal("== (home screen)", device.Do("quit"));
            }

            Dictionary<string, string> config = ReadConfig();
            Assert.Equal("1234", config["config_password"]);
            Assert.Equal("2", config["login_mode"]);
            Assert.Equal("1", config["barcode_wedge"]);
            Assert.Equal("<", config["barcode_prefix"]);
            Assert.Equal(">", config["barcode_suffix"]);
            // No barcode was scanned, so no company was written.
            Assert.False(config.ContainsKey("company"));
        }

        [Fact]
        public void TypedConfigurationBarcodeConfiguresDeviceAndSignInLoadsMenu()
        {
            using (var erp = new ErpStandIn())
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                erp.UseSampleData();
                // This is written after UseSampleData, so this reply to event 10 replaces any
                // copied sample file of the same name.
                erp.Reply(10, "<SUCCESS>1</SUCCESS>");

                // The default keyboard wedge reads a barcode between "<" and ">", so the XML in it
                // is HTML-escaped.
                string screen = device.Do("type <" + erp.ConfigBarcode().Replace("<", "&lt;").Replace(">", "&gt;") + ">");
                Assert.StartsWith("== Sign In\nEnter your user name and password.\n[User name: ]\n[Password: ]\n", screen);
                // Scanning the barcode only configures the device; no ERP call is made until the
                // user signs in.
                Assert.Empty(erp.Requests);
                Dictionary<string, string> config = ReadConfig();
                Assert.Equal("CRONUS", config["company"]);
                Assert.Equal(erp.WebService, config["webservice"]);
                Assert.Equal("WH1", config["config_id"]);
                Assert.Equal("1", config["login_mode"]);

                device.Do("fill User name = alice");
                screen = device.Do("fill Password = secret");
                // With an .asmx web service the plain Sign In page is the only one, and the three
                // menu lines come from the sample data.
                Assert.Equal("== Warehouse Insight\n- Receive\n- Count\n- Check\nalice\nCRONUS", screen);
                string[] requests = erp.Requests;
                Assert.StartsWith("10 ", requests[0]);
                Assert.Contains(" user_name=alice ", requests[0]);
                Assert.Contains(" company=CRONUS ", requests[0]);
                // The sign-in is event 10, and the menu load, event 80000 for form 27, is the last
                // call.
                Assert.StartsWith("80000 form_id=27 ", requests.Last());
            }
        }

        [Fact]
        public void BroadcastConfigurationBarcodeReachesFirstRunPage()
        {
            // A Config.xml written before start turns the keyboard wedge off and names the intent
            // action, category and extra that carry the barcode text. It holds no company, so the
            // device still opens on Device Setup.
            File.WriteAllText(Path.Combine(_deviceFolder, "Config.xml"), new XElement("CONFIG",
                Option("barcode_wedge", "0"),
                Option("android_intent_action", "com.example.scanner.SCAN"),
                Option("android_intent_category", "android.intent.category.DEFAULT"),
                Option("android_intent_barcode_string", "barcode_data")).ToString());

            using (var erp = new ErpStandIn())
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                Assert.StartsWith("== Device Setup\n", device.Screen);

                // With the wedge off, the barcode goes in raw and its XML is not HTML-escaped.
                string screen = device.Do("intent " + erp.ConfigBarcode());
                Assert.StartsWith("== Sign In\n", screen);
                Assert.Equal("CRONUS", ReadConfig()["company"]);
            }
        }

        [Fact]
        public void CameraConfigurationBarcodeReachesFirstRunPage()
        {
            using (var erp = new ErpStandIn())
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                // The camera image asks for the overlay permission first, then opens the scanner.
                string screen = device.Do("tap image");
                Assert.EndsWith("\n! Message: Camera scanning needs access to the camera.\n\u2022 Allow it on the next screen. [OK]", screen);
                // OK leaves an untitled page open, and the camera read below goes to it.
                Assert.Equal("== ", device.Do("answer OK"));

                screen = device.Do("camera " + erp.ConfigBarcode());
                Assert.StartsWith("== Sign In\n", screen);
                Dictionary<string, string> config = ReadConfig();
                Assert.Equal("CRONUS", config["company"]);
                // A barcode read by camera also sets use_camera_scanner.
                Assert.Equal("true", config["use_camera_scanner"]);
            }
        }

        [Fact]
        public void BadConfigurationBarcodeShowsInvalidConfigBarcodeAndLogsIt()
        {
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                // The OPTION element is never closed, so the XML in the barcode cannot be parsed.
                string screen = device.Do("type <%config%&lt;ANY&gt;&lt;OPTION key=\"company\"&gt;>");
                Assert.StartsWith("== Device Setup\n", screen);
                // The message shows the barcode's XML unescaped and without its %config% prefix.
                Assert.EndsWith("\n! Error: The configuration barcode is not valid: <ANY><OPTION key=\"company\"> [OK]", screen);

                screen = device.Do("answer OK");
                Assert.StartsWith("== Device Setup\n", screen);
                // After OK the dialog is gone and the page stays on Device Setup.
                Assert.DoesNotContain("! ", screen);
                device.Do("quit");
            }

            // Nothing from the bad barcode reached Config.xml, and the error was written to the
            // device's WMDMLog.txt.
            Assert.False(ReadConfig().ContainsKey("company"));
            Assert.Contains("The configuration barcode is not valid", File.ReadAllText(Path.Combine(_deviceFolder, "WMDMLog.txt")));
        }

        private static XElement Option(string key, string value)
        {
            return new XElement("OPTION", new XAttribute("key", key), new XAttribute("value", value));
        }

        /// <summary>
        /// ToDictionary throws on a repeated key, so each OPTION key must appear once. The indexer
        /// throws KeyNotFoundException for a key that is absent, which is why the tests check
        /// absence with ContainsKey.
        /// </summary>
        private Dictionary<string, string> ReadConfig()
        {
            return XDocument.Load(Path.Combine(_deviceFolder, "Config.xml")).Root.Elements("OPTION")
                .ToDictionary(o => (string)o.Attribute("key"), o => (string)o.Attribute("value"));
        }
    }
}
