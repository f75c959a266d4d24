using Xunit;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The item tracking list (wmdmdialogsshowreservations) of a line of the sample's tracked
    /// receipt RE0002: its entries, adding by hand or by scan, changing and deleting; then the rules
    /// of scans and of the scan behaviour.
    /// </summary>
    public sealed class ItemTrackingTests
    {
        /// <summary>
        /// The list of item 1000 as it opens: a line total of 8 with 5 remaining, and one lot entry
        /// of 3.
        /// </summary>
        private const string LotList = "== Item Tracking 1000\nTotal:\n8\nRemaining:\n5\nUnit:\nPCS\n| Serial No. | Lot No. | Quantity |\n> |  | L-0001 | 3 |";

        /// <summary>
        /// A scan of text that event 700 answers with an item of that lot and expiry or serial.
        /// </summary>
        private static void Item(ErpStandIn erp, string barcode, string number, string tracking)
        {
            // The ITEM reply always carries unit and base unit PCS. The tracking text is inserted
            // as given, so an empty string yields an item with neither lot nor serial.
            erp.Reply(700, "barcode", barcode, "<ITEM><NUMBER>" + number + "</NUMBER>" + tracking + "<UOM>PCS</UOM><BASEUOM>PCS</BASEUOM></ITEM>");
        }

        [Fact]
        public void LineEntriesAreAddedByHandChangedAndDeletedThroughTheirEvents()
        {
            using (var s = TrackedReceipt.Open())
            {
                s.Scan("1000");
                Assert.Equal(LotList, s.Do("tap Tracking"));
                TrackedReceipt.Sent(s, 702, "item_number=1000", "lot_number=", "serial_number=");

                s.Do("menu");
                Assert.Contains("\nLot number\n[: ]\n", s.Do("tap Add"));
                s.Do("fill Lot number = L-0005");
                s.Do("fill Quantity = 6");
                // 6 is more than the 5 remaining, so OK is refused; the lot number stays filled
                // for the second try.
                Assert.EndsWith("\n! Error: The quantity cannot be more than 5 PCS. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("fill Quantity = 2");
                Assert.EndsWith("\nRemaining:\n3\nUnit:\nPCS\n| Serial No. | Lot No. | Quantity |\n> |  | L-0001 | 3 |\n! Message: Tracking line added. [OK]", s.Do("tap OK"));
                // A new entry has reservation entry number 0.
                TrackedReceipt.Sent(s, 50511, "reservation_entry_number=0", "form.LotNumber=L-0005", "form.QuantityUserUOM=2", "form.QuantityLineUOM=2",
                    "form.TotalQuantityLineUOM=5", "form.UnitOfMeasure=PCS");

                // The line still has 3 to handle: the entry of 3 changed to 1 leaves 1.
                s.Do("answer OK");
                s.Do("menu");
                Assert.Contains("\nLot number\n[: L-0001]\n", s.Do("tap Change quantity"));
                s.Do("fill Quantity = 1");
                Assert.EndsWith("! Message: Tracking line changed. [OK]", s.Do("tap OK"));
                TrackedReceipt.Sent(s, 50512, "reservation_entry_number=101", "form.LotNumber=L-0001", "form.QuantityLineUOM=1", "form.TotalQuantityLineUOM=1");

                s.Do("answer OK");
                s.Do("menu");
                Assert.Equal("== \nConfirm\n(Yes)\n(No)\nDelete L-0001?", s.Do("tap Delete line"));
                Assert.EndsWith("! Message: Tracking line deleted. [OK]", s.Do("tap Yes"));
                // Deleting the entry of 3 sends its quantity negated, -3, with a total of 0.
                TrackedReceipt.Sent(s, 50513, "reservation_entry_number=101", "form.LotNumber=L-0001", "form.QuantityLineUOM=-3", "form.TotalQuantityLineUOM=0",
                    "form.ExpiryDate=12/31/2027");

                // Closing the list reloads the receipt.
                s.Do("answer OK");
                s.Do("menu");
                Assert.StartsWith("== Receive\n", s.Do("tap Close"));
                // Event 50000 has gone out twice: once when the receipt opened and once when the
                // list closed.
                Assert.Equal(2, s.Count(50000));
            }
        }

        [Fact]
        public void ScannedLotKeepsItsExpiryUnknownTextIsTheLotAndAScannedSerialNeedsNoDialog()
        {
            using (var s = TrackedReceipt.Open(data: erp =>
            {
                Item(erp, "L-0010", "1000", "<LOT>L-0010</LOT><EXP>06/30/2027</EXP>");
                erp.Reply(700, "barcode", "X-1", "<ERROR>Unknown barcode</ERROR>");
                Item(erp, "SN-0009", "1001", "<SN>SN-0009</SN>");
            }))
            {
                s.Scan("1000");
                s.Do("tap Tracking");
                // The lot and expiry come from the event 700 reply, and 06/30/2027 is shown as
                // 6/30/2027.
                Assert.Contains("\nLot number\n[: L-0010]\n(info.png)\nExpiry date\n[: 6/30/2027]\n", s.Scan("L-0010"));
                s.Do("fill Quantity = 1");
                s.Do("tap OK");
                // The expiry goes out as a full date and time, 6/30/2027 12:00:00 AM.
                TrackedReceipt.Sent(s, 50511, "form.LotNumber=L-0010", "form.QuantityUserUOM=1", "form.ExpiryDate=6/30/2027 12:00:00 AM");

                s.Do("answer OK");
                // An ERROR reply from event 700 does not stop the scan: the scanned text X-1 is
                // taken as the lot number.
                Assert.Contains("\nLot number\n[: X-1]\n", s.Scan("X-1"));
                s.Do("tap Cancel");
                // Cancel sent nothing, so 50511 still went out only once.
                Assert.Equal(1, s.Count(50511));

                s.Do("back");
                s.Scan("1001");
                s.Do("tap Tracking");
                // A serial scan adds its entry at once, with quantity 1 and no dialog.
                Assert.EndsWith("! Message: Tracking line added. [OK]", s.Scan("SN-0009"));
                TrackedReceipt.Sent(s, 50511, "form.SerialNumber=SN-0009", "form.QuantityUserUOM=1", "form.TotalQuantityLineUOM=2");

                // Serial information of a serial entered by hand goes to table 6504.
                s.Do("answer OK");
                s.Do("menu");
                s.Do("tap Add");
                s.Do("fill Serial number = SN-0010");
                Assert.Contains("\nSerial Number Information\n", s.Do("tap info.png"));
                s.Do("tap OK");
                // The view filter names item 1001, an empty variant and the typed serial, with 704
                // as the source event.
                TrackedReceipt.Sent(s, 920, "settable=6504", "setview=WHERE (Item No.=CONST(1001),Variant Code=CONST(),Serial No.=CONST(SN-0010))", "source_event=704");
            }
        }

        [Fact]
        public void ScanAlwaysRefusesEntriesByHandAndAScanStillNeedsItsLot()
        {
            // Behaviour scan_required_behavior 2 refuses quantities entered by hand.
            using (var s = TrackedReceipt.Open(data: erp => Item(erp, "1000-B", "1000", ""), behaviors: TrackedReceipt.Behavior("scan_required_behavior", "2")))
            {
                s.Scan("1000");
                s.Do("tap Tracking");
                s.Do("menu");
                Assert.EndsWith("\n! Error: This item must be scanned; the quantity cannot be entered by hand. [OK]", s.Do("tap Add"));
                s.Do("answer OK");
                s.Do("menu");
                Assert.EndsWith("\n! Error: This item must be scanned; the quantity cannot be entered by hand. [OK]", s.Do("tap Change quantity"));
                s.Do("answer OK");
                s.Do("menu");
                s.Do("tap Delete line");
                // Deleting is allowed up to the confirmation, and No leaves the list unchanged.
                Assert.Equal(LotList, s.Do("tap No"));

                s.Scan("1000-B");
                // The reply for 1000-B names item 1000 but no lot, so OK asks for one.
                Assert.EndsWith("\n! Error: Enter a lot number. [OK]", s.Do("tap OK"));
                s.Do("answer OK");
                s.Do("tap Cancel");
                // Neither the add, the change nor the delete event was sent.
                Assert.Null(s.Last(50511));
                Assert.Null(s.Last(50512));
                Assert.Null(s.Last(50513));
            }
        }
    }
}
