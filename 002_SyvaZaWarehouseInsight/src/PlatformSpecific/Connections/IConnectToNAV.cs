/*
 * Declares two server calls keyed by an event ID plus a parameter dictionary: an awaitable one
 * that also takes company and domain, and a synchronous one without them.
 */
using System.Threading.Tasks;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Connections
{
    public interface IConnectToNAV
    {
        Task<string> ConnectToNAV(int eventId, System.Collections.Generic.Dictionary<string, object> parameters, string companyName, string webServiceUrl, string domain, string username, string password);
        string ConnectToBusinessCentral(int eventId, System.Collections.Generic.Dictionary<string, object> parameters, string webServiceUrl, string username, string password);
	}
}
