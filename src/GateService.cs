/*
 * Holds the gateway's SOAP client and its message types. GateServiceHelper turns a
 * TypKomunikacjiMF into the client's Url by using the member's name as an appSettings key. Each
 * GateService method sends one request object as the SOAP body and casts the first result back to
 * its response type. sendDocument and sendUnsignDocument return a refId, and requestUPO takes a
 * refId and returns the UPO text with a status.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace OBRODOR.EDeklaracje.Service
{
    /// <summary>
    /// Member names double as App.config keys ("Produkcyjna", "Testowa"), so renaming one changes
    /// which setting is read.
    /// </summary>
    public enum TypKomunikacjiMF { Produkcyjna, Testowa }

    public enum RodzajAutentykacjiMF { PodpisKwalifikowany, OgolnokrajowaSystemUwierzytelnieniaPodatnika }

    /// <summary>
    /// The gateway client whose address is the App.config setting named by the TypKomunikacjiMF.
    /// </summary>
    public class GateServiceHelper
    {
        public GateService GateService { get; private set; }

        public GateServiceHelper(TypKomunikacjiMF typKomunikacjiMF)
        {
            // AppSettings returns null for a key that is not configured.
            GateService = new GateService { Url = ConfigurationManager.AppSettings[typKomunikacjiMF.ToString()] };
        }
    }

    /// <summary>
    /// SOAP 1.1 document/literal client of the e-Deklaracje gateway.
    /// </summary>
    [WebServiceBinding(Namespace = Ns)]
    public class GateService : SoapHttpClientProtocol
    {
        internal const string Ns = "https://bramka.e-deklaracje.mf.gov.pl/xsd";

        /// <summary>
        /// Bare style makes the parameter object itself the body element, named after the parameter
        /// in Ns, rather than wrapping it in a method element.
        /// </summary>
        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("sendDocumentResponse", Namespace = Ns)]
        public sendDocumentResponse sendDocument([XmlElement(Namespace = Ns)] sendDocument sendDocument)
        {
            // Invoke returns the results with the return value first, hence index 0.
            return (sendDocumentResponse)Invoke("sendDocument", new object[] { sendDocument })[0];
        }

        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("sendUnsignDocumentResponse", Namespace = Ns)]
        public sendUnsignDocumentResponse sendUnsignDocument([XmlElement(Namespace = Ns)] sendUnsignDocument sendUnsignDocument)
        {
            return (sendUnsignDocumentResponse)Invoke("sendUnsignDocument", new object[] { sendUnsignDocument })[0];
        }

        [SoapDocumentMethod(ParameterStyle = SoapParameterStyle.Bare)]
        [return: XmlElement("requestUPOResponse", Namespace = Ns)]
        public requestUPOResponse requestUPO([XmlElement(Namespace = Ns)] requestUPO requestUPO)
        {
            return (requestUPOResponse)Invoke("requestUPO", new object[] { requestUPO })[0];
        }
    }

    /// <summary>
    /// XmlSerializer writes these public fields as child elements, and a byte[] field travels as
    /// base64 text.
    /// </summary>
    [XmlType(Namespace = GateService.Ns)]
    public class sendDocument { public byte[] document; }

    [XmlType(Namespace = GateService.Ns)]
    public class sendUnsignDocument { public byte[] document; }

    [XmlType(Namespace = GateService.Ns)]
    public class requestUPO { public string refId; }

    [XmlType(Namespace = GateService.Ns)]
    public class sendDocumentResponse { public string refId; public int status; public string statusOpis; }

    [XmlType(Namespace = GateService.Ns)]
    public class sendUnsignDocumentResponse { public string refId; public int status; public string statusOpis; }

    [XmlType(Namespace = GateService.Ns)]
    public class requestUPOResponse { public string upo; public int status; public string statusOpis; }
}
