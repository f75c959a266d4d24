/*
 * Drives the warehouse app through a lot- and serial-tracked receipt and checks both the screens
 * it shows and the calls it makes to the ERP process. TrackedReceipt writes the reply files every
 * test needs, builds the workflow blocks, menus and scan behaviours as XML text, and opens receipt
 * RE0002 on the Receive tile. Each test then scans and taps through a WorkflowSession and checks
 * the logged calls with Sent. Replies are files in the ERP folder, so whichever write for a given
 * event and key comes last is what the next call gets.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static SyvaZa.WarehouseInsight.Tests.WorkflowSession;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// Receipt RE0002 of the sample data, whose lines are lot- and serial-tracked, opened on the
    /// "Receive" tile, with what the sample data lacks for it: the item tracking codes LOTALL and
    /// SNALL (event 962) and a scan behaviour for the "receive" screen (event 600).
    /// </summary>
    internal static class TrackedReceipt
    {
        public const string Lines = "| Line | Item | Description | Qty | Received | To receive | Unit | Tracking |\n"
            + "> | 10000 | 1000 | Bicycle | 10 | 2 | 3 | PCS | LOTALL |\n| 20000 | 1001 | Touring bicycle | 2 | 0 | 1 | PCS | SNALL |";

        /// <summary>
        /// Passed as the lot or serial argument of Quantity in place of "0" or "1", so whether a
        /// lot is required depends on the line rather than on a fixed flag.
        /// </summary>
        public const string LotTracked = "<block type=\"wmdmisanylottracked\"></block>";

        /// <summary>
        /// A scan behaviour for "receive": remaining quantity on scan and by hand, base unit, no
        /// excess; the pairs (element, value) change or add elements.
        /// </summary>
        public static string Behavior(params string[] pairs)
        {
            // Every default element is built first so that a pair can either replace one of them
            // or add a new one.
            var behavior = new XElement("QUANTITYBEHAVIOR", new XElement("application_screen", "receive"), new XElement("scan_quantity_behavior", "2"),
                new XElement("manual_quantity_behavior", "2"), new XElement("default_uom_behavior", "3"), new XElement("quantity_validation", "1"));
            // Pairs are read two at a time; with an odd count the last name has no value and is
            // skipped, because i + 1 must stay inside the array.
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                // SetElementValue replaces the element's value when it exists and appends the
                // element when it doesn't. For example, ("item_no", "1000",
                // "scan_quantity_behavior", "4") adds item_no and turns scan_quantity_behavior
                // from 2 into 4.
                behavior.SetElementValue(pairs[i], pairs[i + 1]);
            }
            // Unformatted, so that several behaviours can be joined with string.Concat inside the
            // CONFIG reply.
            return behavior.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The sample data with the tracking codes and the behaviours (one default behaviour when
        /// none is given); the workflow's blocks, when given, follow the sample's line fields and
        /// receipt load instead of the sample's own.
        /// </summary>
        public static WorkflowSession Open(string blocks = null, string menu = null, Action<ErpStandIn> data = null, params string[] behaviors)
        {
            // With blocks given, the whole receive workflow is replaced, so these two chains
            // rebuild the line layout and the loading of the receipt that Open relies on before
            // the test's own blocks are added.
            string workflow = blocks == null ? null : Chain(Block("wmdmcontrollerinitform"), LineFields())
                + Chain(Block("wmdmcontrollerhandledocumentbarcode"), Set("receipt_no", Get("barcode.DocumentNumber")), Block("wmdmloaddatasetv2", "@UpdateOption", "0", "eventid", "50000"))
                + blocks;
            // Replies are written in a fixed order, and data runs last, so a test can overwrite
            // any default reply here or append to a file written above.
            var s = new WorkflowSession(null, menu, erp =>
            {
                if (workflow != null)
                {
                    // Reply file keyed on workflow=receive; it is only used when a call has that
                    // parameter.
                    erp.Reply(96001, "workflow", "receive", "<xml xmlns=\"https://developers.google.com/blockly/xml\">" + workflow + "</xml>");
                }
                // When behaviours are given they replace the default one instead of joining it, so
                // a test that passes its own must set every element it depends on.
                erp.Reply(600, "<CONFIG><OPTION key=\"decimal_places\" value=\"2\"/><CULTURE><CULTURE_NAME>en-US</CULTURE_NAME></CULTURE>"
                    + (behaviors.Length == 0 ? Behavior() : string.Concat(behaviors)) + "</CONFIG>");
                // Without these codes the lines' LOTALL and SNALL tracking codes would have no
                // table to be looked up in.
                erp.Reply(962, Codes());
                // The sample's reply for item 1001 has no units of measure, which the dialog needs.
                erp.Reply(700, "barcode", "1001", "<ITEM><NUMBER>1001</NUMBER><DESCR>Touring bicycle</DESCR><UOM>PCS</UOM><BASEUOM>PCS</BASEUOM>"
                    + "<UNITSOFMEASURE><UM code=\"PCS\" qty=\"1\"/></UNITSOFMEASURE></ITEM>");
                // Runs after the defaults, so a test's reply for the same event and key replaces
                // the default file.
                data?.Invoke(erp);
            });
            // Opening the tile and then scanning the document barcode is the order the tests below
            // assume; every test starts on the list of receipt lines.
            s.Do("tap Receive");
            // Fails the test right away if the receipt did not load with the expected lines,
            // before any test step runs.
            Assert.EndsWith(Lines, s.Scan("%WR%RE0002"));
            return s;
        }

        /// <summary>
        /// A menu with one custom-event item that needs a line; the event is the caption in lower
        /// case.
        /// </summary>
        public static string CustomMenu(string caption, string shortcut)
        {
            // The event is the lowercased caption, so CustomMenu("Qty", "F4") calls "qty", which
            // matches a block made by Custom("qty", ...). "Require Line" set to 1 means a line
            // must be selected for the item to run.
            return Menu(new[] { "Caption", caption, "Shortcut", shortcut, "Standard Action", "38", "WebService", caption.ToLower(), "Require Line", "1" });
        }

        public static string Custom(string name, params string[] blocks)
        {
            // A customevent block titled with the name, chained to the given blocks, so they run
            // when the event of that name fires.
            return Chain(new[] { Block("customevent", "title", name) }.Concat(blocks).ToArray());
        }

        /// <summary>
        /// The quantity dialog block; lot and serial are text or a tracking block.
        /// </summary>
        public static string Quantity(string startFrom, string lot, string serial, string auto = "0")
        {
            // auto defaults to "0"; startFrom is passed through as the dialog's @StartFrom field.
            return Block("wmdmdialogsenterquantityform", "@StartFrom", startFrom, "requireln", lot, "requiresn", serial, "autotrackinginfo", auto);
        }

        public static string Run(string eventId)
        {
            // The event id is given as a nested knownevent block, not as plain text.
            return Block("wmdmruneventv2", "eventid", "<block type=\"knownevent\"><field name=\"eventid\">" + eventId + "</field></block>");
        }

        /// <summary>
        /// The last call of the event has each "key=value".
        /// </summary>
        public static void Sent(WorkflowSession s, int eventId, params string[] pairs)
        {
            // Only the latest call of the event is checked, so earlier calls with other values
            // don't make the assertion fail.
            string call = s.Last(eventId);
            // A missing call fails here, with a clearer message than a Contains on null would
            // give.
            Assert.NotNull(call);
            foreach (string pair in pairs)
            {
                // The surrounding spaces stop a pair from matching the start of a longer value, so
                // "variant_code=" only matches an empty value.
                Assert.Contains(" " + pair + " ", call);
            }
        }

        /// <summary>
        /// The workflow's layout of line fields: each name is followed by its column.
        /// </summary>
        private static string LineFields()
        {
            // Six fields: line number, total, processed, to process, item and unit, each mapped to
            // its column name.
            string[] fields = { "@linenumbercolumn", "Line No_", "@quantitytotal", "Quantity", "@quantityprocessed", "Qty_ Received", "@quantitytoprocess", "Qty_ to Receive",
                "@itemnumbercolumn", "Item No_", "@uomcolumn", "Unit of Measure Code" };
            // Each of the six extra columns is paired with an empty string, so the array still
            // alternates between name and value.
            return Block("wmdmconfigurelinefields", fields.Concat("bincodecolumn shelfcolumn variantcolumn lotnumbercolumn serialnumbercolumn expirydatecolumn".Split(' ')
                .SelectMany(f => new[] { "@" + f, "" })).ToArray());
        }

        /// <summary>
        /// The itemtrackingcodes table for event 962: a code column and one boolean column per
        /// flag, for lots and for serials.
        /// </summary>
        private static string Codes()
        {
            // Seventeen flags, each used once with "Lot " and once with "SN " in front.
            string[] flags = { "Specific Tracking", "Info_ Inbound Must Exist", "Info_ Outbound Must Exist", "Purchase Inbound Tracking", "Purchase Outbound Tracking",
                "Sales Inbound Tracking", "Sales Outbound Tracking", "Pos_ Adjmt_ Inb_ Tracking", "Pos_ Adjmt_ Outb_ Tracking", "Neg_ Adjmt_ Inb_ Tracking",
                "Neg_ Adjmt_ Outb_ Tracking", "Manuf_ Inbound Tracking", "Manuf_ Outbound Tracking", "Warehouse Tracking", "Transfer Tracking",
                "Assembly Inbound Tracking", "Assembly Outbound Tracking" };
            // 35 columns in all: index 0 is the code, 1 to 17 are the lot flags and 18 to 34 are
            // the serial flags.
            string[] columns = new[] { "Item Tracking Code" }.Concat(flags.Select(f => "Lot " + f)).Concat(flags.Select(f => "SN " + f)).ToArray();
            // A row sets only the code and a single flag to "1". "Lot Specific Tracking" is found
            // at index 1, and "SN Specific Tracking" at index 18.
            Func<string, string, XElement> row = (code, flag) => new XElement("R", new XElement("FIELDS", new XElement("F", new XAttribute("i", 0), code),
                new XElement("F", new XAttribute("i", Array.IndexOf(columns, flag)), "1")));
            // The first column is typed "s" and every other one "b".
            return new XElement("TABLE", new XAttribute("id", "itemtrackingcodes"),
                new XElement("COLS", columns.Select((c, i) => new XElement("C", new XAttribute("t", i == 0 ? "s" : "b"), new XAttribute("n", c), new XAttribute("c", c),
                    new XAttribute("v", "1"), new XAttribute("w", "0"), new XAttribute("i", i), new XAttribute("e", "0"), new XAttribute("eo", ""), new XAttribute("sc", "0")))),
                new XElement("ROWS", row("LOTALL", "Lot Specific Tracking"), row("SNALL", "SN Specific Tracking"))).ToString(SaveOptions.DisableFormatting);
        }
    }

    /// <summary>
    /// The quantity dialog (wmdmdialogsenterquantityform), its extension fields and the editable
    /// panel, from the sample's tracked receipt; then the rules they rest on.
    /// </summary>
    public sealed class QuantityTests
    {
        /// <summary>
        /// The top of the quantity dialog that every item 1000 dialog shares; tests add the fields
        /// below it.
        /// </summary>
        private const string Dialog = "== \n(OK)\n(Cancel)\n1000\nBicycle\n";

        /// <summary>
        /// Default sample workflow: checks that a lot or serial is made, that lot details are
        /// edited and that the quantity is saved.
        /// </summary>
        [Fact]
        public void ScannedItemTakesItsQuantityANewLotAndTheLotInformation()
        {
            // No blocks, so the sample's own receive workflow handles the scans.
            using (var s = TrackedReceipt.Open())
            {
                // Scanning an item with no workflow blocks first asks what to do, before any
                // dialog opens.
                Assert.Equal("== \nItem\nWhat next?\n(Quantity)\n(Tracking)\n(Lot details)\n(Cancel)", s.Scan("1000"));
                // A lot is made for the lot-tracked line (801); the quantity starts at what remains.
                Assert.Equal(Dialog + "Lot number\n[: L-0002]\n(info.png)\nExpiry date\n[: ]\n(calendar.png)\nQuantity\n[: 5]\n[Unit of measure: PCS]\n(calculator.png)"
                    + "\nNumber of labels\n[: 1]", s.Do("tap Quantity"));
                // "variant_code=" with nothing after it requires an empty variant, not just any
                // variant.
                TrackedReceipt.Sent(s, 801, "item_number=1000", "variant_code=");

                // The lot information comes from event 703 for the lot that was just made.
                Assert.Equal("== \nLot Information\n(OK)\n(Cancel)\nLot No.\nL-0002\nDescription\n[: Spring batch]\nBlocked <off>", s.Do("tap info.png"));
                // The lot number sent is the one event 801 produced, which links the lot page to
                // the new lot.
                TrackedReceipt.Sent(s, 703, "item_number=1000", "lot_number=L-0002");
                s.Do("fill Description = Dry batch");
                s.Do("tap OK");
                // The lot is saved through event 920 with a table view built from item, variant
                // and lot, and 703 is named as the source.
                TrackedReceipt.Sent(s, 920, "settable=6505", "setview=WHERE (Item No.=CONST(1000),Variant Code=CONST(),Lot No.=CONST(L-0002))", "source_event=703",
                    "setfldDescription=Dry batch", "setfldBlocked=false");

                // 4 of the 5 that remain. The line's total after this becomes 3 to receive + 4 =
                // 7.
                s.Do("fill Quantity = 4");
                s.Do("fill Number of labels = 2");
                // The save reply's message is the last thing on the screen.
                Assert.EndsWith("\n! Message: Quantity saved. [OK]", s.Do("tap OK"));
                // In PCS the quantity is the same in the user unit and the line unit; the total
                // adds it to the 3 already on the line.
                TrackedReceipt.Sent(s, 50510, "dialog_result=1", "form.LotNumber=L-0002", "form.SerialNumber=", "form.QuantityUserUOM=4", "form.QuantityLineUOM=4",
                    "form.TotalQuantityLineUOM=7", "form.UnitOfMeasure=PCS", "form.NumberOfLabels=2", "form.ExpiryDate=");
                // Event 50000 has been called twice by this point.
                Assert.Equal(2, s.Count(50000));

                // A serial is made for the serial-tracked line (802), which takes one unit.
                s.Do("answer OK");
                // The serial line starts at one unit; its total is 1 to receive + 1 = 2.
                s.Scan("1001");
                Assert.Contains("\nSerial number\n[: SN-0002]\n(info.png)\nExpiry date\n[: ]\n(calendar.png)\nQuantity\n[: 1]\n", s.Do("tap Quantity"));
                TrackedReceipt.Sent(s, 802, "item_number=1001", "variant_code=");
                s.Do("tap OK");
                TrackedReceipt.Sent(s, 50510, "form.SerialNumber=SN-0002", "form.LotNumber=", "form.QuantityUserUOM=1", "form.TotalQuantityLineUOM=2");
            }
        }

        /// <summary>
        /// Extension PALLET is set on the behaviour, so after the quantity the dialog opens a page
        /// of four fields with their own default and validation events.
        /// </summary>
        [Fact]
        public void ExtensionFieldsTakeTheirDefaultsAndAreValidatedIntoTheContext()
        {
            // Layers and Damaged have 0 for both events, so they get no default and no check of
            // their own.
            string extension = "<EXTENSIONS><EXTENSION><HEADER><CODE>PALLET</CODE><NEW_PAGE>1</NEW_PAGE><PAGE_TITLE>Pallet details</PAGE_TITLE></HEADER>"
                + Field("pallet_no", "Pallet no.", "50521", "50522", "0") + Field("layers", "Layers", "0", "0", "2") + Field("damaged", "Damaged", "0", "0", "1")
                + Field("grade", "Grade", "50523", "50524", "5") + "</EXTENSION></EXTENSIONS>";
            // Besides the general 50522 reply, the keyed one answers only when pallet_no is P-99,
            // which is how one value is refused and others pass.
            using (var s = TrackedReceipt.Open(data: erp =>
            {
                // Event 974 returns the extension definitions.
                erp.Reply(974, extension);
                erp.Reply(50521, "<VALUE>P-01</VALUE>");
                erp.Reply(50522, "<SUCCESS>1</SUCCESS>");
                erp.Reply(50522, "pallet_no", "P-99", "<ERROR>Pallet P-99 is full.</ERROR>");
                // The Grade default is a list; the page shows B as the chosen value.
                erp.Reply(50523, "<VALUE>B,A,B,C</VALUE>");
                erp.Reply(50524, "<SUCCESS>1</SUCCESS>");
            }, behaviors: TrackedReceipt.Behavior("qty_ext_code", "PALLET")))
            {
                // The serial-tracked line puts the focus on OK, not on a field of the dialog.
                s.Scan("1001");
                s.Do("tap Quantity");
                // The serial-tracked line's quantity page is passed with OK, and the extension
                // page follows with the defaults filled in.
                Assert.Equal("== \nPallet details\n(OK)\n(Cancel)\nPallet no.\n[: P-01]\nLayers\n[: ]\nDamaged <off>\nGrade\n[Grade: B]", s.Do("tap OK"));
                // The default event receives the scanned item in its context.
                TrackedReceipt.Sent(s, 50521, "barcode.ItemNumber=1001");

                // P-99 gets the keyed error reply, so the page stays open with the values as
                // entered.
                s.Do("fill Pallet no. = P-99");
                Assert.EndsWith("\nPallet details\n(OK)\n(Cancel)\nPallet no.\n[: P-99]\nLayers\n[: ]\nDamaged <off>\nGrade\n[Grade: B]\n! Error: Pallet P-99 is full. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("fill Pallet no. = P-77");
                s.Do("fill Layers = 3");
                s.Do("tap Damaged");
                s.Do("fill Grade = C");
                Assert.EndsWith("\n! Message: Quantity saved. [OK]", s.Do("tap OK"));
                // The validation call carries the field's value and an index of 0.
                TrackedReceipt.Sent(s, 50522, "pallet_no=P-77", "pallet_no_index=0");
                // Fields without a validation event are in the context of a later field's event.
                TrackedReceipt.Sent(s, 50524, "layers=3", "damaged=True", "grade=C");
                // The final save receives every extension value; Damaged is sent as "true" here
                // but as "True" to 50524, and both spellings are checked exactly. Grade C is sent
                // with index 2.
                TrackedReceipt.Sent(s, 50510, "form.QuantityUserUOM=1", "pallet_no=P-77", "layers=3", "damaged=true", "grade=C", "grade_index=2");
                // The closed dialog no longer listens: Enter on the receipt opens only the page's
                // own entry, not the dialog's extension page.
                s.Do("answer OK");
                // Only the line's own quantity entry opens, for 10 of item 1000, so the extension
                // page is not shown again.
                Assert.EndsWith("\nQuantity to receive of item 1000\n[: 10]", s.Do("key Enter"));
            }
        }

        /// <summary>
        /// The sample's Lot details option loads its row from event 50514 and sends the edits back
        /// to 50515.
        /// </summary>
        [Fact]
        public void EditablePanelShowsTheRowOfItsEventAndPutsTheEditsInTheContext()
        {
            using (var s = TrackedReceipt.Open())
            {
                s.Scan("1000");
                // The panel shows the row event 50514 returned: a read-only item, a text, a list
                // and a switch.
                Assert.Equal("== \nLot details\n(OK)\n(Cancel)\nDetails of the line\nItem\n1000\nVendor lot\n[: V-77]\nCondition\n[Condition: Good]\nInspected <off>",
                    s.Do("tap Lot details"));
                // The item number from the scan is in the context of the loading event.
                TrackedReceipt.Sent(s, 50514, "barcode.ItemNumber=1000");
                s.Do("fill Vendor lot = V-78");
                s.Do("fill Condition = Damaged");
                s.Do("tap Inspected");
                Assert.EndsWith("\n! Message: Line details saved. [OK]", s.Do("tap OK"));
                // The edits reach 50515 as setfld parameters; Condition is sent as 1, not as its
                // caption.
                TrackedReceipt.Sent(s, 50515, "dialog_result=1", "setfldVendor Lot No_=V-78", "setfldCondition=1", "setfldInspected=true");
                // Without a table view nothing is saved through event 920, which is the difference
                // from the table-view test below.
                Assert.Null(s.Last(920));
            }
        }

        /// <summary>
        /// A custom event set through CustomMenu on F4 runs an override before and after the dialog
        /// and caps the quantity.
        /// </summary>
        [Fact]
        public void OverrideStartCapsTheQuantityAndTheQuantityOverridesRunBeforeAndAfter()
        {
            // The override variables (item, maximum 5, start at 2, caption, description) are set
            // before the dialog block reads them.
            string blocks = TrackedReceipt.Custom("qty", Set("override_item_number", Text("1000")), Set("override_max_quantity", Text("5")),
                Set("override_init_quantity", Text("2")), Set("override_quantity_caption", Text("Pallets")), Set("override_description", Text("Override item")),
                TrackedReceipt.Quantity("2", "0", "0"), TrackedReceipt.Run("50530"));
            // The override OV1 points at workflow receive_ov and names before_qty and after_qty,
            // which differ only in EVENTTRIGGER.
            string overrides = "<OVERRIDES><OVERRIDE><CODE>OV1</CODE><APPCODE>receive_ov</APPCODE>"
                + "<EVENT><EVENTTYPE>2</EVENTTYPE><EVENTNAME>before_qty</EVENTNAME><CUSTOMEVENTNAME/><HANDLED>0</HANDLED><EVENTTRIGGER>0</EVENTTRIGGER></EVENT>"
                + "<EVENT><EVENTTYPE>2</EVENTTYPE><EVENTNAME>after_qty</EVENTNAME><CUSTOMEVENTNAME/><HANDLED>0</HANDLED><EVENTTRIGGER>1</EVENTTRIGGER></EVENT></OVERRIDE></OVERRIDES>";
            // The menu item raises "qty", the custom event in blocks.
            using (var s = TrackedReceipt.Open(blocks, TrackedReceipt.CustomMenu("Qty", "F4"), erp =>
            {
                // Appended after the receive workflow file that Open has already written, which is
                // why this only works inside data.
                File.AppendAllText(Path.Combine(erp.Folder, "96001.workflow=receive.xml"), "<OVERRIDE>OV1</OVERRIDE>");
                erp.Reply(96003, overrides);
                // The override workflow is served under its own key, workflow=receive_ov.
                erp.Reply(96001, "workflow", "receive_ov", "<xml>" + TrackedReceipt.Custom("before_qty", TrackedReceipt.Run("50531"))
                    + TrackedReceipt.Custom("after_qty", TrackedReceipt.Run("50532")) + "</xml>");
                erp.Reply(50530, "<SUCCESS>1</SUCCESS>");
                erp.Reply(50531, "<SUCCESS>1</SUCCESS>");
                erp.Reply(50532, "<SUCCESS>1</SUCCESS>");
            }))
            {
                // The override's description and caption replace the item's own, and the dialog
                // starts at 2.
                Assert.Equal("== \n(OK)\n(Cancel)\n1000\nOverride item\nPallets\n[: 2]\n[Unit of measure: PCS]\n(calculator.png)", s.Do("key F4"));
                // before_qty runs before the dialog has values, so its call has no form.
                // parameters.
                Assert.DoesNotContain("form.", s.Last(50531));
                TrackedReceipt.Sent(s, 702, "item_number=1000");

                // The calculator works out 4 × 2.
                s.Do("tap calculator.png");
                s.Do("tap 4");
                s.Do("tap X");
                // "=" before the second number keeps the operator.
                Assert.Contains("\nX\n(AC)\n", s.Do("tap ="));
                s.Do("tap 2");
                Assert.Contains("\n8\n(AC)\n", s.Do("tap ="));
                // The result 8 goes back into the Pallets field.
                Assert.Contains("\nPallets\n[: 8]\n", s.Do("tap OK"));
                // 8 is over the override maximum of 5, so the save is refused and the dialog stays
                // open.
                Assert.EndsWith("\n! Error: The quantity cannot be more than 5 PCS. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("fill Pallets = 5");
                s.Do("tap OK");
                // Only the allowed 5 is saved; after_qty then runs and sees the same quantity.
                TrackedReceipt.Sent(s, 50530, "dialog_result=1", "form.QuantityUserUOM=5", "form.TotalQuantityLineUOM=7");
                TrackedReceipt.Sent(s, 50532, "form.QuantityUserUOM=5");
            }
        }

        /// <summary>
        /// Behaviours per item set where the starting quantity comes from: item 1000 takes it from
        /// the bin (event 102) and item 1001 from event 101.
        /// </summary>
        [Fact]
        public void InitialQuantityComesFromTheBinOrTheLotAndALotTrackedLineNeedsItsLot()
        {
            // The item is found on a line by Item No_, then the dialog opens starting from "0",
            // with the lot required by LotTracked.
            string blocks = Chain(Block("wmdmcontrollerhandleitembarcode"), Block("wmdmfindanyline", "columntofind", "Item No_", "searchvalue", Get("barcode.ItemNumber")),
                TrackedReceipt.Quantity("0", TrackedReceipt.LotTracked, "0"), TrackedReceipt.Run("50530"));
            using (var s = TrackedReceipt.Open(blocks, data: erp => erp.Reply(50530, "<SUCCESS>1</SUCCESS>"), behaviors: new[] {
                TrackedReceipt.Behavior("item_no", "1000", "scan_quantity_behavior", "4", "quantity_validation", "0"),
                TrackedReceipt.Behavior("item_no", "1001", "scan_quantity_behavior", "7", "quantity_validation", "0") }))
            {
                // The bin gives 12. The lot field is empty because this workflow does not make a
                // lot.
                Assert.Equal(Dialog + "Lot number\n[: ]\n(info.png)\nExpiry date\n[: ]\n(calendar.png)\nQuantity\n[: 12]\n[Unit of measure: PCS]\n(calculator.png)", s.Scan("1000"));
                TrackedReceipt.Sent(s, 102, "item_number=1000", "variant_code=", "bin_code=A-01", "uom=PCS");
                // A lot-tracked line can't be saved without a lot number.
                Assert.EndsWith("\n! Error: Enter a lot number. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("tap Cancel");
                // Cancel still runs the next block, with a dialog result of 2 rather than 1.
                TrackedReceipt.Sent(s, 50530, "dialog_result=2");

                Assert.Contains("\nTouring bicycle\nQuantity\n[: 7]\n", s.Scan("1001"));
                // Event 101 is asked with empty serial and lot numbers.
                TrackedReceipt.Sent(s, 101, "item_number=1001", "serial_number=", "lot_number=", "uom=PCS");
                s.Do("tap OK");
                TrackedReceipt.Sent(s, 50530, "dialog_result=1", "form.QuantityUserUOM=7", "form.TotalQuantityLineUOM=8");
            }
        }

        /// <summary>
        /// The BOX barcode reports 2 PCS per box, and the behaviour keeps the scanned unit.
        /// </summary>
        [Fact]
        public void AScannedBoxIsCountedInTheLineUnitAndCappedAtWhatIsLeftOnTheLine()
        {
            // A box of two of item 1000 on its PCS line, which has 5 left; the dialog takes the
            // scanned unit.
            using (var s = TrackedReceipt.Open(data: erp => erp.Reply(700, "barcode", "1000-BOX", "<ITEM><NUMBER>1000</NUMBER><DESCR>Bicycle</DESCR><UOM>BOX</UOM>"
                + "<BASEUOM>PCS</BASEUOM><UNITSOFMEASURE><UM code=\"PCS\" qty=\"1\"/><UM code=\"BOX\" qty=\"2\"/></UNITSOFMEASURE></ITEM>"),
                behaviors: TrackedReceipt.Behavior("default_uom_behavior", "5")))
            {
                // Its reply is keyed on the barcode 1000-BOX, so the plain 1000 scans elsewhere
                // are not affected.
                s.Scan("1000-BOX");
                // 5 PCS left ÷ 2 per box = 2.5 BOX.
                Assert.Contains("\nQuantity\n[: 2.5]\n[Unit of measure: BOX]\n", s.Do("tap Quantity"));
                s.Do("fill Quantity = 3");
                // 3 BOX is 6 PCS, more than the 5 left.
                Assert.EndsWith("\n! Error: The quantity cannot be more than 2.5 BOX. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("fill Quantity = 2");
                s.Do("tap OK");
                // 2 BOX is 4 PCS on the line, so the line's total is 3 + 4 = 7.
                TrackedReceipt.Sent(s, 50510, "form.QuantityUserUOM=2", "form.QuantityLineUOM=4", "form.TotalQuantityLineUOM=7", "form.UnitOfMeasure=BOX");
            }
        }

        /// <summary>
        /// The scan-required behaviour blocks entry by hand on a line until its item has been
        /// scanned.
        /// </summary>
        [Fact]
        public void ScanOnceLetsTheLineBeChangedByHandAndOneUnitNeedsNoDialog()
        {
            // One dialog block is shared by the scan chain and the change-quantity chain, both
            // starting from "1".
            string quantity = TrackedReceipt.Quantity("1", TrackedReceipt.LotTracked, "0");
            string blocks = Chain(Block("wmdmcontrollerhandleitembarcode"), Block("wmdmfindanyline", "columntofind", "Item No_", "searchvalue", Get("barcode.ItemNumber")),
                quantity, TrackedReceipt.Run("50530"))
                + Chain(Block("wmdmcontrollerchangequantityonrow"), quantity, TrackedReceipt.Run("50530"));
            // Standard action 2 with a required line; the test reaches it through the menu on a
            // selected line.
            string menu = Menu(new[] { "Caption", "Change", "Standard Action", "2", "Require Line", "1" });
            using (var s = TrackedReceipt.Open(blocks, menu, erp => erp.Reply(50530, "<SUCCESS>1</SUCCESS>"),
                TrackedReceipt.Behavior("scan_required_behavior", "1", "scan_quantity_behavior", "5", "quantity_validation", "0")))
            {
                // A scanned serial-tracked line needs no lot: one unit, no dialog.
                s.Scan("1001");
                // No dialog opened, yet the save event still got one unit.
                TrackedReceipt.Sent(s, 50530, "form.QuantityUserUOM=1", "form.QuantityLineUOM=1", "form.TotalQuantityLineUOM=1.0");

                s.Do("tap Bicycle");
                s.Do("menu");
                Assert.EndsWith("\n! Error: Scan the item on this line once before entering a quantity by hand. [OK]", s.Do("tap Change"));
                s.Do("answer OK");
                s.Do("tap Touring bicycle");
                s.Do("menu");
                // The scanned serial line opens the dialog for a change, starting at 0.0.
                Assert.StartsWith("== \n(OK)\n(Cancel)\n1001\nTouring bicycle\nQuantity\n[: 0.0]\n", s.Do("tap Change"));
                TrackedReceipt.Sent(s, 702, "item_number=1001");
                s.Do("tap Cancel");

                // Untracked lines of RE0001 are not lot-tracked.
                s.Scan("%WR%RE0001");
                s.Scan("1000");
                // The workflow stays in force after switching receipts; the untracked item passes
                // the lot check with one unit.
                TrackedReceipt.Sent(s, 50530, "receipt_no=RE0001", "barcode.ItemNumber=1000", "form.QuantityUserUOM=1");
            }
        }

        /// <summary>
        /// A panel with a save view writes its edits through event 920 before the workflow goes on,
        /// and stops it if that fails.
        /// </summary>
        [Fact]
        public void EditablePanelWithATableViewSavesThroughEvent920()
        {
            // Two columns, loaded from 50514, saved with the given WHERE view.
            string panel = Block("wmdmeditablepanelv2", "@labelpositionoptions", "1", "@noofcolumns", "2",
                "geteventid", "<block type=\"knownevent\"><field name=\"eventid\">50514</field></block>", "formtitle", "Lot", "savetableview", "WHERE (No.=CONST(L-0001))");
            using (var s = TrackedReceipt.Open(TrackedReceipt.Custom("panel", panel, TrackedReceipt.Run("50530")), TrackedReceipt.CustomMenu("Panel", "F4"),
                erp => erp.Reply(50530, "<SUCCESS>1</SUCCESS>")))
            {
                s.Do("key F4");
                s.Do("fill Vendor lot = V-78");
                s.Do("tap OK");
                // Unchanged fields are sent too, and the source event is the loading event.
                TrackedReceipt.Sent(s, 920, "settable=0", "setview=WHERE (No.=CONST(L-0001))", "setexprec=1", "source_event=50514", "setfldVendor Lot No_=V-78",
                    "setfldCondition=0", "setfldInspected=false");
                TrackedReceipt.Sent(s, 50530, "dialog_result=1");
                // The edits go only to 920; the next event sees the result without them.
                Assert.DoesNotContain("setfld", s.Last(50530));

                // Replacing the reply mid-test makes every later 920 call fail.
                s.Erp.Reply(920, "<RESULT><SUCCESS>0</SUCCESS><FAILURE>1</FAILURE></RESULT>");
                s.Do("key F4");
                Assert.EndsWith("\n! Error: The changes could not be saved. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                // The failed save stopped the chain, so 50530 has still been called only once.
                Assert.Equal(1, s.Count(50530));

                s.Do("key F4");
                s.Do("tap Cancel");
                // Cancel sends nothing to 920, so the count stays at the two saves attempted.
                Assert.Equal(2, s.Count(920));
                TrackedReceipt.Sent(s, 50530, "dialog_result=2");
            }
        }

        /// <summary>
        /// Builds one extension FIELD with its events and data type; the values go in as given.
        /// </summary>
        private static string Field(string name, string caption, string defaultEvent, string validationEvent, string dataType)
        {
            return "<FIELD><FIELD_NAME>" + name + "</FIELD_NAME><FIELD_CAPTION>" + caption + "</FIELD_CAPTION><DEFAULT_EVENT>" + defaultEvent + "</DEFAULT_EVENT><VALIDATION_EVENT>"
                + validationEvent + "</VALIDATION_EVENT><DATA_TYPE>" + dataType + "</DATA_TYPE></FIELD>";
        }
    }
}
