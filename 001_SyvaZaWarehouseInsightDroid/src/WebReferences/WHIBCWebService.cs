// Web reference proxy of the Business Central "WHI" codeunit SOAP service (document/literal,
// wrapped), trimmed to the one method the app calls and its parameter types.
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SyvaZa.WarehouseInsight.Droid.WHIBCWebService
{
    /// <summary>
    /// The binding name and namespace are used to build the SOAP envelope and must match the
    /// service's WSDL.
    /// </summary>
    [WebServiceBinding(Name = "WHI_Binding", Namespace = "urn:microsoft-dynamics-schemas/codeunit/WHI")]
    public class WHI : SoapHttpClientProtocol
    {
        /// <summary>
        /// In the wrapped literal style, the parameters become child elements of an ExecuteEvent
        /// element, and the reply is read from ExecuteEvent_Result.
        /// </summary>
        [SoapDocumentMethod("urn:microsoft-dynamics-schemas/codeunit/WHI:ExecuteEvent", RequestNamespace = "urn:microsoft-dynamics-schemas/codeunit/WHI", ResponseElementName = "ExecuteEvent_Result", ResponseNamespace = "urn:microsoft-dynamics-schemas/codeunit/WHI", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void ExecuteEvent(int eventId, Entities entities, ref string responseContent)
        {
            // responseContent is sent as an in/out value, and Invoke returns the out values in
            // order, so the first is the new responseContent.
            object[] results = Invoke("ExecuteEvent", new object[] { eventId, entities, responseContent });
            responseContent = (string)results[0];
        }
    }

    [XmlType(Namespace = "urn:microsoft-dynamics-schemas/codeunit/WHI")]
    public class Entities
    {
        /// <summary>
        /// Each array item becomes a repeated Entity element directly under Entities, with no extra
        /// wrapper element.
        /// </summary>
        [XmlElement("Entity")]
        public Entity[] Entity;
    }

    [XmlType(Namespace = "urn:microsoft-dynamics-schemas/codeunit/WHI")]
    public class Entity
    {
        /// <summary>
        /// Key and Value serialize as child elements named after the fields.
        /// </summary>
        public string Key;

        public string Value;
    }
}
