/*
 * Produces a XAdES-BES signed copy of an XML document with a certificate's RSA key. SignXades
 * stores the copy in a field that Add also uses, so Add only works inside SignXades after that
 * copy is made. The qualifying properties are built first with Add, then wrapped in a ds:Object.
 * Two references are signed, and only after ComputeSignature is the signature element imported
 * into the copy.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace OBRODOR.Components.Cryptography
{
    /// <summary>
    /// EncryptRSALoadKey: signs with the RSA private key loaded from the certificate.
    /// </summary>
    public enum CryptType { EncryptRSALoadKey }
}

namespace OBRODOR.Components.Cryptography.Xades
{
    /// <summary>
    /// Internal: the signature is enveloped in the signed document.
    /// </summary>
    public enum EnvelopeType { Internal }

    /// <summary>
    /// Signs a document as XAdES-BES: an enveloped ds:Signature appended to the root, referring
    /// to the whole document and to the xades:SignedProperties in its ds:Object.
    /// </summary>
    public class XadesDocument
    {
        private const string XadesNamespace = "http://uri.etsi.org/01903/v1.3.2#";
        private XmlDocument signedDocument;

        public string SerialNumber { get; set; }

        public XadesDocument(CryptType cryptType, EnvelopeType envelopeType)
        {
        }

        public byte[] SignXades(XmlDocument xmlDocument, X509Certificate2 certificate, ref XmlDocument signed)
        {
            signedDocument = new XmlDocument { PreserveWhitespace = true };
            // Signing works on a copy taken through OuterXml, so the caller's document is left
            // unchanged; whitespace is kept so the digested text matches the bytes returned.
            signedDocument.LoadXml(xmlDocument.OuterXml);
            XadesSignedXml signedXml = new XadesSignedXml(signedDocument) { SigningKey = certificate.GetRSAPrivateKey() };
            signedXml.Signature.Id = "Signature";

            // Created with no parent, so it becomes the content of the ds:Object rather than a
            // child of the document.
            XmlElement qualifyingProperties = Add(null, "xades:QualifyingProperties");
            qualifyingProperties.SetAttribute("Target", "#Signature");
            XmlElement signedProperties = Add(qualifyingProperties, "xades:SignedProperties");
            signedProperties.SetAttribute("Id", "SignedProperties");
            XmlElement signatureProperties = Add(signedProperties, "xades:SignedSignatureProperties");
            Add(signatureProperties, "xades:SigningTime", XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Local));
            XmlElement cert = Add(Add(signatureProperties, "xades:SigningCertificate"), "xades:Cert");
            XmlElement certDigest = Add(cert, "xades:CertDigest");
            Add(certDigest, "ds:DigestMethod").SetAttribute("Algorithm", SignedXml.XmlDsigSHA256Url);
            // The certificate digest is SHA-256 over its DER bytes, matching the DigestMethod
            // written just above.
            using (SHA256 sha256 = SHA256.Create())
                Add(certDigest, "ds:DigestValue", Convert.ToBase64String(sha256.ComputeHash(certificate.RawData)));
            XmlElement issuerSerial = Add(cert, "xades:IssuerSerial");
            Add(issuerSerial, "ds:X509IssuerName", certificate.Issuer);
            // SerialNumber is big-endian hex. The leading "0" keeps BigInteger.Parse from reading
            // a high first digit as a sign, so "80" becomes 128 rather than -128, and the result
            // is written in decimal.
            Add(issuerSerial, "ds:X509SerialNumber", BigInteger.Parse("0" + certificate.SerialNumber, NumberStyles.HexNumber).ToString());
            // SelectNodes(".") yields a node list holding just the QualifyingProperties element,
            // the form DataObject.Data takes.
            signedXml.AddObject(new DataObject { Data = qualifyingProperties.SelectNodes(".") });

            // An empty URI refers to the whole document; the enveloped transform leaves the
            // signature out of that digest, since it is appended afterwards.
            Reference document = new Reference("");
            document.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(document);
            // Exclusive canonicalization digests SignedProperties independently of ancestor
            // namespaces, which differ between signing time, when the element sits only in the
            // object, and verification inside the document.
            Reference properties = new Reference("#SignedProperties") { Type = "http://uri.etsi.org/01903#SignedProperties" };
            properties.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(properties);
            // Puts the signing certificate into KeyInfo so a verifier can take the public key from
            // the signature itself.
            signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.ComputeSignature();

            // AppendChild accepts only nodes owned by signedDocument, so the element from GetXml
            // is deep-copied in with ImportNode.
            signedDocument.DocumentElement.AppendChild(signedDocument.ImportNode(signedXml.GetXml(), true));
            signed = signedDocument;
            // The bytes are UTF-8 without a byte order mark, and signed receives the same document
            // object.
            return Encoding.UTF8.GetBytes(signedDocument.OuterXml);
        }

        private XmlElement Add(XmlElement parent, string name, string text = null)
        {
            // The prefix picks the namespace: "ds:" names go to XML-DSig and every other name to
            // XAdES 1.3.2.
            XmlElement element = signedDocument.CreateElement(name, name.StartsWith("ds:") ? SignedXml.XmlDsigNamespaceUrl : XadesNamespace);
            if (text != null)
                element.InnerText = text;
            if (parent != null)
                parent.AppendChild(element);
            return element;
        }

        /// <summary>
        /// Finds the SignedProperties in the signature's own objects before they are in the document.
        /// </summary>
        private class XadesSignedXml : SignedXml
        {
            public XadesSignedXml(XmlDocument document) : base(document)
            {
            }

            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                foreach (DataObject dataObject in Signature.ObjectList)
                    foreach (XmlNode node in dataObject.Data)
                    {
                        // descendant-or-self matches an Id on the object's root node as well as on
                        // any element inside it.
                        XmlElement element = (XmlElement)node.SelectSingleNode("descendant-or-self::*[@Id='" + idValue + "']");
                        if (element != null)
                            return element;
                    }
                // Ids not found in the objects, such as one in the document, fall back to the
                // standard lookup.
                return base.GetIdElement(document, idValue);
            }
        }
    }
}
