/*
 * WorkflowSession signs a device in on sample data, optionally swapping in a Receive workflow and
 * menu by registering replies before the device starts. Its helpers send commands, count and read
 * recorded requests, and build workflow XML as strings: Block, Text, Get and Set make blocks,
 * Chain links them through next, and Menu builds a form 24 menu table. WorkflowTests drives the
 * Receive tile with these helpers: opening it, scanning receipts and items, and running menu items
 * by shortcut, double tap or menu. It also covers dialog chains, lookups, standard actions,
 * override events and line merging, checking screens and the key=value pairs sent with each event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Device;
using Xunit;
using static SyvaZa.WarehouseInsight.Tests.WorkflowSession;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// A device signed in on the sample data (the README's start), with the "Receive" tile's
    /// workflow and menu replaced when a test gives its own.
    /// </summary>
    internal sealed class WorkflowSession : IDisposable
    {
        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");

        /// <summary>
        /// All data callbacks, replies and file edits are in place before the device starts and
        /// first reaches the ErpStandIn.
        /// </summary>
        public WorkflowSession(string workflow = null, string menu = null, Action<ErpStandIn> data = null)
        {
            Erp = new ErpStandIn();
            Erp.UseSampleData();
            // Runs before the workflow and menu replies. It can edit the sample files in
            // Erp.Folder or add replies of its own.
            data?.Invoke(Erp);
            if (workflow != null)
            {
                // The given blocks are wrapped in one xml root carrying the workflow namespace.
                Erp.Reply(96001, "workflow", "receive", "<xml xmlns=\"https://developers.google.com/blockly/xml\">" + workflow + "</xml>");
            }
            if (menu != null)
            {
                Erp.Reply(80000, "form_id", "24", menu);
            }
            Device = Handheld.Start(_deviceFolder);
            string config = Erp.ConfigBarcode();
            // Same framing as a configuration scan: the inner brackets are escaped so only the
            // outer pair frames the barcode.
            Device.Do("type <" + config.Replace("<", "&lt;").Replace(">", "&gt;") + ">");
            Device.Do("fill User name = alice");
            // Unlike the offline tests' SignIn, the landing page is not asserted here.
            Device.Do("fill Password = secret");
        }

        public ErpStandIn Erp { get; }

        public Handheld Device { get; }

        public string Do(string command)
        {
            return Device.Do(command);
        }

        /// <summary>
        /// A scan through the keyboard wedge.
        /// </summary>
        public string Scan(string barcode)
        {
            // The barcode is framed by "<" and ">" unescaped, so a barcode containing either
            // character would break the framing.
            return Device.Do("type <" + barcode + ">");
        }

        /// <summary>
        /// The last call of the event, as " key=value " pairs, or null.
        /// </summary>
        public string Last(int eventId)
        {
            // Matching on the id plus a space keeps event 700 from matching 7000. The added
            // trailing space makes every pair, including the last, read as " key=value ", so
            // Contains(" receipt_no=RE0001 ") works wherever the pair falls.
            string line = Erp.Requests.LastOrDefault(r => r.StartsWith(eventId + " "));
            return line == null ? null : line + " ";
        }

        public int Count(int eventId)
        {
            // Uses the same id-plus-space prefix as Last.
            return Erp.Requests.Count(r => r.StartsWith(eventId + " "));
        }

        public string Log
        {
            // Reads the device's log file on each call; it throws if the device has not written
            // one.
            get { return File.ReadAllText(Path.Combine(_deviceFolder, "WMDMLog.txt")); }
        }

        /// <summary>
        /// A block: "type", then fields (name, text) and values (name, block) as pairs; a value's
        /// block is a plain text block unless it starts with "&lt;".
        /// </summary>
        public static string Block(string type, params string[] parts)
        {
            // Parts are read in pairs. A name starting with "@" becomes a field with the text as
            // given. Other names become values: content starting with "<" is inserted as a block,
            // otherwise it is wrapped by Text. For example, ("eventid", "50012") gives a value
            // holding a text block 50012. An odd last part is ignored, and nothing is XML-escaped.
            string inner = "";
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                string name = parts[i];
                string content = parts[i + 1];
                if (name.StartsWith("@"))
                {
                    inner += "<field name=\"" + name.Substring(1) + "\">" + content + "</field>";
                }
                else
                {
                    inner += "<value name=\"" + name + "\">" + (content.StartsWith("<") ? content : Text(content)) + "</value>";
                }
            }
            return "<block type=\"" + type + "\">" + inner + "</block>";
        }

        public static string Text(string text)
        {
            return "<block type=\"text\"><field name=\"TEXT\">" + text + "</field></block>";
        }

        public static string Get(string variable)
        {
            return "<block type=\"variables_get\"><field name=\"VAR\">" + variable + "</field></block>";
        }

        public static string Set(string variable, string value)
        {
            // The variable name goes in as a field and the value as a block, or as text if it does
            // not start with "<".
            return Block("variables_set", "@VAR", variable, "VALUE", value);
        }

        /// <summary>
        /// The blocks chained one after another through "next".
        /// </summary>
        public static string Chain(params string[] blocks)
        {
            // Builds from the last block backwards: each earlier block loses its closing tag and
            // wraps the chain so far. For Chain(A, B, C): chain is C, then B plus
            // "<next>C</next></block>", then the same around A. Each block must end with
            // "</block>", and no blocks gives "".
            string chain = "";
            for (int i = blocks.Length - 1; i >= 0; i--)
            {
                chain = chain.Length == 0 ? blocks[i] : blocks[i].Substring(0, blocks[i].Length - "</block>".Length) + "<next>" + chain + "</next></block>";
            }
            return chain;
        }

        /// <summary>
        /// An on-premise workflow menu (event 80000, form 24): each row sets the named columns.
        /// </summary>
        public static string Menu(params string[][] rows)
        {
            // Every column is always written. Its position is the "i" used both in the column list
            // and in each row's F elements.
            string[] columns = { "Form ID", "Node ID", "NavEventGenID", "WebService", "WebService Method", "Standard Action", "Caption", "Shortcut", "Require Line", "Checkable", "Refresh On Success", "Require Confirm", "Disabled", "Text - Title", "Text - Prompt", "Text - Default", "Text - Max Length", "Qty - Title", "Qty - Prompt1", "Qty - Prompt2", "Qty - Prompt3", "Qty - Default", "Qty - Min", "Qty - Max", "Confirm Title", "Confirm Message", "Lookup Table", "Lookup Filter", "Icon Code" };
            // When a row leaves them unset, int and bool columns get "0" and string columns get
            // "".
            string[] ints = { "Node ID", "NavEventGenID", "Standard Action", "Lookup Table" };
            string[] bools = { "Require Line", "Checkable", "Refresh On Success", "Require Confirm", "Disabled" };
            Func<string, string> type = c => ints.Contains(c) ? "i" : bools.Contains(c) ? "b" : "s";
            var cols = new XElement("COLS", columns.Select((c, i) => new XElement("C", new XAttribute("t", type(c)), new XAttribute("n", c), new XAttribute("c", c),
                new XAttribute("v", "1"), new XAttribute("w", "0"), new XAttribute("i", i), new XAttribute("e", "0"), new XAttribute("eo", ""), new XAttribute("sc", "0"))));
            var table = new XElement("TABLE", new XAttribute("id", "menu"), cols, new XElement("ROWS", rows.Select(row => new XElement("R", new XElement("FIELDS",
                columns.Select((c, i) =>
                {
                    // A row alternates name and value, and the even-position check makes sure a
                    // name matched. Example: {"Caption", "Close", "Standard Action", "1"} gives
                    // Caption "Close", Standard Action "1", Node ID "0" and Shortcut "".
                    int at = Array.IndexOf(row, c);
                    string value = at >= 0 && at % 2 == 0 ? row[at + 1] : type(c) == "s" ? "" : "0";
                    return new XElement("F", new XAttribute("i", i), value);
                }))))));
            // Written without formatting, as one line with no whitespace between elements.
            return table.ToString(SaveOptions.DisableFormatting);
        }

        public void Dispose()
        {
            // The device is disposed before the ErpStandIn and the folder it writes into.
            Device.Dispose();
            Erp.Dispose();
            Directory.Delete(_deviceFolder, true);
        }
    }

    /// <summary>
    /// The workflow jobs from the README's start: the sample "Receive" tile opens its workflow,
    /// a scanned receipt fills the grid, menu items and a chain of dialog blocks run with the
    /// values entered and send them to the ERP.
    /// </summary>
    public sealed class WorkflowTests
    {
        /// <summary>
        /// Line grid header; a line's row follows on the next line, and "&gt; " marks the selected
        /// line.
        /// </summary>
        private const string Grid = "| Line | Item | Description | Qty | Received | To receive |\n";

        [Fact]
        public void ReceiveTileOpensWorkflowScreenAndItsMenu()
        {
            using (var s = new WorkflowSession())
            {
                string screen = s.Do("tap Receive");
                // Before a receipt is scanned, the screen shows only its status.
                Assert.Equal("== Receive\nScan a receipt", screen);
                // The workflow is fetched with include_override=1, and the menu is fetched for the
                // same workflow.
                Assert.Contains(" workflow=receive include_override=1 ", s.Last(96001));
                Assert.Contains(" workflow=receive ", s.Last(80000));
                // Menu items show their captions with shortcuts; Close has none.
                Assert.Equal("== Receive\n- Note F2\n- Quantity ENTER\n- Check F3\n- Close\nScan a receipt", s.Do("menu"));

                Assert.StartsWith("== Warehouse Insight\n- Receive\n", s.Do("tap Close"));
            }
        }

        [Fact]
        public void ScannedReceiptFillsHeaderAndGridAndScannedItemSelectsItsLine()
        {
            using (var s = new WorkflowSession())
            {
                s.Do("tap Receive");
                string screen = s.Scan("%WR%re0001");
                // The receipt fills the header fields and the line grid, and the first line is
                // selected.
                Assert.Equal("== Receive\nReceipt:\nRE0001\nVendor:\nFabrikam\nReceipt RE0001: 2 lines\n" + Grid
                    + "> | 10000 | 1000 | Bicycle | 5 | 0 | 0 |\n| 20000 | 1001 | Touring bicycle | 3 | 1 | 0 |", screen);
                Assert.Contains(" receipt_no=RE0001 ", s.Last(50000));

                // Plain text goes to event 700, which answers with the item.
                screen = s.Scan("1001");
                // Plain text has no prefix, so it goes to event 700 with the screen's form id.
                Assert.Contains(" barcode=1001 form_id=24 ", s.Last(700));
                // The scanned item's line becomes the selected one.
                Assert.EndsWith("Item 1001: Touring bicycle\n" + Grid + "| 10000 | 1000 | Bicycle | 5 | 0 | 0 |\n> | 20000 | 1001 | Touring bicycle | 3 | 1 | 0 |", screen);
            }
        }

        [Fact]
        public void MenuShortcutAndRowDoubleTapRunTheirItemsAndSendTheValueEntered()
        {
            using (var s = new WorkflowSession())
            {
                s.Do("tap Receive");
                s.Scan("%WR%RE0001");
                // F2 is the Note item's shortcut, so it opens the text dialog directly.
                string screen = s.Do("key F2");
                Assert.Equal("== \nNote\n(OK)\n(Cancel)\nNote for receipt RE0001\n[: ]", screen);
                s.Do("fill Note for receipt RE0001 = Left at dock 3");
                screen = s.Do("tap OK");
                // The entered text is sent as action_result.
                Assert.Contains(" action_result=Left at dock 3 ", s.Last(50001));
                Assert.EndsWith("\n! Message: Note saved. [OK]", screen);
                // Refresh On Success reloads the receipt.
                Assert.Equal(2, s.Count(50000));

                s.Do("answer OK");
                s.Do("tap Touring bicycle");
                // The first tap selects the line and the second runs the Quantity item. Its
                // default 3 is the line's Qty.
                screen = s.Do("tap Touring bicycle");
                Assert.Equal("== \nQuantity\n(OK)\n(Cancel)\nQuantity to receive of item 1001\n[: 3]", screen);
                s.Do("fill Quantity to receive of item 1001 = 2");
                s.Do("tap OK");
                // The selected line's Line No_ is sent along with the entered quantity.
                Assert.Contains(" Line No_=20000 ", s.Last(50003));
                Assert.Contains(" action_result=2 ", s.Last(50003));

                // The closed dialogs take no scan: the item is decoded once, by the screen.
                s.Scan("1001");
                Assert.Equal(1, s.Count(700));
            }
        }

        [Fact]
        public void CheckRunsItsDialogChainAndShowsTheReplyMessageOrError()
        {
            using (var s = new WorkflowSession())
            {
                s.Do("tap Receive");
                s.Scan("%WR%RE0001");
                s.Do("menu");
                Assert.EndsWith("\nCheck\n(Yes)\n(No)\nCheck this receipt?", s.Do("tap Check"));
                s.Do("tap Yes");
                s.Do("fill How many pallets? = 2");
                // After the pallets are entered, a choice dialog offers its options plus Cancel.
                Assert.EndsWith("\nCondition\nCondition of the goods?\n(Good)\n(Damaged)\n(Cancel)", s.Do("tap OK"));
                string screen = s.Do("tap Good");
                // Both dialog answers go in one request to event 50002.
                Assert.Contains(" pallets=2 ", s.Last(50002));
                Assert.Contains(" condition=Good ", s.Last(50002));
                Assert.StartsWith("== Receive\n", screen);
                Assert.EndsWith("\n! Message: Receipt checked. [OK]", screen);

                s.Do("answer OK");
                // F3 is Check's shortcut, so it starts the same chain without the menu.
                s.Do("key F3");
                s.Do("tap Yes");
                s.Do("fill How many pallets? = 1");
                s.Do("tap OK");
                screen = s.Do("tap Damaged");
                Assert.Contains(" condition=Damaged ", s.Last(50002));
                // An ERROR in the reply is shown as an error instead of the message.
                Assert.EndsWith("\n! Error: Damaged goods go to the quarantine bin. [OK]", screen);
            }
        }

        [Fact]
        public void MenuItemNeedsItsLineYesAndSuccessBeforeRefreshAndCloseRunsCloseForm()
        {
            // Two separate chains are concatenated: one runs at data reload and calls 50012, the
            // other runs at close form and calls 50013.
            string workflow = Chain(Block("wmdmcontrollerreloaddocumentdata"), Block("wmdmruneventv2", "eventid", "50012"))
                + Chain(Block("wmdmcontrollercloseform"), Block("wmdmruneventv2", "eventid", "50013"));
            // Line info needs a selected line, Post needs a confirmation and refreshes on success,
            // and Close is standard action 1.
            string menu = Menu(
                new[] { "Caption", "Line info", "Require Line", "1", "NavEventGenID", "50011" },
                new[] { "Caption", "Post", "NavEventGenID", "50010", "Require Confirm", "1", "Confirm Title", "Post", "Confirm Message", "Post as [user_name]?", "Refresh On Success", "1" },
                new[] { "Caption", "Close", "Standard Action", "1" });
            // Registered before the device starts, so the first Post fails.
            using (var s = new WorkflowSession(workflow, menu, erp => erp.Reply(50010, "<ERROR>The receipt is not released.</ERROR>")))
            {
                s.Erp.Reply(50012, "<SUCCESS>1</SUCCESS>");
                s.Erp.Reply(50013, "<SUCCESS>1</SUCCESS>");
                s.Do("tap Receive");
                // Opening the screen loads its data once, which runs the reload chain.
                Assert.Equal(1, s.Count(50012));
                s.Do("menu");
                // With no line selected, Line info sends nothing and shows an empty screen.
                Assert.Equal("== ", s.Do("tap Line info"));
                Assert.Equal(0, s.Count(50011));

                s.Do("menu");
                // [user_name] in the confirm message becomes the signed-in user's name.
                Assert.Equal("== \nPost\n(Yes)\n(No)\nPost as alice?", s.Do("tap Post"));
                s.Do("tap No");
                // No cancels the item before its event.
                Assert.Equal(0, s.Count(50010));

                s.Do("menu");
                s.Do("tap Post");
                Assert.Equal("== \n! Error: The receipt is not released. [OK]", s.Do("tap Yes"));
                // A failed Post does not refresh, so the reload chain has still run only once.
                Assert.Equal(1, s.Count(50012));

                s.Do("answer OK");
                // A later reply replaces the earlier one, so this Post succeeds and the refresh
                // runs the reload chain a second time.
                s.Erp.Reply(50010, "<SUCCESS>1</SUCCESS>");
                s.Do("menu");
                s.Do("tap Post");
                s.Do("tap Yes");
                Assert.Equal(2, s.Count(50012));

                s.Do("menu");
                Assert.StartsWith("== Warehouse Insight\n", s.Do("tap Close"));
                // Close runs the close form chain exactly once.
                Assert.Equal(1, s.Count(50013));
            }
        }

        [Fact]
        public void LookupActionsPutTheChosenRowInContextOrScanItsBarcode()
        {
            // Vendor (27) picks from table 23 with a filter, using WebService as the list of
            // fields. Find item (9) picks from table 27. Item by text (12) asks for text.
            string menu = Menu(
                new[] { "Caption", "Vendor", "Standard Action", "27", "NavEventGenID", "50040", "Lookup Table", "23", "Lookup Filter", "Blocked=0", "WebService", "No_,Name", "Text - Title", "Vendors", "Text - Prompt", "Pick a vendor" },
                new[] { "Caption", "Find item", "Standard Action", "9", "NavEventGenID", "50030", "Lookup Table", "27", "Text - Title", "Items" },
                new[] { "Caption", "Item by text", "Standard Action", "12", "NavEventGenID", "50031", "Text - Title", "Search", "Text - Prompt", "Item text" });
            using (var s = new WorkflowSession(menu: menu))
            {
                // Event 412 answers every lookup with this two-row list.
                s.Erp.Reply(412, "<TABLE id=\"list\"><COLS><C t=\"s\" n=\"No_\" c=\"No.\" v=\"1\" w=\"0\" i=\"0\" e=\"0\" eo=\"\" sc=\"1\"/><C t=\"s\" n=\"Name\" c=\"Name\" v=\"1\" w=\"0\" i=\"1\" e=\"0\" eo=\"\" sc=\"1\"/>"
                    + "<C t=\"s\" n=\"Barcode\" c=\"Barcode\" v=\"1\" w=\"0\" i=\"2\" e=\"0\" eo=\"\" sc=\"1\"/></COLS><ROWS>"
                    + "<R><FIELDS><F i=\"0\">V100</F><F i=\"1\">Fabrikam</F><F i=\"2\">1001</F></FIELDS></R><R><FIELDS><F i=\"0\">V200</F><F i=\"1\">Contoso</F><F i=\"2\">1000</F></FIELDS></R></ROWS></TABLE>");
                s.Erp.Reply(50040, "<SUCCESS>1</SUCCESS>");
                s.Erp.Reply(50030, "<SUCCESS>1</SUCCESS>");
                s.Erp.Reply(50031, "<VALUE>1001</VALUE>");
                s.Do("tap Receive");
                s.Scan("%WR%RE0001");
                s.Do("menu");
                // The list opens with its first row selected.
                Assert.EndsWith("\nVendors\nPick a vendor\n(OK)\n(Cancel)\n| No. | Name | Barcode |\n> | V100 | Fabrikam | 1001 |\n| V200 | Contoso | 1000 |", s.Do("tap Vendor"));
                // The lookup request carries the table id, the filter and the fields from
                // WebService.
                Assert.Contains(" table_id=23 table_filter=Blocked=0 table_fields=No_,Name ", s.Last(412));
                s.Do("tap Contoso");
                s.Do("tap OK");
                // The chosen row is sent as one action_result.<column> pair per column.
                Assert.Contains(" action_result.No_=V200 ", s.Last(50040));
                Assert.Contains(" action_result.Name=Contoso ", s.Last(50040));

                // The chosen row's Barcode is scanned: item 1001 goes through event 700.
                s.Do("menu");
                s.Do("tap Find item");
                // OK keeps the first row, whose Barcode 1001 is scanned and shown as the item.
                Assert.Contains("Item 1001: Touring bicycle\n", s.Do("tap OK"));
                Assert.Contains(" table_id=27 ", s.Last(50030));

                s.Scan("%WR%RE0001");
                s.Do("menu");
                s.Do("tap Item by text");
                s.Do("fill Item text = touring");
                Assert.Contains("Item 1001: Touring bicycle\n", s.Do("tap OK"));
                // The entered text is sent as action_result. The VALUE 1001 in the reply is then
                // scanned like the lookup's barcode.
                Assert.Contains(" action_result=touring ", s.Last(50031));
            }
        }

        [Fact]
        public void PictureModuleHideCompletedAndChangeQuantityActions()
        {
            // Standard actions 21, 37, 30, 2 and 34 drive Picture, Again, Hide completed, Change
            // and Photo; Picture and Change need a selected line.
            string menu = Menu(
                new[] { "Caption", "Picture", "Standard Action", "21", "Require Line", "1" },
                new[] { "Caption", "Again", "Standard Action", "37", "WebService", "Receive" },
                new[] { "Caption", "Hide completed", "Standard Action", "30" },
                new[] { "Caption", "Change", "Standard Action", "2", "Require Line", "1" },
                new[] { "Caption", "Photo", "Standard Action", "34", "NavEventGenID", "50042" },
                new[] { "Caption", "Close", "Standard Action", "1" });
            // The change chain is added to the sample workflow file's top-level blocks.
            string change = Chain(Block("wmdmcontrollerchangequantityonrow"), Block("wmdmruneventv2", "eventid", "50041"));
            using (var s = new WorkflowSession(menu: menu, data: erp =>
            {
                string path = Path.Combine(erp.Folder, "96001.workflow=receive.xml");
                File.WriteAllText(path, File.ReadAllText(path).Replace("</xml>", change + "</xml>"));
                path = Path.Combine(erp.Folder, "50000.receipt_no=RE0001.xml");
                File.WriteAllText(path, File.ReadAllText(path).Replace("<F i=\"4\">1</F><F i=\"5\">0</F>", "<F i=\"4\">1</F><F i=\"5\">2</F>"));
            }))
            {
                s.Erp.Reply(10011, "<PICTURE value=\"iVBORw0KGgo=\"/>");
                s.Erp.Reply(50041, "<SUCCESS>1</SUCCESS>");
                s.Do("tap Receive");
                s.Scan("%WR%RE0001");
                s.Do("tap Touring bicycle");
                s.Do("menu");
                // The picture opens a page with Close and Stay.
                Assert.Equal("== \nImage\n(Close)\n(Stay)", s.Do("tap Picture"));
                // The request carries the selected line's item number and the screen width.
                Assert.Contains(" item_number=1001 screen_width=", s.Last(10011));
                Assert.StartsWith("== Receive\n", s.Do("tap Close"));

                s.Do("menu");
                s.Do("tap Change");
                // The change chain runs with the selected line's Line No_.
                Assert.Contains(" Line No_=20000 ", s.Last(50041));

                // No photo picked: the item stops before its event.
                s.Do("menu");
                s.Do("tap Photo");
                Assert.Null(s.Last(50042));

                // The new screen starts from this page's context, so it loads the same receipt.
                s.Do("menu");
                string screen = s.Do("tap Again");
                // The new screen loads the receipt a second time.
                Assert.Equal(2, s.Count(50000));
                Assert.StartsWith("== Receive\nReceipt:\nRE0001\nVendor:\nFabrikam\nScan a receipt\n" + Grid, screen);
                s.Do("menu");
                s.Do("tap Close");

                s.Do("menu");
                screen = s.Do("tap Hide completed lines");
                Assert.EndsWith(Grid + "> | 10000 | 1000 | Bicycle | 5 | 0 | 0 |", screen);
                // Once lines are hidden, the same menu item reads "Show completed lines".
                Assert.Contains("\n- Show completed lines\n", s.Do("menu"));
            }
        }

        [Fact]
        public void OverrideEventsRunBeforeAndAfterOpeningAndHandledSkipsTheBlueprint()
        {
            // Override OV1 points to workflow receive_ov. It has before_open with HANDLED 1 and
            // EVENTTRIGGER 0, and after_open with HANDLED 0 and EVENTTRIGGER 1.
            string overrides = "<OVERRIDES><OVERRIDE><CODE>OV1</CODE><APPCODE>receive_ov</APPCODE>"
                + "<EVENT><EVENTTYPE>0</EVENTTYPE><EVENTNAME>before_open</EVENTNAME><CUSTOMEVENTNAME/><HANDLED>1</HANDLED><EVENTTRIGGER>0</EVENTTRIGGER></EVENT>"
                + "<EVENT><EVENTTYPE>0</EVENTTYPE><EVENTNAME>after_open</EVENTNAME><CUSTOMEVENTNAME/><HANDLED>0</HANDLED><EVENTTRIGGER>1</EVENTTRIGGER></EVENT>"
                + "</OVERRIDE></OVERRIDES>";
            // The blueprint's title "Blueprint" never shows, as the result below checks.
            string blueprint = Chain(Block("wmdmcontrollerinitform"), Block("wmdmsettitle", "expression", "Blueprint"));
            // In the after_open chain, [title] reads that custom event's title field, giving
            // "After after_open", not the page title.
            string overrideFlow = Chain(Block("customevent", "title", "before_open"), Block("wmdmsettitle", "expression", "Override"))
                + Chain(Block("customevent", "title", "after_open"), Block("wmdmsetstatus", "expression", "After [title]"));
            using (var s = new WorkflowSession(data: erp =>
            {
                erp.Reply(96003, overrides);
                // The receive workflow names OV1 after its xml root, which makes the device load
                // receive_ov.
                erp.Reply(96001, "workflow", "receive", "<xml>" + blueprint + "</xml><OVERRIDE>OV1</OVERRIDE>");
                erp.Reply(96001, "workflow", "receive_ov", "<xml>" + overrideFlow + "</xml>");
            }))
            {
                // The handled before_open replaces the blueprint's opening, and after_open runs
                // after it.
                Assert.Equal("== Override\nAfter after_open", s.Do("tap Receive"));
                Assert.Contains(" workflow=receive_ov ", s.Last(96001));
            }
        }

        [Fact]
        public void ScansReachTheEntryBlockOfTheirTypeAndUnknownTextIsTextOnly()
        {
            // Three entry chains, each writing its barcode field to the status.
            string workflow = Chain(Block("wmdmcontrollerhandlebinbarcode"), Block("wmdmsetstatus", "expression", "Bin [barcode.BinNumber]"))
                + Chain(Block("wmdmcontrollerhandledocumentbarcode"), Block("wmdmsetstatus", "expression", "Document [barcode.DocumentNumber]"))
                + Chain(Block("wmdmcontrollertextonlybarcode"), Block("wmdmsetstatus", "expression", "Text [barcode.OriginalBarcode]"));
            using (var s = new WorkflowSession(workflow))
            {
                s.Erp.Reply(700, "barcode", "B-01", "<BIN>B-01</BIN>");
                // XYZ gets an error from event 700, so it reaches the text-only block.
                s.Erp.Reply(700, "barcode", "XYZ", "<ERROR>Unknown barcode</ERROR>");
                s.Do("tap Receive");
                Assert.Equal("== \nBin B-01", s.Scan("B-01"));
                // The %PO% prefix reaches the document block, with the number in DocumentNumber.
                Assert.Equal("== \nDocument 106001", s.Scan("%PO%106001"));
                Assert.Equal("== \nText XYZ", s.Scan("XYZ"));
                Assert.Contains(" barcode=XYZ ", s.Last(700));
            }
        }

        [Fact]
        public void UpdateOptionOneMergesLinesByLineNumber()
        {
            // Only the line number column is named; every other line column is set to an empty
            // field.
            var fields = new List<string> { "@linenumbercolumn", "Line No_" };
            foreach (string field in "quantitytoprocess quantityprocessed quantitytotal bincodecolumn shelfcolumn itemnumbercolumn variantcolumn lotnumbercolumn serialnumbercolumn uomcolumn expirydatecolumn".Split(' '))
            {
                fields.AddRange(new[] { "@" + field, "" });
            }
            // The form start sets the line fields. A document scan stores the number and loads
            // 50000 with UpdateOption 0, and an item scan loads 50020 with UpdateOption 1.
            string workflow = Chain(Block("wmdmcontrollerinitform"), Block("wmdmconfigurelinefields", fields.ToArray()))
                + Chain(Block("wmdmcontrollerhandledocumentbarcode"), Set("receipt_no", Get("barcode.DocumentNumber")), Block("wmdmloaddatasetv2", "@UpdateOption", "0", "eventid", "50000"))
                + Chain(Block("wmdmcontrollerhandleitembarcode"), Block("wmdmloaddatasetv2", "@UpdateOption", "1", "eventid", "50020"));
            using (var s = new WorkflowSession(workflow))
            {
                string line = File.ReadAllText(Path.Combine(s.Erp.Folder, "50000.receipt_no=RE0001.xml"));
                // Keeps the sample line table's columns so the 50020 reply has the same layout.
                line = line.Substring(line.IndexOf("<TABLE id=\"line\">"));
                s.Erp.Reply(50020, line.Substring(0, line.IndexOf("<ROWS>")) + "<ROWS>"
                    + "<R><FIELDS><F i=\"0\">20000</F><F i=\"1\">1001</F><F i=\"2\">Touring bicycle</F><F i=\"3\">3</F><F i=\"4\">1</F><F i=\"5\">2</F></FIELDS></R>"
                    + "<R><FIELDS><F i=\"0\">30000</F><F i=\"1\">1002</F><F i=\"2\">Helmet</F><F i=\"3\">4</F><F i=\"4\">0</F><F i=\"5\">0</F></FIELDS></R></ROWS></TABLE>");
                s.Do("tap Receive");
                s.Scan("%WR%RE0001");
                string screen = s.Scan("1001");
                // Merged by Line No_: 10000 is kept, 20000 is replaced, and 30000 is appended and
                // selected.
                Assert.EndsWith(Grid + "| 10000 | 1000 | Bicycle | 5 | 0 | 0 |\n| 20000 | 1001 | Touring bicycle | 3 | 1 | 2 |\n> | 30000 | 1002 | Helmet | 4 | 0 | 0 |", screen);
            }
        }
    }
}
