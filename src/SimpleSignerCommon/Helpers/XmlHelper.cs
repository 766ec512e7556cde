/*
 * Turns an XML string into an object of a requested type through one shared helper instance.
 */
namespace SimpleSignerCommon.Helpers
{
    using System.IO;
    using System.Xml.Serialization;

    public class XmlHelper
    {
        public static readonly XmlHelper Instance = new XmlHelper();

        public T DeSerialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                // Malformed XML, or a root element that doesn't match T, makes Deserialize throw
                // InvalidOperationException.
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
