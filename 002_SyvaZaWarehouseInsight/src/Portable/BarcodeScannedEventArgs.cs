using System;

namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// Event data for a scanned barcode.
	/// </summary>
	public class BarcodeScannedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:SyvaZa.WarehouseInsight.Portable.BarcodeScannedEventArgs"/> class.
		/// </summary>
		/// <param name="barcode">Barcode.</param>
		public BarcodeScannedEventArgs(string barcode)
		{
			// Holds the text exactly as handed in; the keyboard path passes the upper-cased form,
			// while the camera path passes the decoded text as read.
			Barcode = barcode;
		}

		public string Barcode { get; set; }
	}
}
