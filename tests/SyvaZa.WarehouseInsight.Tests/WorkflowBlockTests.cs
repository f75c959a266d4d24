/*
 * Drives the workflow interpreter end to end. Each test builds a workflow as a string of block XML
 * from small helpers and starts a WorkflowSession with it, sometimes with a menu. It then queues
 * replies from the simulated ERP by event number and steers the session with text commands such as
 * tap, fill, scan and wait. Assertions check the rendered screen text and the requests the ERP
 * received. Order matters: each Do or Scan call continues from the screen the previous call left,
 * and every session is disposed through using.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static SyvaZa.WarehouseInsight.Tests.WorkflowSession;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The workflow blocks and the interpreter's rules, each test a small workflow of its own behind
    /// the sample "Receive" tile.
    /// </summary>
    public sealed class WorkflowBlockTests
    {
        /// <summary>
        /// The value goes into the NUM field unescaped, so it must already be valid XML text.
        /// </summary>
        private static string Number(string value)
        {
            return "<block type=\"math_number\"><field name=\"NUM\">" + value + "</field></block>";
        }

        private static string Compare(string op, string a, string b)
        {
            // The operator goes under @OP and the two operand blocks under A and B, as the
            // name/value pairs that Block takes after the type.
            return Block("logic_compare", "@OP", op, "A", a, "B", b);
        }

        /// <summary>
        /// controls_if with (condition, statement) pairs; a null condition is the ELSE.
        /// </summary>
        private static string If(params string[] parts)
        {
            // Parts are taken in pairs, and i / 2 numbers the branch. For example, If(c0, s0, c1,
            // s1, null, s2) gives IF0/DO0, then IF1/DO1 at i = 2, then ELSE at i = 4. An
            // odd-length array throws when parts[i + 1] is read.
            string inner = "";
            for (int i = 0; i < parts.Length; i += 2)
            {
                inner += parts[i] == null ? "<statement name=\"ELSE\">" + parts[i + 1] + "</statement>"
                    : "<value name=\"IF" + i / 2 + "\">" + parts[i] + "</value><statement name=\"DO" + i / 2 + "\">" + parts[i + 1] + "</statement>";
            }
            return "<block type=\"controls_if\">" + inner + "</block>";
        }

        private static string Menu(params string[] customEvents)
        {
            // Each custom event name becomes one menu entry whose caption and WebService value are
            // both that name, with Standard Action fixed at 38. Tests tap the entry by that name.
            return WorkflowSession.Menu(customEvents.Select(e => new[] { "Caption", e, "Standard Action", "38", "WebService", e }).ToArray());
        }

        private static string LineFields()
        {
            // The list alternates argument names and values. The five line roles map to receipt
            // columns, and the seven other columns are set to empty strings, giving 24 entries, or
            // 12 pairs.
            var fields = new List<string> { "@linenumbercolumn", "Line No_", "@quantitytotal", "Quantity", "@quantityprocessed", "Qty_ Received", "@quantitytoprocess", "Qty_ to Receive", "@itemnumbercolumn", "Item No_" };
            foreach (string field in "bincodecolumn shelfcolumn variantcolumn lotnumbercolumn serialnumbercolumn uomcolumn expirydatecolumn".Split(' '))
            {
                fields.AddRange(new[] { "@" + field, "" });
            }
            return Block("wmdmconfigurelinefields", fields.ToArray());
        }

        [Fact]
        public void ChainStopsOnFalseIfTakesItsBranchAndBadBlocksShowTheirError()
        {
            // Four chains: the init-form chain runs on tapping Receive, and the two customevent
            // chains run from the menu. With n = 5, r1 skips the IF0 branch (5 > 10 is false) and
            // takes IF1, so it becomes do1. r2 falls to ELSE.
            string workflow = Chain(Block("wmdmcontrollerinitform"),
                    Set("n", Number("5")),
                    If(Compare("GT", Get("n"), Number("3")), Set("r0", Text("do0"))),
                    If(Compare("GT", Get("n"), Number("10")), Set("r1", Text("no")), Compare("GT", Get("n"), Number("3")), Set("r1", Text("do1")), null, Set("r1", Text("no"))),
                    If(Compare("GT", Get("n"), Number("10")), Set("r2", Text("no")), null, Set("r2", Text("else"))),
                    // Text compares alphabetically, not by length: "abc" is less than "zz".
                    If(Compare("LT", Text("abc"), Text("zz")), Set("r3", Text("earlier")), null, Set("r3", Text("later"))),
                    // A number and a text that is no number compare as text.
                    If(Compare("EQ", Number("5"), Text("five")), Set("r4", Text("same")), null, Set("r4", Text("differ"))),
                    Block("wmdmsetstatus", "expression", "[r0] [r1] [r2] [r3] [r4] [unset]."),
                    // A value under another name stands in for a missing one.
                    Block("wmdmsettitle", "other", "first value"),
                    Block("logic_boolean", "@BOOL", "FALSE"),
                    Block("wmdmsettitle", "expression", "after false"))
                + Chain(Block("wmdmcontrollerinitform"), Block("wmdmsettitle", "expression", "second entry"))
                + Chain(Block("customevent", "title", "Missing"), Block("wmdmsettitle"))
                + Chain(Block("customevent", "title", "Unknown"), Block("wmdmnosuchblock"));
            using (var s = new WorkflowSession(workflow, Menu("missing", "unknown")))
            {
                // [unset] renders as nothing, which leaves a space before the period. The title
                // stays "first value", so neither "after false" nor the second init chain's
                // "second entry" reaches the screen.
                Assert.Equal("== first value\ndo0 do1 else earlier differ .", s.Do("tap Receive"));
                s.Do("menu");
                // A wmdmsettitle block with no argument reports its own serialized XML, Blockly
                // namespace included, on top of the screen that was already showing.
                Assert.Equal("== first value\ndo0 do1 else earlier differ .\n! Error: This block has no value: <block type=\"wmdmsettitle\" xmlns=\"https://developers.google.com/blockly/xml\"></block> [OK]",
                    s.Do("tap missing"));
                // The error must be answered before the menu can be opened again.
                s.Do("answer OK");
                s.Do("menu");
                // An unknown block type names the type before the serialized block.
                Assert.EndsWith("\n! Error: Unknown block type wmdmnosuchblock.<block type=\"wmdmnosuchblock\" xmlns=\"https://developers.google.com/blockly/xml\"></block> [OK]", s.Do("tap unknown"));
            }
        }

        [Fact]
        public void DialogBlocksHandTheirResultsToTheFollowingBlocks()
        {
            // Dialog results pass on through action_result. name copies the first one before the
            // date form replaces it.
            string workflow = Chain(Block("customevent", "title", "dialogs"),
                Block("wmdmdialogsinputtextform", "formtitle", "Name", "formprompt", "Your name?", "default", "bob", "maxlength", "5"),
                Set("name", Get("action_result")),
                Block("wmdmdialogsinputdateform", "formtitle", "Date", "formprompt", "Delivery date?", "default", "2024-03-05", "format", "yyyy-MM-dd"),
                Block("wmdmdialogschooseoption", "title", "Zone", "message", "Which zone?", "options", "PICK,BULK,DOCK", "default", "BULK"),
                Block("wmdmdialogslookup", "formtitle", "Bins", "formprompt", "Pick a bin", "eventid", "50052"),
                Block("wmdmdialogssignature", "requirename", "1"),
                Block("wmdmshowpicture", "imageblob", Get("blob_0"), "displaytime", "1"),
                Block("wmdmruneventtovaluev2", "eventid", "50050", "@valuename", "weight"),
                Block("wmdmruneventtosettablefieldvalue", "tableno", "7354", "fieldname", "Zone", "filter", "action_result.Code"),
                Block("wmdmdialogsmessage", "title", "Done", "message", Block("wmdmevaltext", "expression", "[name] [date_universal] [selection_text] [action_result.Code] [weight] [signature_name]")),
                Block("wmdminspectcontext"),
                Block("wmdmruneventv2", "eventid", "50051"));
            using (var s = new WorkflowSession(workflow, Menu("dialogs")))
            {
                // This lookup reply holds one Code column and two rows, B-01 and B-02.
                s.Erp.Reply(50052, "<TABLE id=\"line\"><COLS><C t=\"s\" n=\"Code\" c=\"Code\" v=\"1\" w=\"0\" i=\"0\" e=\"0\" eo=\"\" sc=\"1\"/></COLS>"
                    + "<ROWS><R><FIELDS><F i=\"0\">B-01</F></FIELDS></R><R><FIELDS><F i=\"0\">B-02</F></FIELDS></R></ROWS></TABLE>");
                s.Erp.Reply(50050, "<VALUE>12.5</VALUE>");
                s.Erp.Reply(920, "<RESULT><SUCCESS>1</SUCCESS><FAILURE>0</FAILURE></RESULT>");
                s.Do("tap Receive");
                s.Do("menu");
                // The text form opens with its default, bob.
                Assert.Equal("== \nName\n(OK)\n(Cancel)\nYour name?\n[: bob]", s.Do("tap dialogs"));
                // maxlength 5 cuts "alice-smith" to "alice".
                Assert.EndsWith("[: alice]", s.Do("fill Your name? = alice-smith"));
                Assert.EndsWith("\nDelivery date?\n[2024-03-05]", s.Do("tap OK"));
                // Choosing a date confirms it.
                Assert.EndsWith("\nWhich zone?\n[Zone: BULK]", s.Do("fill Delivery date? = 2024-04-01"));
                s.Do("fill Zone = DOCK");
                // The lookup opens with its first row selected, as the ">" marker shows.
                Assert.EndsWith("\nPick a bin\n(OK)\n(Cancel)\n| Code |\n> | B-01 |\n| B-02 |", s.Do("tap OK"));
                // The lookup request already carries the zone chosen just before, as
                // selection_text.
                Assert.Contains(" selection_text=DOCK ", s.Last(50052));
                s.Do("tap B-02");
                // With requirename set, the signature dialog asks for a name, starting empty.
                Assert.EndsWith("\n[Name: ]", s.Do("tap OK"));

                Assert.EndsWith("\n! Error: Enter your name. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("fill Name = Alice");
                Assert.EndsWith("\n! Error: Please sign first. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("draw 1,1 20,20 40,5");
                // The picture shows blob_0 with a display time of 1, so a later wait can move past
                // it.
                Assert.Equal("== \nImage\n(Close)\n(Stay)", s.Do("tap OK"));
                // Waiting 1200 ms is longer than the one-second display time, so the picture
                // closes and the chain runs on to the message.
                string screen = s.Do("wait 1200");
                Assert.Contains(" blob_count=1 blob=1 signature_name=Alice ", s.Last(50050));
                // The filter becomes a view on action_result.Code = B-02, and the Zone field
                // carries DOCK from the earlier choice.
                Assert.Contains(" setview=WHERE (action_result.Code=CONST(B-02)) setexprec=1 source_event=0 setfldZone=DOCK ", s.Last(920));
                // date_universal renders the chosen day as "2024-04-01 00:00:00Z".
                Assert.Equal("== \n! Done: alice 2024-04-01 00:00:00Z DOCK B-02 12.5 Alice [OK]", screen);

                screen = s.Do("answer OK");
                // action_result still holds DOCK from the option dialog, while action_result.Code
                // holds B-02 from the lookup row.
                Assert.StartsWith("== Context Inspection\nContext Inspection\n(OK)\n(Cancel)\n| Name | Value |\n| action_result | DOCK |\n| action_result.Code | B-02 |\n", screen);
                Assert.Contains("\n| weight | 12.5 |", screen);
                // Cancel stops the chain.
                s.Do("tap Cancel");
                // No 50051 request is ever made, because the chain stopped at the inspection.
                Assert.Null(s.Last(50051));
            }
        }

        [Fact]
        public void PageBlocksSetHeaderSearchCardsRemainingAndContext()
        {
            // The init chain configures the page. The document-barcode chain loads the receipt and
            // fills the context, and the reload chain sends event 50060.
            string workflow = Chain(Block("wmdmcontrollerinitform"),
                    Block("wmdmsetheaderlabel", "label", "Dock", "text", "D3"),
                    Block("wmdmshowmanualsearchcontrol"),
                    Block("wmdmdisplaymode", "@mode", "1"),
                    LineFields(),
                    Block("wmdmshowremaining", "@Mode", "1"),
                    Block("wmdmaddconfigtocontext"),
                    Block("wmdmsetstatus", "expression", "Location [loc_code]"))
                + Chain(Block("wmdmcontrollerhandledocumentbarcode"),
                    Set("receipt_no", Get("barcode.DocumentNumber")),
                    Block("wmdmloaddatasetv2", "@UpdateOption", "0", "eventid", "50000"),
                    Block("wmdmadddocumentheadertocontext"),
                    Block("wmdmadddocumentlinetocontext"),
                    Block("wmdmbarcodetocontext"),
                    Block("wmdmchecknewdocumentscanned", "prefixtocheck", "re", "checkvalue", Get("receipt_no")),
                    Block("wmdmsettitle", "expression", "[Vendor] [Item No_] [barcode.Type] [newdocumentscanned]"))
                + Chain(Block("wmdmcontrollerreloaddocumentdata"), Block("wmdmruneventv2", "eventid", "50060"));
            // Two menu entries: Other opens the workflow named other through Standard Action 37,
            // and Close uses Standard Action 1.
            string menu = WorkflowSession.Menu(new[] { "Caption", "Other", "Standard Action", "37", "WebService", "other" }, new[] { "Caption", "Close", "Standard Action", "1" });
            using (var s = new WorkflowSession(workflow, menu))
            {
                s.Erp.Reply(50060, "<SUCCESS>1</SUCCESS>");
                // This reply answers the 96001 request whose workflow parameter is other with that
                // workflow's XML.
                s.Erp.Reply(96001, "workflow", "other", "<xml>" + Chain(Block("wmdmcontrollerinitform"), Block("wmdmsettitle", "expression", "Other")) + "</xml>");
                // loc_code resolves to MAIN in the session's data, so the status reads "Location
                // MAIN" before any document is loaded.
                Assert.Equal("== \n[Filter: ]\nDock:\nD3\nLocation MAIN\n(Previous)\n(Next)", s.Do("tap Receive"));
                // The title shows newdocumentscanned as 1, since RE0001 was checked against the
                // prefix re.
                string screen = s.Scan("%WR%RE0001");
                Assert.Equal("== Fabrikam 1000 ReceiptBarcode 1\n[Filter: ]\nDock:\nD3\nReceipt:\nRE0001\nOpen lines: 2\nVendor:\nFabrikam\nLocation MAIN\n"
                    + "Line:\n10000\nItem:\n1000\nDescription:\nBicycle\nQty:\n5\nReceived:\n0\nTo receive:\n0\n(Previous)\n(Next)", screen);
                // Next moves the card to the receipt's second line, item 1001.
                Assert.Contains("\nItem:\n1001\n", s.Do("tap Next"));

                // Back from another screen, then a filter and its clearing each reload once.
                s.Do("menu");
                Assert.Equal("== Other", s.Do("tap Other"));
                s.Do("menu");
                s.Do("tap Close");
                s.Do("fill Filter = 1001");
                s.Do("fill Filter = ");
                // Each 50060 request is reduced to its filter: "1001", "-" for an empty filter, or
                // "none" when no filter parameter was sent. The expected order of these is none,
                // -, 1001, -.
                string[] filters = s.Erp.Requests.Where(r => r.StartsWith("50060 ")).Select(r => r.Contains(" filter=1001 ") ? "1001" : r.Contains(" filter= ") ? "-" : "none").ToArray();
                Assert.Equal(new[] { "none", "-", "1001", "-" }, filters);
            }
        }

        [Fact]
        public void FlowBlocksStartEventsScansScreensAndOtherApps()
        {
            // PREPARE runs first and sets a to 4. Calc is then (4 + 2) * 3 - (1 / 1000000) *
            // 1000000 = 18 - 1 = 17, which needs exact decimal division.
            string workflow = Chain(Block("wmdmcontrollerinitform"),
                    Block("wmdmstartanevent", "eventtostart", "prepare"),
                    Set("calc", Block("wmdmevaldec", "expression", "([a] + 2) * 3 - (1 / 1000000) * 1000000")),
                    Block("wmdmsetstatus", "expression", "Calc [calc]"),
                    Block("wmdmopenurl", "url", "https://example.com/help"),
                    Block("wmdmrunintent", "uri", "tel:5550100"),
                    // Without a display time the picture stays for the configured time.
                    Block("wmdmshowpicture", "imageblob", "iVBORw0KGgo="))
                + Chain(Block("customevent", "title", "PREPARE"), Set("a", Number("4")))
                + Chain(Block("wmdmcontrollertextonlybarcode"), Block("wmdmscanbarcode", "text", "1001"), Block("wmdmsettitle", "expression", "not after a scan"))
                + Chain(Block("wmdmcontrollerhandleitembarcode"), Block("wmdmstartworkflowfrombarcode", "workflowtostart", "other"), Block("wmdmsettitle", "expression", "Back from [workflowtostart]"));
            string other = Chain(Block("wmdmcontrollerinitform"), Block("wmdmsettitle", "expression", "Other [barcode.ItemNumber]"))
                + Chain(Block("wmdmcontrollerhandleitembarcode"), Block("wmdmclose"), Block("wmdmsettitle", "expression", "not after close"));
            using (var s = new WorkflowSession(workflow))
            {
                // The other workflow shows the scanned item in its title. Its item-barcode chain
                // closes it, and "not after close" is never shown.
                s.Erp.Reply(96001, "workflow", "other", "<xml>" + other + "</xml>");
                // Event 700 rejects XYZ, so the scan falls through to the text-only barcode chain.
                s.Erp.Reply(700, "barcode", "XYZ", "<ERROR>Unknown barcode</ERROR>");
                // The picture screen comes after both intents have been started.
                Assert.Equal("== \nImage\n(Close)\n(Stay)", s.Do("tap Receive"));
                // The regex allows 10, 9 or 8 seconds so that timing slack does not fail the test.
                Assert.Matches("^== \nImage\n\\(Close\\)\n\\(Stay\\)\nClosing in (10|9|8) s$", s.Do("wait 1000"));
                // Closing the picture returns to the page, with the status "Calc 17" set earlier.
                Assert.Equal("== \nCalc 17", s.Do("tap Close"));
                // The intents come in block order: first the URL, then the URI.
                string[] intents = s.Device.StartedIntents;
                Assert.Equal(2, intents.Length);
                Assert.Contains("https://example.com/help", intents[0]);
                Assert.Contains("tel:5550100", intents[1]);

                // Unknown text runs the text-only chain, whose scan block scans item 1001.
                Assert.Equal("== Other 1001", s.Scan("XYZ"));
                // Scanning 1001 inside the other workflow closes it. The main chain then resumes
                // with "Back from other", while its status is kept.
                Assert.Equal("== Back from other\nCalc 17", s.Scan("1001"));
            }
        }

        /// <summary>
        /// Configuration data: loc_code MAIN, the en-US culture, and a find-line template for
        /// application code receive. It ignores bins, considers quantity and matches on the item.
        /// </summary>
        private const string FindLineConfig = "<CONFIG><OPTION key=\"loc_code\" value=\"MAIN\"/><CULTURE><CULTURE_NAME>en-US</CULTURE_NAME></CULTURE><FINDLINETEMPLATE>"
            + "<FINDLINETEMPLATEHEADER><APPLICATION_CODE>receive</APPLICATION_CODE><IGNORE_BINS>1</IGNORE_BINS><CONSIDER_QUANTITY>1</CONSIDER_QUANTITY></FINDLINETEMPLATEHEADER>"
            + "<FINDLINETEMPLATELINE><FIND_ITEM>1</FIND_ITEM></FINDLINETEMPLATELINE></FINDLINETEMPLATE></CONFIG>";

        [Fact]
        public void FindMatchingLineUsesTheScreensTemplateAndPrefersALineWithQuantityLeft()
        {
            string workflow = Chain(Block("wmdmcontrollerinitform"), LineFields())
                + Chain(Block("wmdmcontrollerhandledocumentbarcode"), Set("receipt_no", Get("barcode.DocumentNumber")), Block("wmdmloaddatasetv2", "@UpdateOption", "0", "eventid", "50000"))
                + Chain(Block("wmdmcontrollerhandleitembarcode"), Block("wmdmfindmatchingline"), Block("wmdmsetstatus", "expression", "Found [found]"));
            using (var s = new WorkflowSession(workflow, data: erp =>
            {
                // The config reply for event 600 puts the find-line template in place.
                erp.Reply(600, FindLineConfig);
                string path = System.IO.Path.Combine(erp.Folder, "50000.receipt_no=RE0001.xml");
                // The first receipt line becomes item 1001 with all 5 received, so both lines now
                // carry item 1001.
                string receipt = System.IO.File.ReadAllText(path).Replace("<F i=\"1\">1000</F><F i=\"2\">Bicycle</F><F i=\"3\">5</F><F i=\"4\">0</F>", "<F i=\"1\">1001</F><F i=\"2\">Bicycle</F><F i=\"3\">5</F><F i=\"4\">5</F>");
                System.IO.File.WriteAllText(path, receipt);
            }))
            {
                s.Do("tap Receive");
                s.Scan("%WR%RE0001");
                Assert.EndsWith("Found 1\n| Line | Item | Description | Qty | Received | To receive |\n| 10000 | 1001 | Bicycle | 5 | 5 | 0 |\n> | 20000 | 1001 | Touring bicycle | 3 | 1 | 0 |", s.Scan("1001"));
            }
        }

        [Fact]
        public void CardWithoutFindLineLooksOnlyAtItsLineAndAutoAdvanceWaitsUntilTheLineIsDone()
        {
            // Card mode with autoadvance on and findline off.
            string workflow = Chain(Block("wmdmcontrollerinitform"), Block("wmdmdisplaymode", "@mode", "1", "autoadvance", "1", "findline", "0"), LineFields())
                + Chain(Block("wmdmcontrollerhandledocumentbarcode"), Set("receipt_no", Get("barcode.DocumentNumber")), Block("wmdmloaddatasetv2", "@UpdateOption", "0", "eventid", "50000"))
                + Chain(Block("wmdmcontrollerhandleitembarcode"), Block("wmdmfindmatchingline"), Block("wmdmadddocumentlinetocontext"),
                    Block("wmdmsetstatus", "expression", "Found [Line No_]"), Block("wmdmloaddatasetv2", "@UpdateOption", "1", "eventid", "50020"));
            using (var s = new WorkflowSession(workflow, data: erp =>
            {
                erp.Reply(600, FindLineConfig);
                string path = System.IO.Path.Combine(erp.Folder, "50000.receipt_no=RE0001.xml");
                // Replace changes every occurrence, so both receipt lines carry item 1000.
                string receipt = System.IO.File.ReadAllText(path).Replace("<F i=\"1\">1001</F>", "<F i=\"1\">1000</F>");
                System.IO.File.WriteAllText(path, receipt);
                string line = receipt.Substring(receipt.IndexOf("<TABLE id=\"line\">"));
                erp.Reply(50020, line.Substring(0, line.IndexOf("<ROWS>"))
                    + "<ROWS><R><FIELDS><F i=\"0\">10000</F><F i=\"1\">1000</F><F i=\"2\">Bicycle</F><F i=\"3\">5</F><F i=\"4\">2</F><F i=\"5\">0</F></FIELDS></R></ROWS></TABLE>");
            }))
            {
                s.Do("tap Receive");
                s.Scan("%WR%RE0001");
                // Two of five received: the card stays on the line.
                Assert.EndsWith("Found 10000\nLine:\n10000\nItem:\n1000\nDescription:\nBicycle\nQty:\n5\nReceived:\n2\nTo receive:\n0\n(Previous)\n(Next)", s.Scan("1000"));
                s.Do("tap Next");
                // The same item on the line before is not chosen.
                Assert.Contains("Found 20000\nLine:\n20000\n", s.Scan("1000"));
            }
        }
    }
}
