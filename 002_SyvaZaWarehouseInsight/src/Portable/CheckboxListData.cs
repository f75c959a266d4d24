/*
 * Holds one row of a checkbox list: its caption, whether it is ticked and its position.
 */
using System;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class CheckboxListData
    {
        public string Caption { get; set; }
        public bool Checked { get; set; }
        public int Index { get; set; }

        public CheckboxListData()
        {
        }
    }
}
