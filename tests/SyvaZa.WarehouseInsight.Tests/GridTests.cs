using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Device;
using Xunit;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The grid of the sample offline application (COUNT) and the card of a workflow screen: key
    /// navigation, the column header menu, the column chooser and the saved user profile.
    /// </summary>
    public sealed class GridTests : IDisposable
    {
        /// <summary>
        /// The header line of the COUNT grid while all three columns show, in field order.
        /// </summary>
        private const string Columns = "| Item | Quantity | Zone |";

        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");
        private readonly ErpStandIn _erp = new ErpStandIn();

        public GridTests()
        {
            _erp.UseSampleData();
            // QUANTITY has data type 3 and the other two fields have 0.
            _erp.Reply(975, "<APPLICATIONS><APPLICATION><HEADER><CODE>COUNT</CODE><EVENT_ID>50100</EVENT_ID><AUTO_CLOSE>0</AUTO_CLOSE><ENTRY_MODE>1</ENTRY_MODE><AUTO_SEND>0</AUTO_SEND></HEADER>"
                + Field("ITEM", "Item", "0") + Field("QUANTITY", "Quantity", "3") + Field("ZONE", "Zone", "0") + "</APPLICATION></APPLICATIONS>");
            // Entries sit under APP name COUNT and an empty USER name. Their order, A100, B200,
            // C300, is the order the grid shows when no sort applies.
            new XElement("DATA", new XElement("APP", new XAttribute("name", "COUNT"), new XElement("USER", new XAttribute("name", ""), new XElement("ENTRIES",
                Entry("A100", "1", "PICK"), Entry("B200", "2", "BULK"), Entry("C300", "3", "DOCK")))))
                .Save(Path.Combine(_deviceFolder, "offlineappdata.xml"));
        }

        public void Dispose()
        {
            _erp.Dispose();
            Directory.Delete(_deviceFolder, true);
        }

        private static string Field(string name, string caption, string dataType)
        {
            // The prompt is the caption plus "?", so the ITEM field asks "Item?" on the entry
            // page.
            return "<FIELD><FIELD_NAME>" + name + "</FIELD_NAME><FIELD_CAPTION>" + caption + "</FIELD_CAPTION><FIELD_PROMPT>" + caption + "?</FIELD_PROMPT><DATA_TYPE>" + dataType
                + "</DATA_TYPE><REQUIRED>0</REQUIRED><OPTION_VALUES></OPTION_VALUES><DEFAULT_VALUE></DEFAULT_VALUE><REPEAT_MODE>0</REPEAT_MODE></FIELD>";
        }

        private static XElement Entry(params string[] values)
        {
            string[] names = { "ITEM", "QUANTITY", "ZONE" };
            // Values pair with names by position, so Entry("A100", "1", "PICK") gives ITEM A100,
            // QUANTITY 1 and ZONE PICK. Fewer than three values throw IndexOutOfRangeException.
            return new XElement("ENTRY", names.Select((n, i) => new XElement("FIELD", new XAttribute("name", n), values[i])));
        }

        private Handheld OpenCount()
        {
            Handheld device = ScanningTests.Start(_deviceFolder, _erp);
            // The selected row is marked with "> ", and a freshly opened grid selects its first
            // row.
            Assert.Equal("== Count\n" + Columns + "\n> | A100 | 1 | PICK |\n| B200 | 2 | BULK |\n| C300 | 3 | DOCK |", device.Do("tap Count"));
            return device;
        }

        private string Profile()
        {
            // Each COLUMN becomes its attribute values joined by spaces, in the order they stand
            // in the file, one line per column. The file must exist, or XDocument.Load throws.
            return string.Join("\n", XDocument.Load(Path.Combine(_deviceFolder, "userprofile2.xml")).Descendants("COLUMN")
                .Select(c => string.Join(" ", c.Attributes().Select(a => a.Value))));
        }

        [Fact]
        public void ArrowKeysMoveTheGridSelectionAndEnterReachesThePage()
        {
            using (Handheld device = OpenCount())
            {
                device.Do("key DpadDown");
                device.Do("key DpadDown");
                // The third DpadDown finds the selection already on the last row, and it stays
                // there.
                Assert.EndsWith("\n| B200 | 2 | BULK |\n> | C300 | 3 | DOCK |", device.Do("key DpadDown"));
                Assert.EndsWith("\n> | B200 | 2 | BULK |\n| C300 | 3 | DOCK |", device.Do("key DpadUp"));
                // Enter opens the entry page of COUNT, whose first prompt is the ITEM field's.
                Assert.StartsWith("== \nCOUNT\n(OK)\n(Cancel)\nItem?\n", device.Do("key Enter"));
            }
        }

        [Fact]
        public void ArrowKeysAndButtonsMoveTheCardOfAWorkflowScreen()
        {
            // The receive workflow runs init form, then display mode 1, then a dataset loaded from
            // event 50500.
            _erp.Reply(96001, "workflow", "receive", "<xml><block type=\"wmdmcontrollerinitform\"><next><block type=\"wmdmdisplaymode\"><field name=\"mode\">1</field>"
                + "<next><block type=\"wmdmloaddatasetv2\"><value name=\"eventid\"><block type=\"knownevent\"><field name=\"eventid\">50500</field></block></value>"
                + "</block></next></block></next></block></xml>");
            // Form 24 gets the sample's form 27 reply cut at its first <ROWS> and closed with an
            // empty <ROWS/>, so it keeps the columns but has no rows.
            _erp.Reply(80000, "form_id", "24", File.ReadAllText(Path.Combine(_erp.Folder, "80000.form_id=27.xml")).Split(new[] { "<ROWS>" }, StringSplitOptions.None)[0] + "<ROWS/></TABLE>");
            // Two rows, 1000 and 1001, in a single Item column; the card shows one row at a time.
            _erp.Reply(50500, "<TABLE id=\"line\"><COLS><C t=\"s\" n=\"Item No_\" c=\"Item\" v=\"1\" w=\"80\" i=\"0\" e=\"0\" eo=\"\" sc=\"1\"/></COLS>"
                + "<ROWS><R><FIELDS><F i=\"0\">1000</F></FIELDS></R><R><FIELDS><F i=\"0\">1001</F></FIELDS></R></ROWS></TABLE>");

            using (Handheld device = ScanningTests.Start(_deviceFolder, _erp))
            {
                Assert.Equal("== \nItem:\n1000\n(Previous)\n(Next)", device.Do("tap Receive"));
                Assert.Equal("== \nItem:\n1001\n(Previous)\n(Next)", device.Do("key DpadRight"));
                // DpadRight on the last row keeps 1001, just as DpadDown does on the grid's last
                // row.
                Assert.Contains("\n1001\n", device.Do("key DpadRight"));
                Assert.Contains("\n1000\n", device.Do("key DpadLeft"));
                Assert.Contains("\n1001\n", device.Do("tap Next"));
                Assert.Contains("\n1000\n", device.Do("tap Previous"));
            }
        }

        [Fact]
        public void ChosenColumnsApplyOnOkAreSavedAndTheNextStartReadsThemBack()
        {
            using (Handheld device = OpenCount())
            {
                // Tapping a column header opens the column menu.
                Assert.EndsWith("\n! Options: [Clear Sorting] [Choose Columns] [Cancel]", device.Do("tap Quantity"));
                Assert.Equal("== \nChoose Columns\n(OK)\n(Cancel)\n- Item\n- Quantity\n- Zone\n(up_icon_32x32.png)\n(down_icon_32x32.png)\nVisible: <on>\nWidth:\n[: 100]",
                    device.Do("answer Choose Columns"));
                device.Do("tap Quantity");
                device.Do("tap Visible:");
                // Cancel drops the change: all three columns still show and no profile file is
                // written.
                Assert.StartsWith("== Count\n" + Columns + "\n", device.Do("tap Cancel"));
                Assert.False(File.Exists(Path.Combine(_deviceFolder, "userprofile2.xml")));

                device.Do("tap Quantity");
                device.Do("answer Choose Columns");
                device.Do("tap Quantity");
                device.Do("tap Visible:");
                // Selecting Zone makes it the column that the arrows and the Width field act on.
                device.Do("tap Zone");
                Assert.Contains("\n- Item\n- Zone\n- Quantity\n", device.Do("tap up_icon_32x32.png"));
                // Each up tap moves the selected column one place: Item, Quantity, Zone becomes
                // Item, Zone, Quantity, then Zone, Item, Quantity.
                Assert.Contains("\n- Zone\n- Item\n- Quantity\n", device.Do("tap up_icon_32x32.png"));
                device.Do("fill Width: = 150");
                // Quantity is hidden, so only Zone and Item show, in the new order.
                Assert.Equal("== Count\n| Zone | Item |\n> | PICK | A100 |\n| BULK | B200 |\n| DOCK | C300 |", device.Do("tap OK"));
            }
            // ZONE 0 1 150 0 0: Zone now comes first and has width 150. QUANTITY has 0 where the
            // visible columns have 1.
            Assert.Equal("ITEM 1 1 100 0 0\nQUANTITY 2 0 100 0 0\nZONE 0 1 150 0 0", Profile());

            // A second start on the same device folder, which reads userprofile2.xml back.
            using (Handheld device = ScanningTests.Start(_deviceFolder, _erp))
            {
                Assert.StartsWith("== Count\n| Zone | Item |\n> | PICK | A100 |\n", device.Do("tap Count"));
                device.Do("tap Item");
                device.Do("answer Choose Columns");
                // The width of 150 set for Zone came back from the profile.
                Assert.EndsWith("\nVisible: <on>\nWidth:\n[: 150]", device.Do("tap Zone"));
            }
        }

        [Fact]
        public void ClearSortingDropsTheSortTheProfileGave()
        {
            // A profile written before start that gives ITEM a sorting value of 2 on the Count
            // grid.
            new XElement("PROFILE", new XElement("USER", new XAttribute("name", ""), new XElement("GRIDS", new XElement("GRID", new XAttribute("name", "Count"),
                new XElement("COLUMN", new XAttribute("name", "ITEM"), new XAttribute("index", "0"), new XAttribute("visible", "1"), new XAttribute("width", "100"),
                    new XAttribute("grouped", "0"), new XAttribute("sorting", "2"))))))
                .Save(Path.Combine(_deviceFolder, "userprofile2.xml"));

            using (Handheld device = ScanningTests.Start(_deviceFolder, _erp))
            {
                // Sorting value 2 puts the items in descending order: C300, B200, A100.
                Assert.EndsWith("\n> | C300 | 3 | DOCK |\n| B200 | 2 | BULK |\n| A100 | 1 | PICK |", device.Do("tap Count"));
                device.Do("tap Item");
                // Without sorting, the rows return to file order.
                Assert.EndsWith("\n> | A100 | 1 | PICK |\n| B200 | 2 | BULK |\n| C300 | 3 | DOCK |", device.Do("answer Clear Sorting"));
            }
        }
    }
}
