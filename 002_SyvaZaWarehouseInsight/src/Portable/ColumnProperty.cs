/*
 * Describes how one data column is shown and edited, including its place and width in the grid,
 * its grouping and sorting, and the values offered when it is an option column. The static
 * GetDataTypeFromString maps a short type code to a FieldDataType.
 */
using System;
using System.Collections.Generic;
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class ColumnProperty
    {
        public string Caption { get; set; }
        public FieldEditor Editor { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public FieldDataType DataType { get; set; }
        public bool Visible { get; set; }
        /// <summary>
        /// A field rather than a property, initialised to an empty list so options can be added
        /// without a null check.
        /// </summary>
        public List<string> OptionValues = new List<string>();
        public double Width { get; set; }
        public bool ShowCaption { get; set; }
        public string MappingName { get; set; }
        public bool Grouped { get; set; }
        public ColumnSortDirection SortDirection { get; set; }

        /// <summary>
        /// This is used in the UI to determine the visible grid column index
        /// </summary>
        public int GridIndex { get; set; }

        public ColumnProperty()
        {
        }

        /// <summary>
        /// Matching ignores case, so "DT" and "dt" both give Date. Any code other than d, i, dt, b
        /// or o, including an empty string, falls back to String.
        /// </summary>
        public static FieldDataType GetDataTypeFromString(string type)
        {
            var result = FieldDataType.String;
            switch (type.ToLower())
            {
                case "d":
                    result = FieldDataType.Decimal;
                    break;
                case "i":
                    result = FieldDataType.Integer;
                    break;
                case "dt":
                    result = FieldDataType.Date;
                    break;
                case "b":
                    result = FieldDataType.Boolean;
                    break;
                case "o":
                    result = FieldDataType.Option;
                    break;
                default:
                    result = FieldDataType.String;
                    break;
            }

            return result;
        }
    }
}
