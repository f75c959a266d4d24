using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Device;
using Xunit;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The landing jobs: sign-in, the loads after it, the side menu, the configuration pages and
    /// the update.
    /// </summary>
    public sealed class LandingTests : IDisposable
    {
        /// <summary>
        /// The two tiles that Replies sets up, as the landing screen lists them; tests append the
        /// user and company lines after them.
        /// </summary>
        private const string Tiles = "- Receive\n- Count\n";
        /// <summary>
        /// xUnit builds one instance per test, so each test gets its own folder for Config.xml, the
        /// log and the offline files.
        /// </summary>
        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");

        public void Dispose()
        {
            // Recursive, because the device writes files into the folder.
            Directory.Delete(_deviceFolder, true);
        }

        /// <summary>
        /// Login mode 2 is the Windows sign-in: with Remember me on, the first start sends event 5
        /// and stores the domain, name and a password value, so the second start signs in with no
        /// dialog.
        /// </summary>
        [Fact]
        public void WindowsSignInRememberedSignsInWithoutAskingOnTheNextStart()
        {
            using (var erp = new ErpStandIn())
            {
                Replies(erp);
                WriteConfig(_deviceFolder, erp.WebService, 2);
                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    // Remember me starts off, so it must be tapped before the fields are filled
                    // for the credentials to be kept.
                    Assert.StartsWith("== Windows Sign In\nEnter your Windows user name and password.\n[User name: ]\n[Password: ]\nRemember me <off>\n", device.Screen);
                    device.Do("tap Remember me");
                    // The domain\name form is split: the request carries CORP and bob as separate
                    // values.
                    device.Do("fill User name = CORP\\bob");
                    // Filling the last field submits the dialog; the landing screen ends with the
                    // user name and the company.
                    Assert.Equal("== Warehouse Insight\n" + Tiles + "bob\nCRONUS", device.Do("fill Password = secret"));
                }
                // Event 5 carries the domain twice, as the Windows domain and as the default
                // domain.
                Assert.StartsWith("5 default_windows_domain=CORP user_name=bob default_domain=CORP default_password=secret ", erp.Requests[0]);
                Dictionary<string, string> config = ReadConfig(_deviceFolder);
                Assert.Equal("CORP", config["default_windows_domain"]);
                Assert.Equal("bob", config["default_windows_name"]);
                // The stored password is not the typed text.
                Assert.Equal("tfdsfs", config["default_windows_password"]);

                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    Assert.Equal("== Warehouse Insight\n" + Tiles + "bob\nCRONUS", device.Screen);
                }
                // One event 5 per start: the second start signs in from the remembered values.
                Assert.Equal(2, erp.Requests.Count(r => r.StartsWith("5 default_windows_domain=CORP user_name=bob ")));
            }
        }

        /// <summary>
        /// Login mode 1 is the user sign-in: an empty field takes the focus instead of sending, the
        /// server's text is shown without its markup, and a badge scan signs in without saving the
        /// name.
        /// </summary>
        [Fact]
        public void SignInDialogMovesFocusOnEmptyFieldShowsServerRejectionAndTakesBadge()
        {
            using (var erp = new ErpStandIn())
            {
                Replies(erp);
                // The rejection text carries HTML bold tags, which the dialog strips before
                // showing it.
                erp.Reply(10, "<ERROR>User <b>alice</b> is blocked.</ERROR>");
                WriteConfig(_deviceFolder, erp.WebService, 1);
                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    // The empty user name takes the focus, so the next text scan lands in it.
                    string screen = device.Do("fill Password = secret");
                    // One asterisk per typed character: "secret" has six.
                    Assert.StartsWith("== Sign In\nEnter your user name and password.\n[User name: ]\n[Password: ******]\n", screen);
                    // An empty field raises no message box and sends no event 10.
                    Assert.DoesNotContain("!", screen);
                    Assert.DoesNotContain(erp.Requests, r => r.StartsWith("10 "));

                    // The dialog shows the server's text; "login_failed" goes to the log only.
                    screen = device.Do("type <alice>");
                    Assert.StartsWith("== Sign In\nEnter your user name and password.\n[User name: alice]\n[Password: ******]\n", screen);
                    // The bold tags are gone from the shown text.
                    Assert.EndsWith("\n! Error: User alice is blocked. [OK]", screen);
                    Assert.StartsWith("== Sign In\n", device.Do("answer OK"));
                    Assert.Contains("Sign-in failed", File.ReadAllText(Path.Combine(_deviceFolder, "WMDMLog.txt")));

                    erp.Reply(10, "<SUCCESS>1</SUCCESS>");
                    // The badge text arrives wrapped in the wedge's "<" and ">" and carries the
                    // user name and the password value that event 10 then sends.
                    Assert.Equal("== Warehouse Insight\n" + Tiles + "bob\nCRONUS", device.Do("type <%bg%1 bob tfdsfs>"));
                }
                // The badge sign-in sends an empty domain and the password value taken from the
                // badge.
                Assert.StartsWith("10 default_user_domain= user_name=bob password=tfdsfs ", erp.Requests.Last(r => r.StartsWith("10 ")));
                // A badge sign-in leaves the saved user name empty.
                Assert.Equal("", ReadConfig(_deviceFolder)["default_user_name"]);
            }
        }

        /// <summary>
        /// Stored credentials sign in at start; the loads then run in a fixed order, the offline
        /// applications and tiles are saved, and a failing load or a missing server falls back to
        /// them.
        /// </summary>
        [Fact]
        public void LoadsAfterSignInRunInOrderAndSaveOfflineDataThatIsShownWhenTheServerFails()
        {
            // One offline application with one required field; the device saves it to
            // offlinedocuments.xml without change.
            string offlineApps = "<APPLICATIONS><APPLICATION><HEADER><CODE>COUNT</CODE><EVENT_ID>50100</EVENT_ID><AUTO_CLOSE>0</AUTO_CLOSE><ENTRY_MODE>1</ENTRY_MODE><AUTO_SEND>0</AUTO_SEND></HEADER>"
                + "<FIELD><FIELD_NAME>ITEM</FIELD_NAME><FIELD_CAPTION>Item</FIELD_CAPTION><FIELD_PROMPT>Scan</FIELD_PROMPT><DATA_TYPE>0</DATA_TYPE><REQUIRED>1</REQUIRED><OPTION_VALUES/><DEFAULT_VALUE/><REPEAT_MODE>0</REPEAT_MODE></FIELD></APPLICATION></APPLICATIONS>";
            using (var erp = new ErpStandIn())
            {
                Replies(erp);
                // The config reply sets the location to EAST and also brings a quantity behaviour,
                // a find-line template and a culture.
                erp.Reply(600, "<CONFIG><OPTION key=\"loc_code\" value=\"EAST\"/><OPTION key=\"req_bins\" value=\"1\" type=\"B\"/>"
                    + "<QUANTITYBEHAVIOR><config_id>WH1</config_id><item_no>1001</item_no><scan_quantity_behavior>1</scan_quantity_behavior></QUANTITYBEHAVIOR>"
                    + "<FINDLINETEMPLATE><FINDLINETEMPLATEHEADER><APPLICATION_CODE>receive</APPLICATION_CODE><IGNORE_BINS>1</IGNORE_BINS><CONSIDER_QUANTITY>0</CONSIDER_QUANTITY></FINDLINETEMPLATEHEADER>"
                    + "<FINDLINETEMPLATELINE><FIND_ITEM>1</FIND_ITEM><FIND_LOT>1</FIND_LOT></FINDLINETEMPLATELINE></FINDLINETEMPLATE>"
                    + "<CULTURE><CULTURE_NAME>de-DE</CULTURE_NAME></CULTURE></CONFIG>");
                erp.Reply(974, "<EXTENSIONS><EXTENSION><HEADER><CODE>WEIGHT</CODE><NEW_PAGE>0</NEW_PAGE><PAGE_TITLE>Weight</PAGE_TITLE></HEADER>"
                    + "<FIELD><FIELD_NAME>KG</FIELD_NAME><FIELD_CAPTION>Kg</FIELD_CAPTION><DEFAULT_EVENT>0</DEFAULT_EVENT><VALIDATION_EVENT>0</VALIDATION_EVENT><DATA_TYPE>3</DATA_TYPE></FIELD></EXTENSION></EXTENSIONS>");
                // Three fixed names, an inbound and outbound name for each of four kinds (8) and
                // six more: 17 tracking names.
                string[] tracking = new[] { "Specific Tracking", "Info_ Inbound Must Exist", "Info_ Outbound Must Exist" }
                    .Concat(new[] { "Purchase", "Sales", "Manuf_", "Assembly" }.SelectMany(k => new[] { k + " Inbound Tracking", k + " Outbound Tracking" }))
                    .Concat(new[] { "Pos_ Adjmt_ Inb_", "Pos_ Adjmt_ Outb_", "Neg_ Adjmt_ Inb_", "Neg_ Adjmt_ Outb_", "Warehouse", "Transfer" }.Select(k => k + " Tracking")).ToArray();
                // 1 code column plus a lot flag and a serial flag per tracking name gives 35
                // columns; LOTALL has every lot flag 1 and every serial flag 0.
                erp.Reply(962, Table("itemtrackingcodes", new[] { "sItem Tracking Code" }.Concat(tracking.Select(c => "bLot " + c)).Concat(tracking.Select(c => "bSN " + c)).ToArray(),
                    new[] { "LOTALL" }.Concat(tracking.Select(c => "1")).Concat(tracking.Select(c => "0")).ToArray()));
                erp.Reply(96003, "<OVERRIDES><OVERRIDE><CODE>RCV</CODE><APPCODE>receive</APPCODE><EVENT><EVENTTYPE>1</EVENTTYPE><EVENTNAME>a</EVENTNAME><CUSTOMEVENTNAME>b</CUSTOMEVENTNAME><HANDLED>1</HANDLED><EVENTTRIGGER>0</EVENTTRIGGER></EVENT></OVERRIDE></OVERRIDES>");
                erp.Reply(975, offlineApps);
                // The image name matches the icon of the Count tile.
                erp.Reply(973, "<IMAGES><IMAGE><NAME>box</NAME><CONTENT>iVBORw0KGgo=</CONTENT></IMAGE></IMAGES>");
                // With a saved user name and password value the dialog is skipped.
                WriteConfig(_deviceFolder, erp.WebService, 1, "default_user_name", "alice", "default_user_password", "tfdsfs");

                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    Assert.Equal("== Warehouse Insight\n" + Tiles + "alice\nCRONUS", device.Screen);
                }
                string[] requests = erp.Requests;
                // Sign-in, version check and config come first, then the loads, with the menu
                // (80000) last.
                Assert.Equal(new[] { "10", "20", "600", "972", "974", "962", "96003", "975", "973", "80000" }, requests.Select(r => r.Split(' ')[0]));
                Assert.StartsWith("20 file_type=1 ", requests[1]);
                // The config request is sent before the location is known, so loc_code is still
                // empty.
                Assert.Contains(" loc_code= ", requests[2]);
                // Every request after the config reply carries EAST as both loc_code and location.
                Assert.All(requests.Skip(3), r => Assert.Contains(" loc_code=EAST location=EAST ", r));
                Assert.True(XNode.DeepEquals(XElement.Parse(offlineApps), XElement.Load(Path.Combine(_deviceFolder, "offlinedocuments.xml"))));
                // Only the Count tile is saved offline, with its form, custom value, action 7 and
                // icon; the Receive tile is not.
                Assert.Equal("<MENU formid=\"27\" caption=\"Count\" custom1=\"COUNT\" stdaction=\"7\" icon=\"box\" />",
                    XDocument.Load(Path.Combine(_deviceFolder, "offlinemenus.xml")).Descendants("MENU").Single().ToString());

                // A failing load shows the server's text and leaves the saved offline tiles.
                erp.Reply(962, "<ERROR>Tracking codes are locked.</ERROR>");
                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    // Only the saved offline tile is shown, under the server's error.
                    Assert.Equal("== Warehouse Insight\n- Count\n! Error: Tracking codes are locked. [OK]", device.Screen);
                }
                // Loading stops at the failing event: nothing after 962 is sent.
                Assert.Equal("962", erp.Requests.Last().Split(' ')[0]);
            }

            // No server: the stored credentials fail silently, the dialog asks, Back gives the
            // offline tiles.
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                // With no server the stored credentials fail without a message and the dialog
                // asks.
                Assert.StartsWith("== Sign In\n", device.Screen);
                Assert.Equal("== Warehouse Insight\n- Count\nalice\nCRONUS", device.Do("back"));
            }
        }

        /// <summary>
        /// The side menu lists its commands before the tiles; Configure is guarded by
        /// config_password, Reload reruns the loads and Sign out clears the saved credentials.
        /// </summary>
        [Fact]
        public void SideMenuShowsAboutAndLogChecksConfigPasswordReloadsAndSignsOut()
        {
            using (var erp = new ErpStandIn())
            {
                Replies(erp);
                // This translation becomes the sign-in dialog's title, seen after Sign out.
                erp.Reply(972, "<TRANSLATIONS><T n=\"login_title_user\">Staff sign-in</T></TRANSLATIONS>");
                WriteConfig(_deviceFolder, erp.WebService, 1, "default_user_name", "alice", "default_user_password", "tfdsfs", "config_password", "1234", "loglevel", "3");
                // Existing log content that Show log displays as it stands.
                File.WriteAllText(Path.Combine(_deviceFolder, "WMDMLog.txt"), "[2024-01-02 03:04:05.0000]  [Error]\nScanner jammed\n");
                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    // The menu commands come before the tiles.
                    Assert.Equal("== Warehouse Insight\n- Reload\n- Configure\n- Sign out\n- Show log\n- About\n" + Tiles + "alice\nCRONUS", device.Do("menu"));

                    string screen = device.Do("tap About");
                    Assert.StartsWith("== About\n", screen);
                    Assert.Contains("\nWarehouse Insight\nVersion: 1.0.0.0\n", screen);
                    Assert.Contains("\nsupport@helpdesk.example\n", screen);
                    // The device facts come from the simulated handheld.
                    Assert.EndsWith("\nManufacturer: Generic\nModel: Handheld\nDevice Name: handheld\nPlatform: Android", screen);
                    device.Do("back");

                    device.Do("menu");
                    Assert.StartsWith("== Log\n[2024-01-02 03:04:05.0000]  [Error]\nScanner jammed", device.Do("tap Show log"));
                    device.Do("back");

                    device.Do("menu");
                    device.Do("tap Configure");
                    device.Do("fill Password = 4321");
                    // A wrong configuration password shows an error and does not open the pages.
                    Assert.EndsWith("\n! Error: Configuration password incorrect [OK]", device.Do("tap OK"));
                    device.Do("answer OK");

                    device.Do("menu");
                    Assert.Equal("== Warehouse Insight\n" + Tiles + "alice\nCRONUS", device.Do("tap Reload"));
                    // Reload reruns the loads, so the menu event has now been sent twice.
                    Assert.Equal(2, erp.Requests.Count(r => r.StartsWith("80000 ")));

                    device.Do("menu");
                    device.Do("tap Configure");
                    device.Do("fill Password = 1234");
                    device.Do("tap OK");
                    device.Do("menu");
                    device.Do("tap Logging");
                    // Clear log on the Logging page empties the file, so later entries start it
                    // again.
                    Assert.EndsWith("\n! Message: The log was cleared. [OK]", device.Do("tap Clear log"));
                    device.Do("answer OK");
                    device.Do("menu");
                    device.Do("tap Close");
                    device.Do("menu");
                    // The translated title heads the emptied sign-in dialog.
                    Assert.StartsWith("== Staff sign-in\nEnter your user name and password.\n[User name: ]\n[Password: ]\n", device.Do("tap Sign out"));
                    device.Do("fill User name = bob");
                    device.Do("fill Password = secret");
                }
                // What is logged after Clear log starts the file again.
                Assert.StartsWith("[Info]\nLogged In: [bob]", File.ReadAllText(Path.Combine(_deviceFolder, "WMDMLog.txt")), StringComparison.Ordinal);
            }
            Dictionary<string, string> config = ReadConfig(_deviceFolder);
            // Sign out cleared the saved user name and password.
            Assert.Equal("", config["default_user_name"]);
            Assert.Equal("", config["default_user_password"]);
            // The location from the config reply stays in the file.
            Assert.Equal("EAST", config["loc_code"]);
        }

        /// <summary>
        /// Leaving a changed configuration page asks to save and Yes writes Config.xml at once;
        /// Close applies the settings and signs in again.
        /// </summary>
        [Fact]
        public void ConfigurationPagesSaveOnLeavingAndClosingAppliesThemAndSignsInAgain()
        {
            using (var erp = new ErpStandIn())
            {
                Replies(erp);
                WriteConfig(_deviceFolder, erp.WebService, 1, "default_user_name", "alice", "default_user_password", "tfdsfs", "config_password", "1234");
                File.WriteAllText(Path.Combine(_deviceFolder, "WMDMLog.txt"), "Scanner jammed\n");
                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    device.Do("menu");
                    device.Do("tap Configure");
                    device.Do("fill Password = 1234");
                    Assert.StartsWith("== System\n", device.Do("tap OK"));
                    device.Do("fill Company = CRONUS UK");
                    device.Do("menu");
                    // The confirm dialog has an empty title.
                    Assert.Equal("== \nConfirm\n(Yes)\n(No)\nSave Changes?", device.Do("tap Logins"));
                    Assert.StartsWith("== Logins\n", device.Do("tap Yes"));
                    // Yes writes the change before the next page opens.
                    Assert.Equal("CRONUS UK", ReadConfig(_deviceFolder)["company"]);

                    // This clears the saved credentials at once, without a confirm.
                    device.Do("tap Clear saved credentials");
                    Assert.Equal("", ReadConfig(_deviceFolder)["default_user_name"]);
                    Assert.Equal("", ReadConfig(_deviceFolder)["default_user_password"]);

                    device.Do("menu");
                    device.Do("tap Device");
                    device.Do("fill Decimal places = 3");
                    device.Do("menu");
                    device.Do("tap Barcoding");
                    Assert.StartsWith("== Barcoding\n", device.Do("tap Yes"));
                    // Leaving Device saved the decimal places.
                    Assert.Equal("3", ReadConfig(_deviceFolder)["decimal_places"]);
                    // Switching the wedge to an Android intent, with the action, category and the
                    // extra that holds the barcode.
                    device.Do("fill Barcode Wedge = Android Intent");
                    device.Do("fill Intent Action = com.example.SCAN");
                    device.Do("fill Intent Category = android.intent.category.DEFAULT");
                    device.Do("fill Intent Barcode String = data");
                    device.Do("menu");
                    device.Do("tap Logging");
                    Assert.StartsWith("== Logging\n", device.Do("tap Yes"));
                    // Android Intent is stored as 0, where WriteConfig set 1 for the keyboard
                    // wedge.
                    Assert.Equal("0", ReadConfig(_deviceFolder)["barcode_wedge"]);
                    device.Do("fill Log level = Info");

                    Assert.EndsWith("\n! Message: The log was copied to the clipboard. [OK]", device.Do("tap Copy log"));
                    // Copy log puts the whole log file on the clipboard.
                    Assert.Equal("Scanner jammed\n", device.ClipboardText);
                    device.Do("answer OK");
                    Assert.EndsWith("\n! Message: The log was cleared. [OK]", device.Do("tap Clear log"));
                    // Clear log leaves an empty file.
                    Assert.Equal("", File.ReadAllText(Path.Combine(_deviceFolder, "WMDMLog.txt")));
                    device.Do("answer OK");

                    // Closing signs in again: the credentials are gone, so the dialog asks, and a
                    // badge now arrives through the new broadcast settings.
                    device.Do("menu");
                    device.Do("tap Close");
                    // Close asks to save the Logging page, then shows the dialog because the
                    // credentials were cleared.
                    Assert.StartsWith("== Sign In\n", device.Do("tap Yes"));
                    // The badge arrives as an intent through the new broadcast settings and signs
                    // in; the landing shows the new company.
                    Assert.Equal("== Warehouse Insight\n" + Tiles + "alice\nCRONUS UK", device.Do("intent %bg%1 alice tfdsfs"));
                }
                // The sign-in after Close sends the changed company.
                Assert.Contains(" company=CRONUS UK ", erp.Requests.Last());
                // Log level Info is stored as 3.
                Assert.Equal("3", ReadConfig(_deviceFolder)["loglevel"]);
                // With level Info, the info entry written after Close reaches the log.
                Assert.Contains("[Info]\nConfiguration loaded", File.ReadAllText(Path.Combine(_deviceFolder, "WMDMLog.txt")));
            }
        }

        /// <summary>
        /// A newer Android version offers an update: UPDATE downloads it in chunks and opens it,
        /// LATER carries on with the normal loads.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NewerVersionOffersUpdateThatDownloadsChunksAndOpensThemOrLaterLoadsOn(bool update)
        {
            using (var erp = new ErpStandIn())
            {
                Replies(erp);
                erp.Reply(20, "<VERSION><EXTENSION>x.x.x.x</EXTENSION><CONFIGURED>2.0.0.0</CONFIGURED><ANDROID>2.1.0.0</ANDROID><SIZE>4000000</SIZE></VERSION>");
                // Offsets count chunks: offsets 0 and 1 return two bytes each.
                erp.Reply(21, "offset", "0", Convert.ToBase64String(new byte[] { 80, 75 }));
                erp.Reply(21, "offset", "1", Convert.ToBase64String(new byte[] { 3, 4 }));
                // Any other offset gets the empty reply, which ends the download.
                erp.Reply(21, "");
                WriteConfig(_deviceFolder, erp.WebService, 1, "default_user_name", "alice", "default_user_password", "tfdsfs");
                using (Handheld device = Handheld.Start(_deviceFolder))
                {
                    Assert.Equal("== \nUpdate\n(UPDATE)\n(LATER)\nThere is an update available: 2.1.0.0.\nDo you wish to update now?", device.Screen);
                    string screen = device.Do(update ? "tap UPDATE" : "tap LATER");
                    string[] events = erp.Requests.Select(r => r.Split(' ')[0]).ToArray();
                    if (update)
                    {
                        // After UPDATE no loads run, so the landing has no tiles.
                        Assert.Equal("== Warehouse Insight\nalice\nCRONUS", screen);
                        Assert.Equal(new[] { "10", "20", "21", "21", "21" }, events);
                        // The chunk size is half the announced size, 4000000 / 2; the third
                        // request asks for offset 2 and ends the download.
                        Assert.StartsWith("21 chunksize=2000000 file_type=1 offset=2 ", erp.Requests.Last());
                        // The file is the two chunks joined in offset order.
                        Assert.Equal(new byte[] { 80, 75, 3, 4 }, File.ReadAllBytes(Path.Combine(_deviceFolder, "whi_update.apk")));
                        Assert.Contains(device.StartedIntents, i => i.Contains("whi_update.apk"));
                    }
                    else
                    {
                        Assert.Equal("== Warehouse Insight\n" + Tiles + "alice\nCRONUS", screen);
                        // LATER goes on with the same load order as a start with no update.
                        Assert.Equal(new[] { "10", "20", "600", "972", "974", "962", "96003", "975", "973", "80000" }, events);
                        Assert.Empty(device.StartedIntents);
                    }
                }
            }
        }

        /// <summary>
        /// Replies for the sign-in and every load after it, with the two tiles "Receive" (a
        /// workflow) and "Count" (an offline application).
        /// </summary>
        internal static void Replies(ErpStandIn erp)
        {
            // Event 5 is the Windows sign-in and event 10 the user sign-in.
            erp.Reply(5, "<SUCCESS>1</SUCCESS>");
            erp.Reply(10, "<SUCCESS>1</SUCCESS>");
            // An empty version reply offers no update.
            erp.Reply(20, "");
            // The location every later request carries.
            erp.Reply(600, "<CONFIG><OPTION key=\"loc_code\" value=\"EAST\"/></CONFIG>");
            erp.Reply(972, "<TRANSLATIONS/>");
            erp.Reply(974, "<EXTENSIONS/>");
            erp.Reply(962, "<DATASET/>");
            erp.Reply(96003, "");
            erp.Reply(975, "<APPLICATIONS/>");
            erp.Reply(973, "<IMAGES/>");
            // The menu reply is only given for form_id 27.
            erp.Reply(80000, "form_id", "27", Menu(false, "Receive|receive|37|", "Count|COUNT|7|box"));
        }

        /// <summary>
        /// The landing menu (event 80000, form 27), one tile a "caption|custom1|action|icon", with
        /// the Business Central column set when saas is true.
        /// </summary>
        internal static string Menu(bool saas, params string[] tiles)
        {
            // The first five columns depend on saas, then 24 shared ones follow, 29 in all; index
            // 3 is sWebService or sCustom 1, 5 is iStandard Action, 6 is sCaption and the last is
            // sIcon Code.
            string[] columns = (saas ? new[] { "sMenu Usage", "iMenu No_", "iEvent ID", "sCustom 1", "sCustom 2" } : new[] { "sForm ID", "iNode ID", "iNavEventGenID", "sWebService", "sWebService Method" })
                .Concat(new[] { "iStandard Action", "sCaption", "sShortcut", "bRequire Line", "bCheckable", "bRefresh On Success", "bRequire Confirm", "bDisabled",
                    "sText - Title", "sText - Prompt", "sText - Default", "sText - Max Length", "sQty - Title", "sQty - Prompt1", "sQty - Prompt2", "sQty - Prompt3",
                    "sQty - Default", "sQty - Min", "sQty - Max", "sConfirm Title", "sConfirm Message", "iLookup Table", "sLookup Filter", "sIcon Code" }).ToArray();
            string[][] rows = tiles.Select(t =>
            {
                string[] parts = t.Split('|');
                // String columns default to empty, every other type to "0".
                string[] row = columns.Select(c => c[0] == 's' ? "" : "0").ToArray();
                // Column 0 is sForm ID or sMenu Usage, set to form 27 in both sets.
                row[0] = "27";
                // For "Count|COUNT|7|box": row[3] = COUNT, row[5] = 7, row[6] = Count and the last
                // column = box.
                row[3] = parts[1];
                row[5] = parts[2];
                row[6] = parts[0];
                // Each tile needs four parts; a trailing "|" gives an empty icon.
                row[columns.Length - 1] = parts[3];
                return row;
            }).ToArray();
            return Table("menu", columns, rows);
        }

        /// <summary>
        /// A DataSet table; each column is its type code's first letter and its name ("sCaption").
        /// </summary>
        internal static string Table(string id, string[] columns, params string[][] rows)
        {
            // For "sCaption", t is "s" and n and c are "Caption"; each F's index i matches its
            // column's i, so row values are positional, and DisableFormatting keeps the XML on one
            // line.
            return new XElement("TABLE", new XAttribute("id", id),
                new XElement("COLS", columns.Select((c, i) => new XElement("C", new XAttribute("t", c.Substring(0, 1)), new XAttribute("n", c.Substring(1)), new XAttribute("c", c.Substring(1)),
                    new XAttribute("v", 1), new XAttribute("w", 0), new XAttribute("i", i), new XAttribute("e", 0), new XAttribute("eo", ""), new XAttribute("sc", 0)))),
                new XElement("ROWS", rows.Select(r => new XElement("R", new XElement("FIELDS", r.Select((v, i) => new XElement("F", new XAttribute("i", i), v)))))))
                .ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// A configured device: company CRONUS, device code WH1, the keyboard wedge between "&lt;"
        /// and "&gt;", a log of level and message, and the given extra key, value pairs.
        /// </summary>
        internal static void WriteConfig(string folder, string webService, int loginMode, params string[] more)
        {
            // Key, value pairs: the keyboard wedge (1) with its prefix and suffix, a log of level
            // then message, and a log size limit of 1.
            var options = new List<string> { "config_id", "WH1", "company", "CRONUS", "webservice", webService, "login_mode", loginMode.ToString(),
                "barcode_wedge", "1", "barcode_prefix", "<", "barcode_suffix", ">", "log_format", "[${level}]${newline}${message}${newline}", "log_max_size", "1" };
            // An odd trailing key is dropped, since only options.Count / 2 pairs are written.
            options.AddRange(more);
            File.WriteAllText(Path.Combine(folder, "Config.xml"), new XElement("CONFIG", Enumerable.Range(0, options.Count / 2)
                .Select(i => new XElement("OPTION", new XAttribute("key", options[2 * i]), new XAttribute("value", options[2 * i + 1])))).ToString());
        }

        /// <summary>
        /// ToDictionary throws if the device writes a key twice.
        /// </summary>
        internal static Dictionary<string, string> ReadConfig(string folder)
        {
            return XDocument.Load(Path.Combine(folder, "Config.xml")).Root.Elements("OPTION")
                .ToDictionary(o => (string)o.Attribute("key"), o => (string)o.Attribute("value"));
        }
    }
}
