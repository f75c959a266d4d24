/*
 * Sends an event id and a parameter dictionary to either a NAV or a Business Central SOAP web
 * service and returns the service's string reply. Each call first configures a shared static
 * proxy, created on first use with a 15-second timeout and PreAuthenticate set. The call then
 * converts the dictionary into the argument shape that service expects. Because the proxies are
 * static, a URL or credentials set by one call persist into later calls that pass an empty URL or
 * username.
 */
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web.Services.Protocols;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.ConnectToNAV_Android))]
namespace SyvaZa.WarehouseInsight.Droid
{
    public class ConnectToNAV_Android : IConnectToNAV
    {
        /// <summary>
        /// Shared by all instances and created on first use by InitializeBCWebService.
        /// </summary>
        static WHIBCWebService.WHI _bcWebService;

        /// <summary>
        /// Shared by all instances and created on first use by InitializeNavWebService.
        /// </summary>
        static WHIWebService.EventManager _navWebService;

        public async Task<string> ConnectToNAV(int eventId, Dictionary<string, object> parameters, string companyName, string webServiceUrl, string domain, string username, string password)
        {
            InitializeNavWebService(webServiceUrl, domain, username, password);

            // The NAV service takes an array of key and value pairs rather than a dictionary.
            object[][] validArray = NavDictionaryToArray(parameters);

            var retVal = _navWebService.ExecuteEvent(eventId, validArray, companyName);

            return retVal;
        }

        public string ConnectToBusinessCentral(int eventId, Dictionary<string, object> parameters, string webServiceUrl, string username, string password)
        {
            InitializeBCWebService(webServiceUrl, username, password);

            var validData = GetBCEntities(parameters);

            var responseContent = "";
            // The reply comes back through the ref argument, so it stays an empty string unless
            // the service fills it in.
            _bcWebService.ExecuteEvent(eventId, validData, ref responseContent);

            return responseContent;
        }
        #region Private Functions
        private void InitializeNavWebService(string webServiceUrl, string domain, string username, string password)
        {
            // The WebService object won't be nil the second time around
            if (_navWebService == null)
            {
                _navWebService = new WHIWebService.EventManager();
                // Timeout is in milliseconds, so 15000 is 15 seconds.
                _navWebService.Timeout = 15000;
                _navWebService.PreAuthenticate = true;
            }

            // An empty URL leaves whatever URL the proxy already has.
            if (webServiceUrl != "")
            {
                _navWebService.Url = webServiceUrl;
            }

            if (!string.IsNullOrEmpty(username))
            {
                // The NAV credential includes the domain, while the Business Central credential
                // below is built without one.
                _navWebService.Credentials = new System.Net.NetworkCredential(username, password, domain);
            }

        }

        private object[][] NavDictionaryToArray(Dictionary<string, object> ht)
        {
            object[][] o = new object[ht.Count][];
            int z = 0;

            foreach (var key in ht.Keys)
            {
                // For example, {"Item":"A1","Qty":3} becomes [["Item","A1"],["Qty",3]], with each
                // value keeping its original type.
                o[z] = new object[2] { key, ht[key] };
                z++;
            }

            return o;
        }

        private void InitializeBCWebService(string webServiceUrl, string username, string password)
        {
            // The WebService object won't be nil the second time around
            if (_bcWebService == null)
            {
                _bcWebService = new WHIBCWebService.WHI();
                _bcWebService.Timeout = 15000;
                _bcWebService.PreAuthenticate = true;
            }

            if (webServiceUrl != "")
            {
                _bcWebService.Url = webServiceUrl;
            }

            if (!string.IsNullOrEmpty(username))
            {
                _bcWebService.Credentials = new System.Net.NetworkCredential(username, password);
            }
        }

        private WHIBCWebService.Entities GetBCEntities(Dictionary<string, object> parameters)
        {
            WHIBCWebService.Entities validData = new WHIBCWebService.Entities();
            validData.Entity = new WHIBCWebService.Entity[parameters.Count];

            int z = 0;
            foreach (var key in parameters.Keys)
            {
                WHIBCWebService.Entity entity = new WHIBCWebService.Entity();

                entity.Key = key;
                // Every value is sent as text: null becomes "" and anything else goes through
                // ToString, so 3 becomes "3".
                entity.Value = (parameters.ContainsKey(key) ? (parameters[key] == null ? "" : parameters[key].ToString()) : "");
                validData.Entity[z] = entity;
                z++;
            }

            return validData;
        }
        #endregion
    }
}
