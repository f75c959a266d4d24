using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Device;
using Xunit;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// A device signed in on the sample data (the README's start), with the "Receive" tile's
    /// workflow and menu replaced when a test gives its own.
    /// </summary>
    internal sealed class WorkflowSession : IDisposable
    {
        private readonly string _deviceFolder = ErpStandIn.NewFolder("device");

        public WorkflowSession(string workflow = null, string menu = null)
        {
            Erp = new ErpStandIn();
            Erp.UseSampleData();
            if (workflow != null)
            {
                Erp.Reply(96001, "workflow", "receive", "<xml xmlns=\"https://developers.google.com/blockly/xml\">" + workflow + "</xml>");
            }
            if (menu != null)
            {
                Erp.Reply(80000, "form_id", "24", menu);
            }
            Device = Handheld.Start(_deviceFolder);
            string config = "%config%" + new XElement("ANY",
                Option("config_id", "WH1"), Option("company", "CRONUS"), Option("webservice", Erp.WebService), Option("login_mode", "1")).ToString(SaveOptions.DisableFormatting);
            Device.Do("type <" + config.Replace("<", "&lt;").Replace(">", "&gt;") + ">");
            Device.Do("fill User name = alice");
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
            return Device.Do("type <" + barcode + ">");
        }

        /// <summary>
        /// The last call of the event, as " key=value " pairs, or null.
        /// </summary>
        public string Last(int eventId)
        {
            string line = Erp.Requests.LastOrDefault(r => r.StartsWith(eventId + " "));
            return line == null ? null : line + " ";
        }

        public int Count(int eventId)
        {
            return Erp.Requests.Count(r => r.StartsWith(eventId + " "));
        }

        public string Log
        {
            get { return File.ReadAllText(Path.Combine(_deviceFolder, "WMDMLog.txt")); }
        }

        /// <summary>
        /// A block: "type", then fields (name, text) and values (name, block) as pairs; a value's
        /// block is a plain text block unless it starts with "&lt;".
        /// </summary>
        public static string Block(string type, params string[] parts)
        {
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
            return Block("variables_set", "@VAR", variable, "VALUE", value);
        }

        /// <summary>
        /// The blocks chained one after another through "next".
        /// </summary>
        public static string Chain(params string[] blocks)
        {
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
            string[] columns = { "Form ID", "Node ID", "NavEventGenID", "WebService", "WebService Method", "Standard Action", "Caption", "Shortcut", "Require Line", "Checkable", "Refresh On Success", "Require Confirm", "Disabled", "Text - Title", "Text - Prompt", "Text - Default", "Text - Max Length", "Qty - Title", "Qty - Prompt1", "Qty - Prompt2", "Qty - Prompt3", "Qty - Default", "Qty - Min", "Qty - Max", "Confirm Title", "Confirm Message", "Lookup Table", "Lookup Filter", "Icon Code" };
            string[] ints = { "Node ID", "NavEventGenID", "Standard Action", "Lookup Table" };
            string[] bools = { "Require Line", "Checkable", "Refresh On Success", "Require Confirm", "Disabled" };
            Func<string, string> type = c => ints.Contains(c) ? "i" : bools.Contains(c) ? "b" : "s";
            var cols = new XElement("COLS", columns.Select((c, i) => new XElement("C", new XAttribute("t", type(c)), new XAttribute("n", c), new XAttribute("c", c),
                new XAttribute("v", "1"), new XAttribute("w", "0"), new XAttribute("i", i), new XAttribute("e", "0"), new XAttribute("eo", ""), new XAttribute("sc", "0"))));
            var table = new XElement("TABLE", new XAttribute("id", "menu"), cols, new XElement("ROWS", rows.Select(row => new XElement("R", new XElement("FIELDS",
                columns.Select((c, i) =>
                {
                    int at = Array.IndexOf(row, c);
                    string value = at >= 0 && at % 2 == 0 ? row[at + 1] : type(c) == "s" ? "" : "0";
                    return new XElement("F", new XAttribute("i", i), value);
                }))))));
            return table.ToString(SaveOptions.DisableFormatting);
        }

        private static XElement Option(string key, string value)
        {
            return new XElement("OPTION", new XAttribute("key", key), new XAttribute("value", value));
        }

        public void Dispose()
        {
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
        private const string Grid = "| Line | Item | Description | Qty | Received | To receive |\n";

        [Fact]
        public void ReceiveTileOpensWorkflowScreenAndItsMenu()
        {
            using (var s = new WorkflowSession())
            {
                string screen = s.Do("tap Receive");
                Assert.Equal("== Receive\nScan a receipt", screen);
                Assert.Contains(" workflow=receive include_override=1 ", s.Last(96001));
                Assert.Contains(" workflow=receive ", s.Last(80000));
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
                Assert.Equal("== Receive\nReceipt:\nRE0001\nVendor:\nFabrikam\nReceipt RE0001: 2 lines\n" + Grid
                    + "> | 10000 | 1000 | Bicycle | 5 | 0 | 0 |\n| 20000 | 1001 | Touring bicycle | 3 | 1 | 0 |", screen);
                Assert.Contains(" receipt_no=RE0001 ", s.Last(50000));

                // Plain text goes to event 700, which answers with the item.
                screen = s.Scan("1001");
                Assert.Contains(" barcode=1001 form_id=24 ", s.Last(700));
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
                string screen = s.Do("key F2");
                Assert.Equal("== \nNote\n(OK)\n(Cancel)\nNote for receipt RE0001\n[: ]", screen);
                s.Do("fill Note for receipt RE0001 = Left at dock 3");
                screen = s.Do("tap OK");
                Assert.Contains(" action_result=Left at dock 3 ", s.Last(50001));
                Assert.EndsWith("\n! Message: Note saved. [OK]", screen);
                // Refresh On Success reloads the receipt.
                Assert.Equal(2, s.Count(50000));

                s.Do("answer OK");
                s.Do("tap Touring bicycle");
                screen = s.Do("tap Touring bicycle");
                Assert.Equal("== \nQuantity\n(OK)\n(Cancel)\nQuantity to receive of item 1001\n[: 3]", screen);
                s.Do("fill Quantity to receive of item 1001 = 2");
                s.Do("tap OK");
                Assert.Contains(" Line No_=20000 ", s.Last(50003));
                Assert.Contains(" action_result=2 ", s.Last(50003));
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
                Assert.EndsWith("\nCondition\nCondition of the goods?\n(Good)\n(Damaged)\n(Cancel)", s.Do("tap OK"));
                string screen = s.Do("tap Good");
                Assert.Contains(" pallets=2 ", s.Last(50002));
                Assert.Contains(" condition=Good ", s.Last(50002));
                Assert.StartsWith("== Receive\n", screen);
                Assert.EndsWith("\n! Message: Receipt checked. [OK]", screen);

                s.Do("answer OK");
                s.Do("key F3");
                s.Do("tap Yes");
                s.Do("fill How many pallets? = 1");
                s.Do("tap OK");
                screen = s.Do("tap Damaged");
                Assert.Contains(" condition=Damaged ", s.Last(50002));
                Assert.EndsWith("\n! Error: Damaged goods go to the quarantine bin. [OK]", screen);
            }
        }
    }
}
