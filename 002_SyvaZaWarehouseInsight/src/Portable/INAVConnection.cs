/*
 * Declares server calls by event ID, with or without a parameter dictionary, and record updates
 * that return MiscNAVResult.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.Portable
{
	public interface INAVConnection
	{
		Task<string> GetResponseFromNAV(int eventId);
		Task<string> GetResponseFromNAV(int eventID, Dictionary<string, object> parameters);
		Task<MiscNAVResult> SetRecordValue(int tableId, string tableViewToUpdate, Dictionary<string, object> fieldsToUpdate, int expectedRecords);
		/// <summary>
		/// The same as the overload above, with a leading source event ID added.
		/// </summary>
		Task<MiscNAVResult> SetRecordValue(int sourceEventID, int tableId, string tableViewToUpdate, Dictionary<string, object> fieldsToUpdate, int expectedRecords);
	}
}
