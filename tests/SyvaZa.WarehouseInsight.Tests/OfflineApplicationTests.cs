/*
 * Drives the offline Count application end to end through a Handheld that takes text commands and
 * returns each screen as a string. Each test checks three things: the rendered screens, the
 * requests the ErpStandIn records, and the offlineappdata.xml file left in the device folder. Most
 * tests build an ErpStandIn with sample data, sign in with its configuration barcode and tap the
 * Count tile. The application definition is either the sample 975.xml patched by string
 * replacement or an XElement tree built with Field. Saved entries are read only after the using
 * blocks end, when the device and ErpStandIn are already disposed.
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
    /// The offline application behind the landing page's "Count" tile (event 975): entries added,
    /// changed, deleted, kept in offlineappdata.xml and sent with the application's EVENT_ID.
    /// </summary>
    public sealed class OfflineApplicationTests : IDisposable
    {
        /// <summary>
        /// Header of the Count page with no rows. Assertions append rows as "\n| ... |", and the
        /// row prefixed with "&gt; " is the selected one: Modify below opens the row shown with
        /// "&gt;".
        /// </summary>
        private const string Grid = "== Count\n| Item | Quantity | Damaged | Zone |";

        /// <summary>
        /// Holds the device's files for this test class instance. xUnit builds a new instance per
        /// test, and Dispose removes this folder.
        /// </summary>
        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");

        public void Dispose()
        {
            // The recursive delete removes every file the device wrote. If the folder is already
            // gone, this throws and the test fails during teardown.
            Directory.Delete(_deviceFolder, true);
        }

        [Fact]
        public void CombinedEntriesAreAddedChangedDeletedAndSent()
        {
            // The nested usings dispose the device first and the ErpStandIn last.
            using (ErpStandIn erp = SampleErp())
            using (Handheld device = SignIn(erp))
            {
                // No entries are saved yet, so the grid has only its header.
                Assert.Equal(Grid, device.Do("tap Count"));
                device.Do("menu");
                // In the sample definition, Add shows every field on one page with its default:
                // quantity 1, damaged off, zone PICK.
                Assert.StartsWith("== \nCOUNT\n(OK)\n(Cancel)\nScan the item\n[: ]\nEnter the quantity\n[: 1]\nIs it damaged? <off>\nChoose the zone\n[Zone: PICK]", device.Do("tap Add"));
                // OK with an empty Item is refused with a required-value error, and the form stays
                // open until "answer OK" dismisses the message.
                Assert.EndsWith("\n! Error: Enter a value for Item. [OK]", device.Do("tap OK"));
                device.Do("answer OK");
                device.Do("fill Scan the item = A100");
                device.Do("fill Enter the quantity = 5");
                device.Do("fill Choose the zone = BULK");
                // The new row is added and selected, and the quantity and zone keep the values
                // just entered.
                Assert.Equal(Grid + "\n> | A100 | 5 | False | BULK |", device.Do("tap OK"));

                // The quantity and the zone repeat and show the previous entry's.
                Assert.EndsWith("\n> | B200 | 5 | False | BULK |", AddEntry(device, "B200"));

                device.Do("menu");
                // Modify opens the selected row (B200) with its stored values, so the quantity
                // shows 5.
                Assert.Contains("\n[: B200]\nEnter the quantity\n[: 5]\n", device.Do("tap Modify"));
                device.Do("fill Enter the quantity = 7");
                // Only the modified row changes; A100 keeps its values and B200 stays selected.
                Assert.Equal(Grid + "\n| A100 | 5 | False | BULK |\n> | B200 | 7 | False | BULK |", device.Do("tap OK"));

                // Tapping A100 selects it, so Delete acts on A100 rather than on B200.
                device.Do("tap A100");
                device.Do("menu");
                Assert.Equal("== \nConfirm\n(Yes)\n(No)\nDelete the selected line?", device.Do("tap Delete"));
                // After Yes the deleted row is gone and the remaining row B200 is selected.
                Assert.Equal(Grid + "\n> | B200 | 7 | False | BULK |", device.Do("tap Yes"));

                device.Do("menu");
                // A successful send empties the grid. The request goes to event 50100 with count=1
                // and fields named entry_<index>_<FIELD>, counted from 0. DAMAGED is sent
                // lowercase although the grid shows False, and the zone goes as 1 rather than
                // BULK, just as the SHIFT option EARLY is sent as 0 in the next test.
                Assert.Equal(Grid, device.Do("tap Send"));
                Assert.StartsWith("50100 count=1 entry_0_ITEM=B200 entry_0_QUANTITY=7 entry_0_DAMAGED=false entry_0_ZONE=1 ", erp.Requests.Last());

                device.Do("menu");
                // Close leaves the application and returns to the landing page.
                Assert.StartsWith("== Warehouse Insight\n", device.Do("tap Close"));
            }
            // The file keeps one APP element named after the application CODE, with a USER element
            // for the name used at sign-in.
            XElement user = SavedEntries().Element("APP").Element("USER");
            Assert.Equal("COUNT", (string)user.Parent.Attribute("name"));
            Assert.Equal("alice", (string)user.Attribute("name"));
            // The send removed every entry, so the user element is left empty.
            Assert.Empty(user.Descendants("ENTRY"));
        }

        [Fact]
        public void IndividualEntriesAskEachFieldByItsTypeAndRepeatMode()
        {
            using (ErpStandIn erp = SampleErp())
            {
                // Replaces the sample definition with six fields whose DATA_TYPE runs from 0 to 5,
                // in argument order name, caption, type, required, options, default, repeat mode.
                // With ENTRY_MODE 0, each field gets its own page, whereas the sample's Add showed
                // all fields on one page.
                erp.Reply(975, new XElement("APPLICATIONS", new XElement("APPLICATION",
                    new XElement("HEADER", new XElement("CODE", "COUNT"), new XElement("EVENT_ID", 50100), new XElement("AUTO_CLOSE", 2), new XElement("ENTRY_MODE", 0), new XElement("AUTO_SEND", 0)),
                    Field("NOTE", "Note", 0, 1, "", "", 0),
                    Field("PASSED", "Passed", 1, 0, "", "0", 0),
                    Field("BOXES", "Boxes", 2, 0, "", "1", 2),
                    Field("WEIGHT", "Weight", 3, 0, "", "", 1),
                    Field("DUE", "Due", 4, 0, "", "", 0),
                    Field("SHIFT", "Shift", 5, 0, "EARLY,LATE", "LATE", 0))).ToString());
                using (Handheld device = SignIn(erp))
                {
                    // The grid columns follow the field captions in definition order.
                    const string grid = "== Count\n| Note | Passed | Boxes | Weight | Due | Shift |";
                    Assert.Equal(grid, device.Do("tap Count"));
                    device.Do("menu");
                    // NOTE comes first and its prompt is "Note?", because Field always appends "?"
                    // to the caption.
                    Assert.Equal("== \nNote\n(OK)\n(Cancel)\nNote?\n[: ]", device.Do("tap Add"));
                    device.Do("fill Note? = first");
                    // DATA_TYPE 1 with default "0" shows as a checkbox that starts off.
                    Assert.Equal("== \nPassed\n(OK)\n(Cancel)\nPassed? <off>", device.Do("tap OK"));
                    // Tapping the checkbox label turns it on, which is why the row below shows
                    // True.
                    device.Do("tap Passed?");
                    // DATA_TYPE 2 with default "1" asks a number prefilled with 1.
                    Assert.EndsWith("\nBoxes?\n[: 1]", device.Do("tap OK"));
                    device.Do("fill Boxes? = 3");
                    // DATA_TYPE 3 with no default starts at 0.0.
                    Assert.EndsWith("\nWeight?\n[: 0.0]", device.Do("tap OK"));
                    device.Do("fill Weight? = 2.5");
                    Assert.StartsWith("== \nDue\n", device.Do("tap OK"));
                    // Filling the date moves straight on to the Shift page without an OK. The
                    // option field shows its default LATE.
                    Assert.EndsWith("\nShift?\n[Shift: LATE]", device.Do("fill Due? = 3/14/2027"));
                    device.Do("fill Shift? = EARLY");
                    // The date is stored and shown just as typed.
                    Assert.Equal(grid + "\n> | first | True | 3 | 2.5 | 3/14/2027 | EARLY |", device.Do("tap OK"));

                    // Boxes repeats unasked, Weight shows the last value; Cancel drops the entry.
                    device.Do("menu");
                    device.Do("tap Add");
                    device.Do("fill Note? = dropped");
                    device.Do("tap OK");
                    // Trace: OK on Note opens Passed, and OK on Passed jumps straight to Weight.
                    // Boxes is skipped, and Weight shows the previous entry's 2.5.
                    Assert.EndsWith("\nWeight?\n[: 2.5]", device.Do("tap OK"));
                    // OK on Weight opens the Due page, where Cancel drops the whole entry.
                    device.Do("tap OK");
                    Assert.Equal(grid + "\n> | first | True | 3 | 2.5 | 3/14/2027 | EARLY |", device.Do("tap Cancel"));

                    // A tap on the selected row is a double tap: Modify, here cancelled at once.
                    Assert.EndsWith("\nNote?\n[: first]", device.Do("tap first"));
                    Assert.Equal(grid + "\n> | first | True | 3 | 2.5 | 3/14/2027 | EARLY |", device.Do("tap Cancel"));
                    // Cancel on the checkbox stops the change too, without writing False.
                    device.Do("tap first");
                    // OK on Note opens Passed, showing the stored True as on.
                    Assert.EndsWith("\nPassed? <on>", device.Do("tap OK"));
                    Assert.Equal(grid + "\n> | first | True | 3 | 2.5 | 3/14/2027 | EARLY |", device.Do("tap Cancel"));

                    // AUTO_CLOSE 2 closes the page after the send.
                    device.Do("menu");
                    Assert.StartsWith("== Warehouse Insight\n", device.Do("tap Send"));
                    // PASSED goes lowercase, and SHIFT goes as 0, EARLY's position in
                    // "EARLY,LATE".
                    Assert.StartsWith("50100 count=1 entry_0_NOTE=first entry_0_PASSED=true entry_0_BOXES=3 entry_0_WEIGHT=2.5 entry_0_DUE=3/14/2027 entry_0_SHIFT=0 ", erp.Requests.Last());
                }
            }
            // The send removed the entry from the file.
            Assert.Empty(SavedEntries().Descendants("ENTRY"));
        }

        /// <summary>
        /// Two routes to a failed send: the ErpStandIn answers event 50100 with an ERROR element,
        /// or EVENT_ID is 0 and no request is made.
        /// </summary>
        [Theory]
        [InlineData("50100", "<ERROR>The count is closed.</ERROR>", "The count is closed.")]
        [InlineData("0", null, "No event ID is set for this offline application.")]
        public void FailedSendShowsTheErrorAndKeepsTheEntries(string eventId, string reply, string error)
        {
            using (ErpStandIn erp = SampleErp())
            {
                // The match includes the following "<", so only the whole EVENT_ID value is
                // swapped. With "50100" the text stays the same.
                erp.Reply(975, SampleApplication(erp).Replace("<EVENT_ID>50100<", "<EVENT_ID>" + eventId + "<"));
                // A null reply registers nothing for 50100; with EVENT_ID 0 the device never calls
                // that event.
                if (reply != null)
                {
                    erp.Reply(50100, reply);
                }
                using (Handheld device = SignIn(erp))
                {
                    device.Do("tap Count");
                    AddEntry(device, "A100");
                    device.Do("menu");
                    // A failed send keeps the page and its selected row and shows the error from
                    // the reply or the device's own message.
                    Assert.Equal(Grid + "\n> | A100 | 1 | False | PICK |\n! Error: " + error + " [OK]", device.Do("tap Send"));
                    // With EVENT_ID 0, no request to 50100 is recorded at all; with the error
                    // reply, there is exactly one.
                    Assert.Equal(reply == null ? 0 : 1, erp.Requests.Count(r => r.StartsWith("50100 count=1 entry_0_ITEM=A100 ")));

                    device.Do("answer OK");
                    Assert.StartsWith("== Warehouse Insight\n", device.Do("back"));
                    // After leaving and reopening, the unsent entry is read back from storage.
                    Assert.Equal(Grid + "\n> | A100 | 1 | False | PICK |", device.Do("tap Count"));
                }
            }
            // The unsent entry stays in the file with its ITEM value.
            Assert.Equal("A100", SavedEntries().Descendants("FIELD").First(f => (string)f.Attribute("name") == "ITEM").Value);
        }

        [Fact]
        public void AutoCloseAfterEntryClosesThePageAndAutoSendSendsFirst()
        {
            using (ErpStandIn erp = SampleErp())
            {
                // Both header values are switched from 0 to 1 by text replacement on the sample
                // definition.
                erp.Reply(975, SampleApplication(erp).Replace("<AUTO_CLOSE>0<", "<AUTO_CLOSE>1<").Replace("<AUTO_SEND>0<", "<AUTO_SEND>1<"));
                using (Handheld device = SignIn(erp))
                {
                    device.Do("tap Count");
                    // With AUTO_CLOSE 1, adding an entry leaves the page at once instead of
                    // showing the grid.
                    Assert.StartsWith("== Warehouse Insight\n", AddEntry(device, "A100"));
                    // AUTO_SEND 1 sends the new entry before the page closes.
                    Assert.StartsWith("50100 count=1 entry_0_ITEM=A100 ", erp.Requests.Last());
                }
            }
            // The sent entry is no longer kept.
            Assert.Empty(SavedEntries().Descendants("ENTRY"));
        }

        [Fact]
        public void SavedOfflineMenusOpenTheApplicationWhenTheServerIsDown()
        {
            // Signing in once and disposing leaves Config.xml and the saved menus in the device
            // folder, and then the ErpStandIn itself is disposed.
            using (ErpStandIn erp = SampleErp())
            using (SignIn(erp))
            {
            }

            // Restarts on the same folder with no ErpStandIn alive, so the sign-in screen comes
            // first.
            using (Handheld device = Handheld.Start(_deviceFolder))
            {
                Assert.StartsWith("== Sign In\n", device.Screen);
                // Only the offline tiles are left.
                string screen = device.Do("back");
                Assert.StartsWith("== Warehouse Insight\n", screen);
                Assert.Contains("\n- Count\n", screen);
                Assert.DoesNotContain("- Receive", screen);
                Assert.Equal(Grid, device.Do("tap Count"));
                // Entries can still be added with no server.
                Assert.Equal(Grid + "\n> | A100 | 1 | False | PICK |", AddEntry(device, "A100"));
                device.Do("back");
            }
            // Nothing was sent, so exactly the one entry is kept.
            Assert.Single(SavedEntries().Descendants("ENTRY"));
        }

        /// <summary>
        /// The caller owns the returned ErpStandIn and disposes it.
        /// </summary>
        private static ErpStandIn SampleErp()
        {
            var erp = new ErpStandIn();
            erp.UseSampleData();
            return erp;
        }

        /// <summary>
        /// Configures the device for the ERP stand-in with a configuration barcode and signs in as alice.
        /// </summary>
        private Handheld SignIn(ErpStandIn erp)
        {
            string barcode = erp.ConfigBarcode();
            Handheld device = Handheld.Start(_deviceFolder);
            // The configuration XML's own angle brackets are entity-escaped, so only the outer "<"
            // and ">" frame the scan. The device decodes them, as the scanning tests'
            // invalid-barcode error shows.
            device.Do("type <" + barcode.Replace("<", "&lt;").Replace(">", "&gt;") + ">");
            device.Do("fill User name = alice");
            // Fails here, before any test step, if sign-in did not reach the landing page.
            Assert.StartsWith("== Warehouse Insight\n", device.Do("fill Password = secret"));
            return device;
        }

        /// <summary>
        /// Fills only the item; other fields keep their defaults or repeated values. Returns the
        /// screen after OK, which is the grid or the landing page depending on AUTO_CLOSE.
        /// </summary>
        private static string AddEntry(Handheld device, string item)
        {
            device.Do("menu");
            device.Do("tap Add");
            device.Do("fill Scan the item = " + item);
            return device.Do("tap OK");
        }

        private static string SampleApplication(ErpStandIn erp)
        {
            // Returned as raw text so tests can patch header values with string Replace before
            // registering it again for event 975.
            return File.ReadAllText(Path.Combine(erp.Folder, "975.xml"));
        }

        private static XElement Field(string name, string caption, int dataType, int required, string options, string defaultValue, int repeatMode)
        {
            return new XElement("FIELD", new XElement("FIELD_NAME", name), new XElement("FIELD_CAPTION", caption), new XElement("FIELD_PROMPT", caption + "?"),
                new XElement("DATA_TYPE", dataType), new XElement("REQUIRED", required), new XElement("OPTION_VALUES", options),
                new XElement("DEFAULT_VALUE", defaultValue), new XElement("REPEAT_MODE", repeatMode));
        }

        /// <summary>
        /// Loads the file fresh on each call; XDocument.Load throws if the device never wrote it.
        /// </summary>
        private XElement SavedEntries()
        {
            return XDocument.Load(Path.Combine(_deviceFolder, "offlineappdata.xml")).Root;
        }
    }
}
