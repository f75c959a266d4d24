/*
 * Holds one reservation entry's serial and lot numbers, expiry date, positive flag, and its
 * quantities both in base units and in the line's unit of measure.
 */
using System;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class ReservationEntry
    {
        public int EntryNumber { get; set; }
        public string SerialNumber { get; set; }
        public string LotNumber { get; set; }
        public DateTime ExpiryDate { get; set; }
        public bool Positive { get; set; }
        public decimal QtyBase { get; set; }
        public decimal QtyToHandleBase { get; set; }
        public decimal QtyPerUOM { get; set; }
        public decimal QtyLineUOM { get; set; }
        public decimal QtyToHandleLineUOM { get; set; }
    }
}
