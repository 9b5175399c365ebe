/*
 * Writes objects to XML files and reads them back with the framework's XmlSerializer, which this
 * class fully qualifies because the two share a name.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Jalbetor.Serializer
{
    public class XmlSerializer
    {

        /// <summary>
        /// 将对象保存为Xml文件
        /// </summary>
        /// <param name="sourceObj">对象</param>
        public static void SaveToXml(string filePath, object sourceObj, Type type)
        {
            // A blank path or a null object makes the call do nothing, with no error.
            if (!(string.IsNullOrWhiteSpace(filePath) || sourceObj == null))
            {
                type = type ?? sourceObj.GetType();
                using (var sw = new StreamWriter(filePath))
                {
                    var serializer = new System.Xml.Serialization.XmlSerializer(type);
                    XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                    // An empty prefix mapped to an empty namespace keeps the xsi and xsd
                    // declarations out of the root element.
                    namespaces.Add("", "");
                    serializer.Serialize(sw, sourceObj, namespaces);
                }
            }
        }

        /// <summary>
        /// 获取xml文件反序列化对象
        /// </summary>
        /// <param name="filePath">文件路径</param>
        public static object LoadFromXml(string filePath, Type type)
        {
            object obj = null;
            if (File.Exists(filePath))
            {
                using (var sr = new StreamReader(filePath))
                using (var reader = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    // The reader prohibits DTDs and has no resolver, so external entities are not
                    // fetched. A missing file returns null, and type must not be null.
                    var serializer = new System.Xml.Serialization.XmlSerializer(type);
                    obj = serializer.Deserialize(reader);
                }
            }
            return obj;
        }
    }
}
