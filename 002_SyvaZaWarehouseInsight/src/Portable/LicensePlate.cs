using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// License plate with its header and line data.
	/// </summary>
	public class LicensePlate
	{
		#region  Properties 
		public string LPNUmber { get; set; }
		/// <summary>
		/// These field initializers are repeated in the constructor; both leave fresh, empty tables
		/// and case-insensitive column maps.
		/// </summary>
		public DataTable HeaderDataSet = new DataTable();
		public Dictionary<string, ColumnProperty> HeaderColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
		public DataTable LineDataSet = new DataTable();
		public Dictionary<string, ColumnProperty> LineColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);

		#endregion


		/// <summary>
		/// Initializes a new instance of the 
		/// LicensePlate class.
		/// </summary>
		/// <param name="lpNumber">License Plate Number.</param>
		public LicensePlate( string lpNumber )
		{
			LPNUmber = lpNumber;
			HeaderDataSet = new DataTable();
			HeaderColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);
			LineDataSet = new DataTable();
			LineColumns = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);

		}

		/// <summary>
		/// Retrieves the header and line data of the license plate from the server.
		/// </summary>
		public async Task GetLPDataAsync()
		{
			// Parameter names are matched without regard to case; the license plate number is sent
			// under "lp_number".
			var namedParametrs = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase) {
				 { "lp_number", LPNUmber }, };

			Int32 iReportId = 95001;
			string resultText = await NAVConnectionManagement.Instance.GetResponseFromNAV(iReportId, namedParametrs);
			// Runs before parsing so that an error response is handled before any data is read.
			CommonFunctions.CheckError(resultText);
			// The response is parsed twice, once per section, and each call refills its column map
			// through ref. The existing tables are replaced, not merged.
			HeaderDataSet = DataUtils.ParseDataSet(resultText, "header", ref HeaderColumns);
			LineDataSet = DataUtils.ParseDataSet(resultText, "line", ref LineColumns);

		}
	}
}
