/*
 * Deserializes an XML string into a T with XmlSerializer; XML that doesn't match T makes
 * Deserialize throw InvalidOperationException.
 */
using System.IO;
using System.Xml.Serialization;

namespace Talberia.Utils
{
    public static class XmlUtil
    {
        #region Public Methods
        public static T ConverterEmObjeto<T>(string xml)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader sR = new StringReader(xml))
            {
                return (T)serializer.Deserialize(sR);
            }
        }
        #endregion
    }
}
