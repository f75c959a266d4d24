/*
 * Represents a location scan. The constructor stores the uppercased code, and GetLocationData asks
 * the NAV connection for that location's configuration, then fills the requirement flags and the
 * name. The response is XML whose OPTION elements are identified by a key attribute and carry
 * their data in a value attribute.
 */
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class LocationBarcode : Barcode
    {
        public string LocationCode { get; set; }
        public string LocationName { get; set; }
        public bool BinsMandatoryInLocation { get; set; }
        public bool RequireReceive { get; set; }
        public bool RequireShipment { get; set; }
        public bool RequirePutAways { get; set; }
        public bool RequirePicks { get; set; }
        public bool DirectedPicksAndPutAways { get; set; }

        public LocationBarcode(string barcode)
            : base(barcode)
        {
            LocationCode = barcode.ToUpper();
        }

        /// <summary>
        /// Sends the code under the parameter name temp_loc_code, and the response goes through
        /// CommonFunctions.CheckError before parsing. Seven keys are read: req_receive, req_ship,
        /// req_put, req_pick, directed, req_bins and loc_name. The six flags are converted with
        /// CommonFunctions.GetBool, while the name is taken as plain text.
        /// </summary>
        public async Task GetLocationData()
        {
            var parameters = new System.Collections.Generic.Dictionary<string, object>(System.StringComparer.InvariantCultureIgnoreCase)
            {
                {"temp_loc_code", LocationCode }
            };

            var locationData = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getLocationConfig, parameters);
            CommonFunctions.CheckError(locationData, true);

            var locationDoc = XDocument.Parse(locationData);
            if (locationDoc.Root != null)
            {
                RequireReceive = CommonFunctions.GetBool(XmlTools.SelectSingleNode(locationDoc.Root, "OPTION", "key", "req_receive").Attribute("value").Value);
                RequireShipment = CommonFunctions.GetBool(XmlTools.SelectSingleNode(locationDoc.Root, "OPTION", "key", "req_ship").Attribute("value").Value);
                RequirePutAways = CommonFunctions.GetBool(XmlTools.SelectSingleNode(locationDoc.Root, "OPTION", "key", "req_put").Attribute("value").Value);
                RequirePicks = CommonFunctions.GetBool(XmlTools.SelectSingleNode(locationDoc.Root, "OPTION", "key", "req_pick").Attribute("value").Value);
                DirectedPicksAndPutAways = CommonFunctions.GetBool(XmlTools.SelectSingleNode(locationDoc.Root, "OPTION", "key", "directed").Attribute("value").Value);
                BinsMandatoryInLocation = CommonFunctions.GetBool(XmlTools.SelectSingleNode(locationDoc.Root, "OPTION", "key", "req_bins").Attribute("value").Value);
                LocationName = XmlTools.SelectSingleNode(locationDoc.Root, "OPTION", "key", "loc_name").Attribute("value").Value;
            }
        }
    }
}
