using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Generic.Tools
{
    public static class ByteProvider
    {
        /// <summary>
        /// The object serialized by XmlSerializer as UTF-8, byte order mark first, decoded to text.
        /// </summary>
        public static void GetByte64(object value, ref string text)
        {
            MemoryStream stream = new MemoryStream();
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                new XmlSerializer(value.GetType()).Serialize(writer, value);
            text = Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
