/*
 * Holds success and failure counts plus messages from a backend record update.
 */
using System.Collections.Generic;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class MiscNAVResult
    {
        public int Success { get; set; }
        public int Fail { get; set; }

        public List<string> Messages { get; set; }
    }
}
