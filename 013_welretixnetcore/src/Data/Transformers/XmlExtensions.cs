/*
 * Converts between objects, XML strings, XmlDocument and JSON: XmlSerializer handles direct
 * object-XML conversion, while the JSON routes turn XML into JSON with Newtonsoft and bind it to a
 * type. The JSON routes and PrettyPrintXml swallow exceptions; the XmlSerializer methods let them
 * propagate.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace welreTix.netcore.Data.Transformers
{
    public static class XmlExtensions
    {
        /// <summary>
        /// A null value gives an empty string; output never has an XML declaration, and
        /// withoutNamespace suppresses the default xsi and xsd declarations on the root.
        /// </summary>
        public static string XmlSerialize<T>(this T value, bool withoutNamespace = true, bool indent = true)
        {
            if (value == null)
                return string.Empty;

            var xmlSerializer = new XmlSerializer(typeof(T));

            var settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = indent;

            using var stringWriter = new StringWriter();

            if (withoutNamespace)
            {
                using var xmlWriter = XmlWriter.Create(stringWriter, settings);
                var xmlSerializerNamespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
                xmlSerializer.Serialize(xmlWriter, value, xmlSerializerNamespaces);
                return stringWriter.ToString();
            }
            else
            {
                using var xmlWriter = XmlWriter.Create(stringWriter, settings);
                xmlSerializer.Serialize(xmlWriter, value);
                return stringWriter.ToString();
            }
        }

        public static T XmlDeserialize<T>(this string serializedData)
        {
            var serializer = new XmlSerializer(typeof(T));
            var reader = new XmlTextReader(new StringReader(serializedData));
            // Without a resolver, external DTDs and entities are not fetched during
            // deserialization.
            reader.XmlResolver = null;
            return (T)serializer.Deserialize(reader);
        }

        public static T ConvertXmlDocument<T>(this XmlDocument value)
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(new StringReader(value.InnerXml));
        }

        public static XmlDocument LoadXmlString(this XmlDocument xmlDocument, string xml)
        {
            xmlDocument.LoadXml(xml);
            return xmlDocument;
        }

        public static T XmlToJsonToObject<T>(this XmlDocument xml)
        {
            try
            {
                // omitRootObject true drops the root element, so <Dev><Ip>1</Ip></Dev> becomes
                // {"Ip":"1"} and T must match the root's children.
                var json = JsonConvert.SerializeXmlNode(xml, Newtonsoft.Json.Formatting.None, true);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                // Any exception yields default(T), which is null for reference types.
                return default(T);
            }
        }

        public static XElement ElementOrCreate(this XElement parent, XName name)
        {
            var element = parent.Element(name);
            // A missing child is created empty and appended, so repeated calls reuse it.
            if (element == null)
            {
                element = new XElement(name);
                parent.Add(element);
            }
            return element;
        }

        public static T XmlStringToXmlDocumentToJsonToObject<T>(this string xml)
        {
            try
            {
                var xml1 = new XmlDocument();
                xml1.LoadXml(xml);
                var json = JsonConvert.SerializeXmlNode(xml1, Newtonsoft.Json.Formatting.None, true);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public static string PrettyPrintXml(this string xml)
        {
            try
            {
                // Reindents the text and drops any XML declaration; unparsable input comes back
                // unchanged.
                return XDocument.Parse(xml).ToString();
            }
            catch (Exception)
            {
                return xml;
            }
        }
    }
}
