/*
 * Represents a license plate scan. The constructor uppercases the number and creates a
 * LicensePlate for it. GetLPData then loads that plate's data and copies selected header fields
 * into this object's properties. Until GetLPData runs, only LicenseNumber and LP are set.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Utilities;
using System;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class LPBarcode : Barcode
    {
        public string LicenseNumber { get; private set; }
        public string SourceNumber { get; private set; }
        public LicensePLateStatus Status { get; private set; }
        public string LPBinCode { get; set; }

        public LicensePlate LP { get; set; }

        public int LPLineCount { get; set; }

        public bool IsTote { get; set; }
        public int ToteWhseDocumentType { get; set; }
        public string ToteWhseDocumentNo { get; set; }

        public LPBarcode(string barcode) : base(barcode)
        {
            LicenseNumber = barcode.ToUpper();
            LP = new LicensePlate(LicenseNumber);
        }

        /// <summary>
        /// Reads only the first header row and does nothing when there is none. Each header column
        /// is optional and its property keeps its default when the column is absent. Values are
        /// cast to string, so Status and Tote must hold integer text or int.Parse throws. IsTote is
        /// true only for the value 1.
        /// </summary>
        public async Task GetLPData()
        {
            await LP.GetLPDataAsync();

            if (LP.HeaderDataSet != null && LP.HeaderDataSet.Rows.Count > 0)
            {
                var LPData = LP.HeaderDataSet.Rows[0];
                if (LP.HeaderDataSet.Columns.Contains("Source No_"))
                {
                    SourceNumber = (string)LPData["Source No_"];
                }

                if (LP.HeaderDataSet.Columns.Contains("Status"))
                {
                    Status = (LicensePLateStatus)int.Parse((string)LPData["Status"]);
                }

                if (LP.HeaderDataSet.Columns.Contains("Bin Code"))
                {
                    LPBinCode = (string)LPData["Bin Code"];
                }

                // The line count comes from the separate line data set, not from the header.
                LPLineCount = LP.LineDataSet.Rows.Count;

                if (LP.HeaderDataSet.Columns.Contains("Tote"))
                {
                    IsTote = int.Parse((string)LPData["Tote"]) == 1;
                }

                if (LP.HeaderDataSet.Columns.Contains("Tote Whse_ Document Type"))
                {
                    ToteWhseDocumentType = CommonFunctions.GetInt((string)LPData["Tote Whse_ Document Type"], 0);
                }

                if (LP.HeaderDataSet.Columns.Contains("Tote Whse_ Document No_"))
                {
                    ToteWhseDocumentNo = (string)LPData["Tote Whse_ Document No_"];
                }
            }
        }
    }
}
