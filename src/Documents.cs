using System.Xml;
using Pity.Core.Business;

namespace Pity.Core.Business
{
    public interface IEMasterDocument
    {
        object GetEDocument();
    }
}

namespace Pity.Documents
{
    /// <summary>
    /// The documents the program works on; the master document is the declaration.
    /// </summary>
    public class Documents
    {
        private readonly IEMasterDocument masterDocument;

        public Documents(IEMasterDocument masterDocument)
        {
            this.masterDocument = masterDocument;
        }

        public IEMasterDocument GetMasterDocument()
        {
            return masterDocument;
        }
    }

    /// <summary>
    /// The declaration read from its file; GetEDocument hands out its XmlDocument.
    /// </summary>
    public class EMasterDocument : IEMasterDocument
    {
        private readonly XmlDocument eDocument = new XmlDocument { PreserveWhitespace = true };

        public EMasterDocument(string path)
        {
            eDocument.Load(path);
        }

        public object GetEDocument()
        {
            return eDocument;
        }
    }
}
