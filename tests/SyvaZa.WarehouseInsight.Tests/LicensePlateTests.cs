/*
 * Checks license plates on a tracked receipt opened through the TrackedReceipt helper, whose menu
 * and block builders come from the static import. A plate scan offers Assign and List; Assign
 * shows the plate's lines with the quantity the receipt still needs and sends event 50518, List
 * sends 95007. The menu starts and stops a plate with 50516 and 50517, and custom blocks can force
 * whole lines and a tote. LicensePlate and Row build the 95001 reply as raw table XML.
 */
using System.Linq;
using Xunit;
using static SyvaZa.WarehouseInsight.Tests.WorkflowSession;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// License plates on the sample's tracked receipt RE0002: start and stop from the menu, the
    /// assign dialog and the list from a license plate scan; then the assign rules.
    /// </summary>
    public sealed class LicensePlateTests
    {
        /// <summary>
        /// The header of the plate table in the assign dialog: the columns with a caption, plus the
        /// quantity used.
        /// </summary>
        private const string Plate = "| LP | Line | Item | Description | Lot | Unit | Qty | Using |\n";

        /// <summary>
        /// License plate LP0001 (event 95001) with a line of item 1000, which RE0002 needs, and one
        /// of item 1100, which it does not.
        /// </summary>
        private static string LicensePlate(string toteSource = "")
        {
            // Each column is "type|name|caption"; an empty caption makes it hidden (v="0"). The 12
            // columns match the 12 values Row writes.
            string[] columns = { "s|License Plate No.|LP", "i|Line No.|Line", "s|No.|Item", "s|Description|Description", "s|Description 2|", "s|Variant Code|",
                "s|Lot No.|Lot", "s|Serial No.|", "s|Expiration Date|", "s|Unit of Measure Code|Unit", "s|Item Tracking Code|", "d|Quantity|Qty" };
            string cols = string.Concat(columns.Select((c, i) =>
            {
                string[] p = c.Split('|');
                return "<C t=\"" + p[0] + "\" n=\"" + p[1] + "\" c=\"" + p[2] + "\" v=\"" + (p[2] == "" ? "0" : "1") + "\" w=\"60\" i=\"" + i + "\" e=\"0\" eo=\"\" sc=\"1\"/>";
            }));
            // A header table with the plate number and its tote source, then a line table with a
            // line the receipt needs and one it does not.
            return "<TABLE id=\"header\"><COLS><C t=\"s\" n=\"No.\" c=\"No.\" v=\"1\" w=\"60\" i=\"0\" e=\"0\" eo=\"\" sc=\"1\"/><C t=\"s\" n=\"Tote Source No.\" c=\"Tote\" v=\"1\" w=\"60\" i=\"1\" e=\"0\" eo=\"\" sc=\"1\"/></COLS>"
                + "<ROWS><R><FIELDS><F i=\"0\">LP0001</F><F i=\"1\">" + toteSource + "</F></FIELDS></R></ROWS></TABLE><TABLE id=\"line\"><COLS>" + cols + "</COLS><ROWS>"
                + Row("10000", "1000", "Bicycle", "L-0001", "LOTALL", "6") + Row("20000", "1100", "Helmet", "", "", "2") + "</ROWS></TABLE>";
        }

        private static string Row(string line, string item, string description, string lot, string tracking, string quantity)
        {
            // Values in column order: the empty ones are Description 2, Variant Code, Serial No.
            // and Expiration Date.
            string[] values = { "LP0001", line, item, description, "", "", lot, "", "", "PCS", tracking, quantity };
            return "<R><FIELDS>" + string.Concat(values.Select((v, i) => "<F i=\"" + i + "\">" + v + "</F>")) + "</FIELDS></R>";
        }

        [Fact]
        public void MenuItemStartsAndStopsTheLicensePlateAndTogglesItsCaption()
        {
            // A standard action 6 item with shortcut F9 toggles the plate; Close is an ordinary
            // item.
            string menu = Menu(new[] { "Caption", "LP", "Shortcut", "F9", "Standard Action", "6" }, new[] { "Caption", "Close", "Standard Action", "1" });
            using (var s = TrackedReceipt.Open(menu: menu))
            {
                Assert.StartsWith("== Receive\n- Start license plate F9\n- Close\n", s.Do("menu"));
                // Start sends event 50516.
                Assert.EndsWith("\n! Message: License plate started. [OK]", s.Do("tap Start license plate"));
                Assert.NotNull(s.Last(50516));
                s.Do("answer OK");
                Assert.StartsWith("== Receive\n- Stop license plate F9\n", s.Do("menu"));
                // The F9 shortcut runs the same item, which now stops the plate with event 50517.
                Assert.EndsWith("\n! Message: License plate stopped. [OK]", s.Do("key F9"));
                Assert.NotNull(s.Last(50517));
                s.Do("answer OK");
                Assert.StartsWith("== Receive\n- Start license plate F9\n", s.Do("menu"));
                // Start was sent once: the second use sent stop.
                Assert.Equal(1, s.Count(50516));
            }
        }

        [Fact]
        public void ScannedPlateIsAssignedWithTheQuantityUsedPerLineAndItsAction()
        {
            using (var s = TrackedReceipt.Open(data: erp => erp.Reply(95001, "lp_number", "LP0001", LicensePlate())))
            {
                // A plate barcode opens the choice dialog.
                Assert.Equal("== \nLicense plate\nWhat next?\n(Assign)\n(List)\n(Start)\n(Stop)\n(Cancel)", s.Scan("%LP%LP0001"));
                // The receipt still needs 5 of item 1000 and none of item 1100.
                Assert.Equal("== Assign License Plate\nSet the quantity to use from each line.\n(OK)\n(Cancel)\n" + Plate
                    + "> | LP0001 | 10000 | 1000 | Bicycle | L-0001 | PCS | 6 | 5 |\n| LP0001 | 20000 | 1100 | Helmet |  | PCS | 2 | 0 |\nLicense plate action:\n[: Move excess]",
                    s.Do("tap Assign"));

                s.Do("menu");
                Assert.Contains("\nLot number\n[: L-0001]\n", s.Do("tap Change quantity"));
                s.Do("fill Quantity = 7");
                // 7 is more than the 6 on the plate line and is refused.
                Assert.EndsWith("\n! Error: The quantity cannot be more than 6 PCS. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("fill Quantity = 4");
                // 4 is within the plate's 6, below the 5 the receipt needs, and is accepted.
                Assert.Contains("\n> | LP0001 | 10000 | 1000 | Bicycle | L-0001 | PCS | 6 | 4 |\n", s.Do("tap OK"));
                s.Do("fill License plate action: = Remove from license plate");
                Assert.EndsWith("\n! Message: License plate assigned. [OK]", s.Do("tap OK"));
                // OK sends dialog_result 1, each line's quantity keyed by plate and line number,
                // and action 3 for Remove from license plate.
                TrackedReceipt.Sent(s, 50518, "lpnumber=LP0001", "dialog_result=1", "LP0001_10000=4", "LP0001_20000=0", "update_action=3");
                // A second event 50000 follows the assignment.
                Assert.Equal(2, s.Count(50000));
            }
        }

        [Fact]
        public void PlateListPutsTheChosenPlateInTheContextAndNoneWhenEmpty()
        {
            using (var s = TrackedReceipt.Open())
            {
                s.Scan("%LP%LP0001");
                // The list is fetched with event 95007 for the receipt and the scanned plate; the
                // first row is selected.
                Assert.Equal("== \nLP List\n(OK)\n(Cancel)\n| License plate | Bin | Lines |\n> | LP0001 | A-01 | 2 |\n| LP0003 | B-02 | 1 |", s.Do("tap List"));
                TrackedReceipt.Sent(s, 95007, "receipt_no=RE0002", "barcode.LicenseNumber=LP0001");
                s.Do("tap LP0003");
                Assert.Contains("\nLicense plate LP0003\n", s.Do("tap OK"));

                // An empty list reply.
                s.Erp.Reply(95007, "<TABLE id=\"line\"><COLS><C t=\"s\" n=\"No_\" c=\"License plate\" v=\"1\" w=\"80\" i=\"0\" e=\"0\" eo=\"\" sc=\"1\"/></COLS><ROWS/></TABLE>");
                s.Scan("%LP%LP0001");
                s.Do("tap List");
                string screen = s.Do("tap OK");
                // With no rows, OK leaves the plate empty and shows no error.
                Assert.Contains("\nLicense plate \n", screen);
                Assert.DoesNotContain("! Error", screen);
            }
        }

        [Fact]
        public void ToteAndAllLinesOverridesUseWholeLinesAndCancelSendsNothing()
        {
            // A custom block that opens the assign dialog for LP0001 and sends event 50518.
            string assign = Block("wmdmdialogsshowassignlp", "lpnumber", "LP0001", "eventid", "<block type=\"knownevent\"><field name=\"eventid\">50518</field></block>");
            // The overrides make the dialog use whole lines and assign to tote T1.
            string blocks = TrackedReceipt.Custom("assign", Set("override_use_all_lines", Text("1")), Set("override_assign_lp_tote", Text("T1")), assign);
            using (var s = TrackedReceipt.Open(blocks, TrackedReceipt.CustomMenu("Assign", "F4"), erp =>
            {
                erp.Reply(95001, "lp_number", "LP0001", LicensePlate());
                // The tote's reply carries a tote source; the dialog fetches it (see the T1
                // request below).
                erp.Reply(95001, "lp_number", "T1", LicensePlate("RE0009"));
            }))
            {
                // Picking to a tote offers only removing from or unbuilding the plate.
                Assert.EndsWith(Plate + "> | LP0001 | 10000 | 1000 | Bicycle | L-0001 | PCS | 6 | 6 |\n| LP0001 | 20000 | 1100 | Helmet |  | PCS | 2 | 2 |\nLicense plate action:"
                    + "\n[: Remove from license plate]", s.Do("key F4"));
                Assert.Contains(s.Erp.Requests, r => r.StartsWith("95001 lp_number=T1 "));
                s.Do("tap OK");
                // Whole lines are used: 6 and 2, with action 3.
                TrackedReceipt.Sent(s, 50518, "LP0001_10000=6", "LP0001_20000=2", "update_action=3");

                s.Do("key F4");
                s.Do("tap Cancel");
                // Cancel sent no second 50518.
                Assert.Equal(1, s.Count(50518));
            }
        }
    }
}
