// Web reference proxy of the on-premise EventManager.asmx SOAP service (document/literal,
// wrapped), trimmed to the one method the app calls.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SyvaZa.WarehouseInsight.Droid.WHIWebService
{
    [WebServiceBinding(Name = "EventManagerSoap", Namespace = "http://tempuri.org/")]
    public class EventManager : SoapHttpClientProtocol
    {
        /// <summary>
        /// Each parameter is a {key, value} pair; values are sent as xsd:anyType, so strings,
        /// numbers, bools, dates and null serialize, while types XmlSerializer does not know
        /// (DBNull, lists) throw.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/ExecuteEvent", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string ExecuteEvent(int eventId, [XmlArrayItem("ArrayOfAnyType")][XmlArrayItem(NestingLevel = 1)] object[][] parameters, string companyName)
        {
            object[] results = Invoke("ExecuteEvent", new object[] { eventId, parameters, companyName });
            return (string)results[0];
        }
    }
}
