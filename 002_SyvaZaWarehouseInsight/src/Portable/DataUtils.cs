using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Essentials;

namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// Static helpers that send numbered requests through NAVConnectionManagement and turn the XML
	/// replies into DataTables, barcodes and item fields. Numbers are read with the cached server
	/// culture so decimal separators match the server's, not the device's.
	/// </summary>
	public class DataUtils
	{
		/// <summary>
		/// Builds the column map for one TABLE element. Keys are MappingName values, so a field
		/// named "a.b" is stored under "a_b". The map compares keys without regard to case.
		/// </summary>
		public static Dictionary<string, ColumnProperty> ParseColumnsFromDataSet(XDocument doc, string tableName)
		{
			App.Logger.Trace("Start DataUtils::ParseColumnsFromDataSet");
			Dictionary<string, ColumnProperty> columnMapping = new Dictionary<string, ColumnProperty>(StringComparer.InvariantCultureIgnoreCase);

			// Parse out each column in the COLS section of the XML.
			var tableEle = doc.Root.Descendants("TABLE").FirstOrDefault(el => el.Attribute("id")?.Value == tableName);
			// If no TABLE has a matching id, or it has no COLS, the map comes back empty. In that
			// case no reservation_entries column is added either.
			if (tableEle != null)
			{
				var colsEle = tableEle.Element("COLS");
				if (colsEle != null)
				{
					foreach (var colNode in colsEle.Elements("C"))
					{
						// Every C element must carry t, n, c, v, w, i, e, eo and sc. A missing
						// attribute throws a NullReferenceException, and a w or i that is not an
						// integer throws a FormatException. An empty eo gives a list holding one
						// empty string, not an empty list.
						ColumnProperty cp = new ColumnProperty
						{
							DataType = ColumnProperty.GetDataTypeFromString(colNode.Attribute("t").Value),
							Name = colNode.Attribute("n").Value,
							Caption = colNode.Attribute("c").Value,
							Visible = CommonFunctions.GetBool(colNode.Attribute("v").Value),
							Width = int.Parse(colNode.Attribute("w").Value),
							Index = int.Parse(colNode.Attribute("i").Value),
							Editor = (FieldEditor)(CommonFunctions.GetInt(colNode.Attribute("e").Value, 0)),
							OptionValues = colNode.Attribute("eo").Value.Split(',').ToList(),
							ShowCaption = CommonFunctions.GetBool(colNode.Attribute("sc").Value),
							MappingName = colNode.Attribute("n").Value.Replace(".", "_"),
							GridIndex = -1,
							Grouped = false,
							SortDirection = ColumnSortDirection.None
						};
						// Keyed by MappingName because that becomes the DataTable column name. Two
						// columns whose names differ only by case, or by "." versus "_", collapse
						// into one, and the last one wins.
						columnMapping[cp.MappingName] = cp;
					}

					// Add the reservation_enteries column.
					columnMapping["reservation_entries"] = new ColumnProperty
					{
						DataType = FieldDataType.String,
						Name = "reservation_entries",
						Caption = "",
						Visible = false,
						Width = 0,
						Index = -1,
						Editor = FieldEditor.None,
						OptionValues = new List<string>(),
						ShowCaption = false,
						MappingName = "reservation_entries",
						SortDirection = ColumnSortDirection.None,
						GridIndex = -1,
						Grouped = false
					};
				}
			}
			App.Logger.Trace("Stop DataUtils::ParseColumnsFromDataSet");

			return columnMapping;
		}

		/// <summary>
		/// Goes through the DataSet <Data> for getting either Binscreen data
		/// or listscreen data. Makes the appropriate changes and returns the finished DataTable.
		/// </summary>
		/// <returns>The priorly received <see cref="DataTable"/>.</returns>
		public static DataTable ParseRowsFromDataSet(XDocument doc, string tableName, Dictionary<string, ColumnProperty> columnMapping)
		{
			App.Logger.Trace("Start DataUtils::ParseRowsFromDataSet");
			// First build the table columns.
			DataTable dataSetTable = new DataTable();
			// Maps the server field index "i" to a key, so each row's F elements can find their
			// column. Entries sharing an Index overwrite each other. The reservation_entries entry
			// sits at -1, which no F element is expected to use.
			Dictionary<int, string> mappingIndex = new Dictionary<int, string>();

			foreach (string key in columnMapping.Keys)
			{
				var colProp = columnMapping[key];
				mappingIndex[colProp.Index] = key;
				DataColumn column = new DataColumn(colProp.MappingName);

				switch (colProp.DataType)
				{
					case FieldDataType.Boolean:
						column.DataType = typeof(Boolean);
						break;
					case FieldDataType.String:
						column.DataType = typeof(string);
						break;
					case FieldDataType.Integer:
						column.DataType = typeof(int);
						break;
					case FieldDataType.Decimal:
						column.DataType = typeof(decimal);
						break;
					case FieldDataType.Date:
						column.DataType = typeof(DateTime);
						break;
					case FieldDataType.Option:
						column.DataType = typeof(string);
						break;
					default:
						break;
				}

				// This replaces the String type set above, so the cell can hold the parsed
				// List<ReservationEntry> object instead of text.
				if ((key).Equals("reservation_entries"))
				{
					column.DataType = typeof(List<ReservationEntry>);
				}

				column.Caption = colProp.Caption;
				// The DataTable column order follows dictionary enumeration, not the Index value.
				dataSetTable.Columns.Add(column);
			}

			// Load in each of the rows.

			// Find the table element we are looking for.
			var tableEle = doc.Root.Descendants("TABLE").FirstOrDefault(el => el.Attribute("id")?.Value == tableName);

			if (tableEle != null)
			{
				var rowsEle = tableEle.Element("ROWS");
				if (rowsEle != null)
				{
					foreach (var rEle in rowsEle.Elements("R"))
					{
						// The root element should be a field element.
						var fieldsEle = rEle.Element("FIELDS");
						if (fieldsEle != null)
						{
							var dataRow = dataSetTable.NewRow();

							foreach (var colEle in fieldsEle.Elements("F"))
							{
								// Each F element's "i" must match an Index declared in COLS. An
								// unknown index throws a KeyNotFoundException from the
								// mappingIndex lookup.
								var index = int.Parse(colEle.Attribute("i").Value);

								// Option and String values fall through to the default branch and
								// are stored as raw text. Other types go through the
								// CommonFunctions converters.
								switch (columnMapping[mappingIndex[index]].DataType)
								{
									case FieldDataType.Boolean:
										dataRow[columnMapping[mappingIndex[index]].MappingName] = CommonFunctions.GetBool(colEle.Value);
										break;
									case FieldDataType.Decimal:
										dataRow[columnMapping[mappingIndex[index]].MappingName] = CommonFunctions.GetDecimal(colEle.Value, ConfigManager.Instance.CachedNAVServerCulture);
										break;
									case FieldDataType.Integer:
										dataRow[columnMapping[mappingIndex[index]].MappingName] = CommonFunctions.GetInt(colEle.Value, 0);
										break;
									case FieldDataType.Date:
										dataRow[columnMapping[mappingIndex[index]].MappingName] = CommonFunctions.GetDateFromServerString(colEle.Value);
										break;
									default:
										dataRow[columnMapping[mappingIndex[index]].MappingName] = colEle.Value;
										break;
								}
							}

							// If there were any RESERVATION_ENTRIES parse them out.
							var reservationEntriesEles = rEle.Elements("LINE");

							// LINE elements placed directly under R take precedence. The
							// RESERVATION_ENTRIES wrapper is read only when there are none, so the
							// two forms are never merged.
							if (reservationEntriesEles.Count() <= 0)
							{
								var reservationEntryEle = rEle.Element("RESERVATION_ENTRIES");
								if (reservationEntryEle != null)
								{
									reservationEntriesEles = reservationEntryEle.Elements("LINE");
								}
							}

							var reservationEntries = new List<ReservationEntry>();
							foreach (var resEle in reservationEntriesEles)
							{
								ReservationEntry resEntry = new ReservationEntry();
								// ENTRY_NUMBER, LOT_NUMBER, EXP, SERIAL_NUMBER, QTY_BASE,
								// QTY_HANDLE_BASE and QTY_PER_UOM must all be present, or a
								// NullReferenceException is thrown.
								resEntry.EntryNumber = int.Parse(resEle.Element("ENTRY_NUMBER").Value);
								resEntry.LotNumber = resEle.Element("LOT_NUMBER").Value;
								resEntry.ExpiryDate = CommonFunctions.GetDateFromServerString(resEle.Element("EXP").Value);
								resEntry.SerialNumber = resEle.Element("SERIAL_NUMBER").Value;
								resEntry.Positive = CommonFunctions.GetDecimal(resEle.Element("QTY_BASE").Value, ConfigManager.Instance.CachedNAVServerCulture) > 0;
								// Quantities are stored as magnitudes. The sign from the server is
								// dropped here.
								resEntry.QtyBase = Math.Abs(CommonFunctions.GetDecimal(resEle.Element("QTY_BASE").Value, ConfigManager.Instance.CachedNAVServerCulture));
								resEntry.QtyToHandleBase = Math.Abs(CommonFunctions.GetDecimal(resEle.Element("QTY_HANDLE_BASE").Value, ConfigManager.Instance.CachedNAVServerCulture));
								resEntry.QtyPerUOM = Math.Abs(CommonFunctions.GetDecimal(resEle.Element("QTY_PER_UOM").Value, ConfigManager.Instance.CachedNAVServerCulture));
								// Converts base units to line units. For example, QtyBase 24 and
								// QtyPerUOM 12 give QtyLineUOM 2. A QtyPerUOM of 0 throws a
								// DivideByZeroException.
								resEntry.QtyToHandleLineUOM = resEntry.QtyToHandleBase / resEntry.QtyPerUOM;
								resEntry.QtyLineUOM = resEntry.QtyBase / resEntry.QtyPerUOM;

								reservationEntries.Add(resEntry);
							}

							// Assign the reservation enteries as a list
							// to this row as a hidden field for the object.
							dataRow["reservation_entries"] = reservationEntries;

							dataSetTable.Rows.Add(dataRow);
						}
					}
				}
			}

			App.Logger.Trace("Stop DataUtils::ParseRowsFromDataSet");

			return dataSetTable;
		}

		/// <summary>
		/// Parses the XML DataSet provided.
		/// </summary>
		/// <returns>The set.</returns>
		/// <param name="xml">Xml.</param>
		/// <param name="tableName">Table name.</param>
		/// <param name="columnMapping">Column mapping.</param>
		public static DataTable ParseDataSet(string xml, string tableName, ref Dictionary<string, ColumnProperty> columnMapping)
		{
			string messageOut;
			// Convenience overload that shows any server MESSAGE text itself, with no parent page,
			// instead of returning it.
			DataTable dt = ParseDataSet(xml, tableName, ref columnMapping, out messageOut);
			if (!string.IsNullOrEmpty(messageOut))
			{
				Messages.ShowMessage(null, messageOut);
			}

			return dt;
		}

		public static DataTable ParseDataSet(XDocument doc, string tableName, ref Dictionary<string, ColumnProperty> columnMapping, out string messageOut)
		{
			App.Logger.Trace("Start DataUtils::ParseDataSet");

			DataTable dt = new DataTable();

			if (doc.Root != null)
			{
				// This replaces the caller's map through ref, so the caller's dictionary matches
				// the columns of the returned table.
				columnMapping = ParseColumnsFromDataSet(doc, tableName);
				dt = ParseRowsFromDataSet(doc, tableName, columnMapping);
			}
			// The message is read after parsing. A reply can carry both rows and a MESSAGE, and
			// both are returned.
			messageOut = string.Empty;

			// Also check for a <MESSAGE> element.
			var messageEle = doc.Root.Descendants("MESSAGE").FirstOrDefault();

			if (messageEle != null)
			{
				messageOut = messageEle.Value;
			}
			App.Logger.Trace("Stop DataUtils::ParseDataSet");

			return dt;
		}

		/// <summary>
		/// Produces a single root element so that several top-level fragments parse together. For
		/// example, "&lt;TABLE/&gt;&lt;TABLE/&gt;" becomes
		/// "&lt;WRAPPER&gt;&lt;DATASET&gt;&lt;TABLE/&gt;&lt;TABLE/&gt;&lt;/DATASET&gt;&lt;/WRAPPER&gt;".
		/// Input that already starts with "&lt;DATASET&gt;" gets only the WRAPPER.
		/// </summary>
		public static string GetFormatedDataSetXML(string xml)
		{
			if (!xml.StartsWith("<DATASET>"))
			{
				xml = "<DATASET>" + xml + "</DATASET>";
			}

			xml = "<WRAPPER>" + xml + "</WRAPPER>";
			return xml;
		}

		public static DataTable ParseDataSet(string xml, string tableName, ref Dictionary<string, ColumnProperty> columnMapping, out string messageOut)
		{
			// XDocument.Parse throws an XmlException if the wrapped text is not well-formed XML.
			xml = GetFormatedDataSetXML(xml);

			// Load in the xml string to an XmlDocument. 
			var doc = XDocument.Parse(xml);
			return ParseDataSet(doc, tableName, ref columnMapping, out messageOut);
		}

		/// <summary>
		/// Queries for bin or item.
		/// </summary>
		/// <returns>The for bin code.</returns>
		/// <param name="barcodeData">Barcode data.</param>
		public static async Task<Barcode> QueryForBinOrItem(string barcodeData, Dictionary<string, object> pageContext)
		{
			App.Logger.Trace("Start DataUtils::QueryForBinOrItem");
			// A dictionary passed in by the caller is changed: its "barcode" and "form_id" entries
			// are overwritten.
			if (pageContext == null)
				pageContext = new Dictionary<string, object>();

			// Build out the form and send to server.
			pageContext["barcode"] = barcodeData;
			pageContext["form_id"] = 24;
			// The same request 700 with form 24 is used by ParseItemDataFromServer. The reply is
			// checked for a server error before its first characters are inspected.
			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_decodeItemBarcode, pageContext);
			CommonFunctions.CheckError(xml, true);

			Barcode barcode;
			// A reply beginning with "<BIN>" marks the scan as a bin. Any other reply is parsed as
			// an item, so it must be XML with a root element.
			if (xml.StartsWith("<BIN>"))
			{
				barcode = new BinBarcode(barcodeData);
				barcode.OriginalBarcode = barcodeData;
			}
			else
			{
				barcode = new ItemBarcode(barcodeData);

				// Load in the xml string to an Xml Document. 
				// Then retrieve each element and store it into the SelectedInventoryItem.
				var doc = XDocument.Parse(xml);
				var ele = doc.Root;

				// GetDefaultStringValue turns each missing element into "", so absent fields give
				// empty strings rather than exceptions.
				if (ele != null)
				{
					((ItemBarcode)barcode).ItemNumber = DataUtils.GetDefaultStringValue(ele.Elements("NUMBER").FirstOrDefault());
					((ItemBarcode)barcode).Description = DataUtils.GetDefaultStringValue(ele.Elements("DESCR").FirstOrDefault());
					((ItemBarcode)barcode).Description2 = DataUtils.GetDefaultStringValue(ele.Elements("DESCR2").FirstOrDefault());
					((ItemBarcode)barcode).SerialNumber = DataUtils.GetDefaultStringValue(ele.Elements("SN").FirstOrDefault());
					((ItemBarcode)barcode).LotNumber = DataUtils.GetDefaultStringValue(ele.Elements("LOT").FirstOrDefault());
					((ItemBarcode)barcode).ExpirationDate = CommonFunctions.GetDateFromServerString(DataUtils.GetDefaultStringValue(ele.Elements("EXP").FirstOrDefault()));
					((ItemBarcode)barcode).VariantCode = DataUtils.GetDefaultStringValue(ele.Elements("VARIANT_CODE").FirstOrDefault());
					((ItemBarcode)barcode).UnitOfMeasure = DataUtils.GetDefaultStringValue(ele.Elements("UOM").FirstOrDefault());
					((ItemBarcode)barcode).BaseUnitOfMeasure = DataUtils.GetDefaultStringValue(ele.Elements("BASEUOM").FirstOrDefault());
					((ItemBarcode)barcode).PutAwayUnitOfMeasure = DataUtils.GetDefaultStringValue(ele.Elements("PUTAWAYUOM").FirstOrDefault());
					((ItemBarcode)barcode).SalesUnitOfMeasure = DataUtils.GetDefaultStringValue(ele.Elements("SALESUOM").FirstOrDefault());
					((ItemBarcode)barcode).PurchaseUnitOfMeasure = DataUtils.GetDefaultStringValue(ele.Elements("PURCHASEUOM").FirstOrDefault());
					((ItemBarcode)barcode).Custom1 = DataUtils.GetDefaultStringValue(ele.Elements("CUST1").FirstOrDefault());
					((ItemBarcode)barcode).Custom2 = DataUtils.GetDefaultStringValue(ele.Elements("CUST2").FirstOrDefault());
					((ItemBarcode)barcode).Custom3 = DataUtils.GetDefaultStringValue(ele.Elements("CUST3").FirstOrDefault());
					((ItemBarcode)barcode).BarcodeQuantity = CommonFunctions.GetDecimal(DataUtils.GetDefaultStringValue(ele.Elements("BCQTY").FirstOrDefault()), ConfigManager.Instance.CachedNAVServerCulture);
					((ItemBarcode)barcode).BinCode = DataUtils.GetDefaultStringValue(ele.Elements("BIN").FirstOrDefault());
					((ItemBarcode)barcode).BinQuantity = CommonFunctions.GetDecimal(DataUtils.GetDefaultStringValue(ele.Elements("QUANTITY").FirstOrDefault()), ConfigManager.Instance.CachedNAVServerCulture);
					((ItemBarcode)barcode).ItemCategoryCode = DataUtils.GetDefaultStringValue(ele.Elements("ITEMCATEGORYCODE").FirstOrDefault());
					((ItemBarcode)barcode).ItemTrackingCode = DataUtils.GetDefaultStringValue(ele.Elements("ITEMTRACKINGCODE").FirstOrDefault());

					// This item has the possibility of having unit of measure elements within the barcode element.
					var uomsEle = XmlTools.SelectSingleNode(ele, "UNITSOFMEASURE");

					// Each UM element needs "code" and "qty" attributes. qty is read with the
					// cached server culture, as elsewhere.
					if (uomsEle != null)
					{
						var units = uomsEle.Elements().Where(el => el.Name.LocalName == "UM");
						foreach (var unit in units)
						{
							((ItemBarcode)barcode).AddItemUnitOfMeasure(((ItemBarcode)barcode).ItemNumber, unit.Attribute("code").Value, CommonFunctions.GetDecimal(unit.Attribute("qty").Value, ConfigManager.Instance.CachedNAVServerCulture));
						}
					}
				}
			}
			App.Logger.Trace("Stop DataUtils::QueryForBinOrItem");
			return barcode;
		}

		/// <summary>
		/// Parses the item data from server.
		/// </summary>
		/// <param name="itemBarcode">Item barcode.</param>
		public static async Task ParseItemDataFromServer(ItemBarcode itemBarcode, Dictionary<string, object> pageContext)
		{
			App.Logger.Trace("Start DataUtils::ParseItemDataFromServer");
			if (pageContext == null)
				pageContext = new Dictionary<string, object>();

			// Build out the form and send to server.
			pageContext["barcode"] = itemBarcode.OriginalBarcode;
			pageContext["form_id"] = 24;
			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_decodeItemBarcode, pageContext);
			CommonFunctions.CheckError(xml, true);

			// Load in the xml string to an Xml Document. 
			// Then retrieve each element and store it into the SelectedInventoryItem.
			var doc = XDocument.Parse(xml);
			var ele = doc.Root;

			if (ele != null)
			{
				itemBarcode.ItemNumber = GetDefaultStringValue(ele.Elements("NUMBER").FirstOrDefault());
				itemBarcode.Description = GetDefaultStringValue(ele.Elements("DESCR").FirstOrDefault());
				itemBarcode.Description2 = GetDefaultStringValue(ele.Elements("DESCR2").FirstOrDefault());
				itemBarcode.SerialNumber = GetDefaultStringValue(ele.Elements("SN").FirstOrDefault());
				itemBarcode.LotNumber = GetDefaultStringValue(ele.Elements("LOT").FirstOrDefault());
				itemBarcode.ExpirationDate = CommonFunctions.GetDateFromServerString(GetDefaultStringValue(ele.Elements("EXP").FirstOrDefault()));
				itemBarcode.VariantCode = GetDefaultStringValue(ele.Elements("VARIANT_CODE").FirstOrDefault());
				itemBarcode.UnitOfMeasure = GetDefaultStringValue(ele.Elements("UOM").FirstOrDefault());
				itemBarcode.BaseUnitOfMeasure = GetDefaultStringValue(ele.Elements("BASEUOM").FirstOrDefault());
				itemBarcode.PutAwayUnitOfMeasure = GetDefaultStringValue(ele.Elements("PUTAWAYUOM").FirstOrDefault());
				itemBarcode.SalesUnitOfMeasure = GetDefaultStringValue(ele.Elements("SALESUOM").FirstOrDefault());
				itemBarcode.PurchaseUnitOfMeasure = GetDefaultStringValue(ele.Elements("PURCHASEUOM").FirstOrDefault());
				itemBarcode.Custom1 = GetDefaultStringValue(ele.Elements("CUST1").FirstOrDefault());
				itemBarcode.Custom2 = GetDefaultStringValue(ele.Elements("CUST2").FirstOrDefault());
				itemBarcode.Custom3 = GetDefaultStringValue(ele.Elements("CUST3").FirstOrDefault());
				itemBarcode.BarcodeQuantity = CommonFunctions.GetDecimal(GetDefaultStringValue(ele.Elements("BCQTY").FirstOrDefault()), ConfigManager.Instance.CachedNAVServerCulture);
				itemBarcode.BinCode = GetDefaultStringValue(ele.Elements("BIN").FirstOrDefault());
				itemBarcode.BinQuantity = CommonFunctions.GetDecimal(GetDefaultStringValue(ele.Elements("QUANTITY").FirstOrDefault()), ConfigManager.Instance.CachedNAVServerCulture);
				itemBarcode.ItemCategoryCode = GetDefaultStringValue(ele.Elements("ITEMCATEGORYCODE").FirstOrDefault());
				itemBarcode.ItemTrackingCode = GetDefaultStringValue(ele.Elements("ITEMTRACKINGCODE").FirstOrDefault());
			}
			App.Logger.Trace("Stop DataUtils::ParseItemDataFromServer");
		}

		/// <summary>
		/// Returns "" for a null element, so optional XML fields can be read without null checks.
		/// </summary>
		public static string GetDefaultStringValue(XElement el)
		{
			if (el != null)
			{
				return el.Value;
			}

			return "";
		}

		/// <summary>
		/// Updates the item details.
		/// </summary>
		/// <param name="itemBarcode">Item barcode.</param>
		public static async Task UpdateItemDetails(ItemBarcode itemBarcode)
		{
			App.Logger.Trace("Start DataUtils::UpdateItemDetails");
			// Build out the form and send it to the server.
			var pageContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			pageContext["item_number"] = itemBarcode.ItemNumber;
			pageContext["variant_code"] = itemBarcode.VariantCode;
			pageContext["lot_number"] = itemBarcode.LotNumber;
			pageContext["serial_number"] = itemBarcode.SerialNumber;
			pageContext["bin_code"] = itemBarcode.BinCode;

			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getItemDetails, pageContext);
			CommonFunctions.CheckError(xml, true);

			// Load in the xml string to an Xml Document. 
			// Then retrieve each element and store it into the SelectedInventoryItem.
			var doc = XDocument.Parse(xml);
			var ele = doc.Root;

			if (ele != null)
			{
				// Here every listed element must be present in the reply. A missing one throws a
				// NullReferenceException from FirstOrDefault().Value.
				itemBarcode.ItemNumber = CommonFunctions.GetText(ele.Elements("NUMBER").FirstOrDefault().Value);
				itemBarcode.Description = CommonFunctions.GetText(ele.Elements("DESCR").FirstOrDefault().Value);
				itemBarcode.Description2 = CommonFunctions.GetText(ele.Elements("DESCR2").FirstOrDefault().Value);
				itemBarcode.UnitOfMeasure = CommonFunctions.GetText(ele.Elements("UOM").FirstOrDefault().Value);
				itemBarcode.BaseUnitOfMeasure = CommonFunctions.GetText(ele.Elements("BASEUOM").FirstOrDefault().Value);
				itemBarcode.PutAwayUnitOfMeasure = CommonFunctions.GetText(ele.Elements("PUTAWAYUOM").FirstOrDefault().Value);
				itemBarcode.SalesUnitOfMeasure = CommonFunctions.GetText(ele.Elements("SALESUOM").FirstOrDefault().Value);
				itemBarcode.PurchaseUnitOfMeasure = CommonFunctions.GetText(ele.Elements("PURCHASEUOM").FirstOrDefault().Value);
				itemBarcode.BinCode = CommonFunctions.GetText(ele.Elements("BIN").FirstOrDefault().Value);
				itemBarcode.BinQuantity = CommonFunctions.GetDecimal(ele.Elements("QUANTITY").FirstOrDefault().Value, ConfigManager.Instance.CachedNAVServerCulture);
				itemBarcode.ItemCategoryCode = CommonFunctions.GetText(ele.Elements("ITEMCATEGORYCODE").FirstOrDefault().Value);
				itemBarcode.ItemTrackingCode = CommonFunctions.GetText(ele.Elements("ITEMTRACKINGCODE").FirstOrDefault().Value);

				// This item has the possibility of having unit of measure elements within the barcode element.
				var uomsEle = XmlTools.SelectSingleNode(ele, "UNITSOFMEASURE");

				if (uomsEle != null)
				{
					var units = uomsEle.Elements().Where(el => el.Name.LocalName == "UM");
					foreach (var unit in units)
					{
						itemBarcode.AddItemUnitOfMeasure(itemBarcode.ItemNumber, unit.Attribute("code").Value, CommonFunctions.GetDecimal(unit.Attribute("qty").Value, ConfigManager.Instance.CachedNAVServerCulture));
					}
				}
			}
			App.Logger.Trace("Stop DataUtils::UpdateItemDetails");
		}

		/// <summary>
		/// Gets the lot serial qty by UOM.
		/// </summary>
		/// <param name="itemNumber">Item number.</param>
		/// <param name="serialNumber">Serial number.</param>
		/// <param name="lotNumber">Lot number.</param>
		/// <param name="variantCode">Variant code.</param>
		/// <param name="binCode">Bin code.</param>
		/// <param name="UOM">UOM.</param>
		public static async Task<decimal> GetLotSerialQtyByUOM(string itemNumber, string serialNumber, string lotNumber, string variantCode, string binCode, string UOM)
		{
			// Build out the form and send it to the server.
			var pageContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			pageContext["item_number"] = itemNumber;
			pageContext["serial_number"] = serialNumber;
			pageContext["lot_number"] = lotNumber;
			pageContext["variant_code"] = variantCode;
			pageContext["bin_code"] = binCode;
			pageContext["uom"] = UOM;

			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getLotQtyByUOM, pageContext);

			CommonFunctions.CheckError(xml, true);
			// The reply carries a single quantity as its first value, read with the server
			// culture.
			return CommonFunctions.GetDecimal(CommonFunctions.GetFirstValueInDocument(xml), ConfigManager.Instance.CachedNAVServerCulture);
		}

		/// <summary>
		/// Gets the item bin qty by UOM.
		/// </summary>
		/// <param name="itemNumber">Item number.</param>
		/// <param name="variantCode">Variant code.</param>
		/// <param name="binCode">Bin code.</param>
		/// <param name="UOM">UOM.</param>
		public static async Task<decimal> GetItemBinQtyByUOM(string itemNumber, string variantCode, string binCode, string UOM)
		{
			// Build out the form and send it to the server.
			var pageContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			pageContext["item_number"] = itemNumber;
			pageContext["variant_code"] = variantCode;
			pageContext["bin_code"] = binCode;
			pageContext["uom"] = UOM;

			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getItemBinQtyByUOM, pageContext);

			CommonFunctions.CheckError(xml, true);

			return CommonFunctions.GetDecimal(CommonFunctions.GetFirstValueInDocument(xml), ConfigManager.Instance.CachedNAVServerCulture);
		}

		public static async Task<bool> IsBinValid(string binCode)
		{
			bool isBinValid = false;
			// When the req_bins setting is off or absent, the result is false and no request is
			// sent.
			if (ConfigManager.Instance.GetValueAsBool("req_bins", false))
			{
				// Build out the form and send it to the server.
				var pageContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
				pageContext["bin_code"] = binCode;

				// Retrieve the response from NAV
				var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_isBinValid, pageContext);

				// Only an exact result of "1" counts as a valid bin. Any other text counts as
				// invalid.
				isBinValid = CommonFunctions.GetValueResult(xml, true).Equals("1");
			}
			return isBinValid;
		}

		/// <summary>
		/// Creates the lot number.
		/// </summary>
		/// <param name="barcode">Barcode.</param>
		public static async Task CreateLotNumber(ItemBarcode barcode)
		{
			App.Logger.Trace("Start DataUtils::CreateLotNumber");
			// Build out the form and send it to the server.
			var pageContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			pageContext["item_number"] = barcode.ItemNumber;
			pageContext["variant_code"] = barcode.VariantCode;
			// Retrieve the response from NAV
			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_createLotNumber, pageContext);
			// The result of request 801 replaces LotNumber whatever it contains.
			barcode.LotNumber = CommonFunctions.GetValueResult(xml, true);
			App.Logger.Trace("Stop DataUtils::CreateLotNumber");
		}

		/// <summary>
		/// Creates the serial number.
		/// </summary>
		/// <param name="barcode">Barcode.</param>
		public static async Task CreateSerialNumber(ItemBarcode barcode)
		{
			App.Logger.Trace("Start DataUtils::CreateSerialNumber");
			// Build out the form and send it to the server.
			var pageContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			pageContext["item_number"] = barcode.ItemNumber;
			pageContext["variant_code"] = barcode.VariantCode;

			// Retrieve the response from NAV
			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_createSerialNumber, pageContext);
			// The result of request 802 replaces SerialNumber whatever it contains.
			barcode.SerialNumber = CommonFunctions.GetValueResult(xml, true);
			App.Logger.Trace("Stop DataUtils::CreateSerialNumber");
		}

		/// <summary>
		/// Determines if the entered license plate number is valid
		/// </summary>
		/// <param name="lpnumber">The entered license number</param>
		public static async Task<bool> IsLicensePlateValid(string lpnumber)
		{
			App.Logger.Trace("Start DataUtils::IsLicensePlateValid");
			// Build out the form and send it to the server.
			var pageContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			pageContext["lp_number"] = lpnumber;
			// send it to the server and await a response from NAV
			// with the validity of the lp
			var xml = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.LicensePlateMgmt_getLicensePlate, pageContext);

			//checking the xml for a NAV server error  
			CommonFunctions.CheckError(xml, true);
			// if we land here there was no NAV server error.
			App.Logger.Trace("Stop DataUtils::IsLicensePlateValid");

			return true;
		}
	}
}
