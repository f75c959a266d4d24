/*
 * Turns a sorted context dictionary into a list of name and value pairs for display, and can copy
 * that list into a two-column DataTable. Entries whose name contains "password" in any case are
 * left out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class ZoomInfo
    {
        public string ParamName { get; set; }
        public Object ParamValue { get; set; }

        public ZoomInfo(String param, Object value)
        {
            ParamName = param;
            ParamValue = value;
        }
    }

    public class ZoomInfoRepository
    {
        public ObservableCollection<ZoomInfo> ZoomInfoCollection { get; set; }

        public ZoomInfoRepository(SortedDictionary<string, Object> context)
        {
            ZoomInfoCollection = new ObservableCollection<ZoomInfo>();
            GenerateData(context);
        }

        private void GenerateData(SortedDictionary<string,Object> context)
        {
            // Keys come in sorted order, so the collection and the table keep that order.
            foreach (var param in context.Keys)
            {
                if (param.ToLower().Contains("password"))
                    continue;

                // Null values become empty strings and others their ToString text, so GenerateData
                // stores every value as a string.
                if (context[param] == null)
                {
                    var zoomInfo = new ZoomInfo(param, "");
                    ZoomInfoCollection.Add(zoomInfo);
                }
                else
                {
                    var zoomInfo = new ZoomInfo(param, context[param].ToString());
                    ZoomInfoCollection.Add(zoomInfo);
                }
            }
        }

        /// <summary>
        /// Builds a fresh table, one row per entry, from the collection as it is at call time;
        /// later changes to the collection do not reach it.
        /// </summary>
        public DataTable ToDataTable()
        {
            DataTable table = new DataTable();
            DataColumn nameCol = new DataColumn("Name");
            DataColumn valueCol = new DataColumn("Value");

            table.Columns.Add(nameCol);
            table.Columns.Add(valueCol);

            foreach (var info in ZoomInfoCollection)
            {
                DataRow row = table.NewRow();
                row[0] = info.ParamName;
                row[1] = info.ParamValue;
                table.Rows.Add(row);
            }

            return table;
        }
    }
}
