/*
 * Sends numbered events with a parameter dictionary to the backend through the platform's
 * IConnectToNAV service, resolved from DependencyService. The public overloads funnel into the
 * private GetResponse. GetResponse removes reservation_entries, merges in login, configuration and
 * device parameters, logs them at Debug level, and then calls the cloud or on-premise connection
 * depending on IsSaaS. SetRecordValue wraps a record-update event and parses the returned SUCCESS
 * and FAILURE counts into a MiscNAVResult.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class NAVConnectionManagement : INAVConnection
    {
        private static NAVConnectionManagement _instance;

        private NAVConnectionManagement()
        {

        }

        /// <summary>
        /// Created lazily on the first read of Instance. The constructor is private, so other code
        /// cannot make further instances.
        /// </summary>
        public static NAVConnectionManagement Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NAVConnectionManagement();
                }
                return _instance;
            }
        }

        public async System.Threading.Tasks.Task<string> GetResponseFromNAV(int eventID)
        {
            return await GetResponse(eventID);
        }

        /// <summary>
        /// The caller's dictionary is changed in place: reservation_entries is removed, and the
        /// standard entries are added or overwritten before sending.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetResponseFromNAV(int eventID, Dictionary<string, object> parameters)
        {
            return await GetResponse(eventID, parameters);
        }

        private async System.Threading.Tasks.Task<string> GetResponse(int eventId)
        {
            // Case-insensitive keys, so the standard parameters added later match regardless of
            // letter case.
            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);

            return await GetResponse(eventId, parameters);
        }

        private async System.Threading.Tasks.Task<string> GetResponse(int eventId, Dictionary<string, object> parameters)
        {
            App.Logger.Trace("Start ConnectionMgmt::GetResponse");

            App.Logger.Trace("Executing event: {0}", eventId);

            string reply = string.Empty;
            ConfigManager conf = ConfigManager.Instance;

            // reservation_entries is dropped before sending, so it never reaches the connection
            // call.
            if (parameters.ContainsKey("reservation_entries"))
            {
                parameters.Remove("reservation_entries");
            }

            // The standard entries are written after the caller's values, so a caller-supplied key
            // such as "company" or "user_name" is replaced by the configured value.
            AddStandardParams(parameters);

            // Parameters are only listed at Debug level. Any key containing "password" in any case
            // is skipped, which covers both "password" and "default_password".
            if (ConfigManager.Instance.LoggingLevel == ConfigManager.LogLevel.Debug)
            {
                foreach (var p in parameters.Keys)
                {
                    if (p.IndexOf("password", StringComparison.CurrentCultureIgnoreCase) < 0)
                    {
                        App.Logger.Debug("Event Param:  [{0}] = [{1}]", p, parameters[p]);
                    }
                }
            }

            // SaaS builds one address from WebService with the company substituted in and sends
            // only the Windows user id and password. On-premise passes the company, web service
            // and Windows domain separately.
            if (conf.IsSaaS())
            {
                string addr = GetBCWebService(conf.WebService, conf.CompanyName);

                reply = DependencyService.Get<IConnectToNAV>().ConnectToBusinessCentral(
                    eventId,
                    parameters,
                    addr,
                    UserManager.WindowsUserId,
                    UserManager.WindowsUserPassword);
            }
            else
            {
                reply = await DependencyService.Get<IConnectToNAV>().ConnectToNAV(
                    eventId,
                    parameters,
                    conf.CompanyName,
                    conf.WebService,
                    UserManager.WindowsUserDomain,
                    UserManager.WindowsUserId,
                    UserManager.WindowsUserPassword);
            }

            App.Logger.Trace("Stop ConnectionMgmt::GetResponse");

            return reply;
        }

        /// <summary>
        /// Replaces the placeholder token with the percent-encoded company name, e.g. "My Co"
        /// becomes "My%20Co". A web service string without the token is returned unchanged.
        /// </summary>
        private string GetBCWebService(string webservice, string companyname)
        {
            return webservice.Replace("ReplaceWithAPercentEncodedCompanyName", Uri.EscapeDataString(companyname));
        }

        private void AddStandardParams(Dictionary<string, object> parameters)
        {
            AddLoginParams(parameters);

            parameters["webservice"] = ConfigManager.Instance.WebService;
            parameters["company"] = ConfigManager.Instance.CompanyName;
            parameters["config_id"] = ConfigManager.Instance.ConfigID;
            parameters["loc_code"] = ConfigManager.Instance.LocationCode;
            // loc_code and location both carry the same LocationCode value.
            parameters["location"] = ConfigManager.Instance.LocationCode;
            parameters["device_culture"] = System.Globalization.CultureInfo.CurrentCulture.Name;

            // additional standard params
            parameters["ip_address"] = ConnectionHelpers.IPAddress;
            parameters["mac_address"] = ConnectionHelpers.MacAddress;
            parameters["unique_guid"] = ConnectionHelpers.UniqueGUID;
            parameters["device_id"] = ConnectionHelpers.DeviceID;
            parameters["operating_system"] = ConnectionHelpers.OperatingSystem;
        }

        /// <summary>
        /// User login sends the app user's domain, id and password. Windows login sends the Windows
        /// domain and id, and adds default_domain and default_password only when not SaaS. Any
        /// other login mode adds nothing.
        /// </summary>
        private void AddLoginParams(Dictionary<string, object> parameters)
        {
            if (ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.User)
            {
                parameters["default_user_domain"] = UserManager.UserDomain;
                parameters["user_name"] = UserManager.UserId;
                parameters["password"] = UserManager.UserPassword;
            }
            else if (ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.Windows)
            {
                parameters["default_windows_domain"] = UserManager.WindowsUserDomain;
                parameters["user_name"] = UserManager.WindowsUserId;
                if (!ConfigManager.Instance.IsSaaS())
                {
                    parameters["default_domain"] = UserManager.WindowsUserDomain;
                    parameters["default_password"] = UserManager.WindowsUserPassword;
                } 
            }
        }

        /// <summary>
        /// Shorthand for the overload below, with source event 0.
        /// </summary>
        public async System.Threading.Tasks.Task<MiscNAVResult> SetRecordValue(int tableId, string tableViewToUpdate, Dictionary<string, Object> fieldsToUpdate, int expectedRecords)
        {
            return await SetRecordValue(0, tableId, tableViewToUpdate, fieldsToUpdate, expectedRecords);
        }

        /// <summary>
        /// Sends settable, setview, setexprec and source_event, plus each field under a "setfld"
        /// prefix; a field "Status" with value 1 becomes "setfldStatus" = 1. The reply passes
        /// CheckError before parsing. SUCCESS and FAILURE must hold integers or int.Parse throws,
        /// and Messages is left null.
        /// </summary>
        public async System.Threading.Tasks.Task<MiscNAVResult> SetRecordValue(int sourceEventID, int tableId, string tableViewToUpdate, Dictionary<string, Object> fieldsToUpdate, int expectedRecords)
        {
            Dictionary<string, Object> parameters = new Dictionary<string, Object>(StringComparer.InvariantCultureIgnoreCase);

            parameters["settable"] = tableId;
            parameters["setview"] = tableViewToUpdate;
            parameters["setexprec"] = expectedRecords;
            parameters["source_event"] = sourceEventID;

            foreach (var key in fieldsToUpdate.Keys)
            {
                parameters["setfld" + key] = fieldsToUpdate[key];
            }

            string xml = await GetResponse(NavGenEventID.WMDMMiscMgmt_setRecordValue, parameters);
            CommonFunctions.CheckError(xml, true);

            var doc = XDocument.Parse(xml);

            return new MiscNAVResult { Success = int.Parse(XmlTools.SelectSingleNode(doc, "SUCCESS").Value), Fail = int.Parse(XmlTools.SelectSingleNode(doc, "FAILURE").Value) };
        }
    }
}
