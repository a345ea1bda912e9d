/*
 * Extension helpers for LINQ to XML: name lookups over all descendants or only direct children,
 * text getters that can throw instead of returning null, and conversions between strings,
 * XmlDocument and XDocument. A plain string name matches only elements without a namespace unless
 * written as {namespace}local. The throwing helpers build their text from caller-info attributes,
 * naming the calling member and argument expressions. Every conversion wraps failures in
 * XmlException.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace welreTix.netcore.Data.Transformers
{
    public static class XDocumentExtensions
    {
        /// <summary>
        /// Walks descendants in document order and returns on the first name match; the root
        /// element counts, since it is a descendant of the document.
        /// </summary>
        public static bool CheckDescendant(this XDocument xDocument, string searchTerm)
        {
            foreach (var desc in xDocument.Descendants())
            {
                if (desc.Name == searchTerm)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only nodes below the element are searched; the element itself is never compared.
        /// </summary>
        public static bool CheckDescendant(this XElement xElement, string searchTerm)
        {
            foreach (var desc in xElement.Descendants())
            {
                if (desc.Name == searchTerm)
                    return true;
            }
            return false;
        }

        public static bool CheckDescendantValue(this XDocument xDocument, string descendantName, string value)
        {
            foreach (var desc in xDocument.Descendants())
            {
                // Value joins the text of the element and everything inside it before trimming, so
                // for <a><b> 5 </b></a> both a and b match "5"; the search value is not trimmed.
                if (desc.Name == descendantName && desc.Value.Trim() == value)
                    return true;
            }
            return false;
        }

        public static bool CheckDescendantValue(this XElement xElement, string descendantName, string value)
        {
            foreach (var desc in xElement.Descendants())
            {
                if (desc.Name == descendantName && desc.Value.Trim() == value)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first match in document order; on a miss it returns null unless
        /// throwOnDefault is set.
        /// </summary>
        public static XElement GetDescendant(this XDocument xDocument, string descendantName, bool throwOnDefault = false,
            [CallerMemberName] string memberName = "", [CallerArgumentExpression(nameof(xDocument))] string xDocumentExpression = "", [CallerArgumentExpression(nameof(descendantName))] string descendantNameExpression = "")
        {
            foreach (var desc in xDocument.Descendants())
            {
                if (desc.Name == descendantName)
                    return desc;
            }

            if (!throwOnDefault)
                return null;

            // This single-string constructor takes the text as the parameter name, so it appears
            // in Message after the standard null-value text; doc.GetDescendant("Port", true)
            // called from Load gives Load : doc : no value with 'Port' found for "Port".
            throw new ArgumentNullException($"{memberName} : {xDocumentExpression} : no value with '{descendantName}' found for {descendantNameExpression}");
        }

        public static XElement GetDescendant(this XElement xElement, string descendantName, bool throwOnDefault = false, 
            [CallerMemberName] string memberName = "", [CallerArgumentExpression(nameof(xElement))] string xElementExpression = "", [CallerArgumentExpression(nameof(descendantName))] string descendantNameExpression = "")
        {
            // Same search as the document overload, but the element itself is excluded.
            var value = xElement.Descendants().Where(x => x.Name == descendantName).FirstOrDefault();

            if (throwOnDefault && value == null)
                throw new ArgumentNullException($"{memberName} : {xElementExpression} : no value with '{descendantName}' found for {descendantNameExpression}");

            return value;
        }

        public static IEnumerable<XElement> GetDescendants(this XDocument xDocument, string descendantName)
        {
            // Deferred query: filtering runs on each enumeration, so later tree changes are
            // reflected.
            return xDocument.Descendants().Where(x => x.Name == descendantName);
        }

        public static IEnumerable<XElement> GetDescendants(this XElement xElement, string descendantName)
        {
            return xElement.Descendants().Where(x => x.Name == descendantName);
        }

        public static XElement GetXElement(this XElement xElement, string name, bool throwOnDefault = false,
            [CallerMemberName] string memberName = "", [CallerArgumentExpression(nameof(xElement))] string parameterName = "", [CallerArgumentExpression(nameof(name))] string valueNameExpression = "")
        {
            // Looks only at direct children, unlike GetDescendant, and takes the first with that
            // name.
            var value = xElement.Elements(name).FirstOrDefault();
            if (throwOnDefault && value == null)
                throw new ArgumentNullException($"{memberName} : {parameterName} : no value found for {valueNameExpression}");

            return value;
        }

        public static string GetElementValue(this XElement xElement, string valueName, bool throwOnDefault = false,
            [CallerMemberName] string memberName = "", [CallerArgumentExpression(nameof(xElement))] string parameterName = "", [CallerArgumentExpression(nameof(valueName))] string valueNameExpression = "")
        {
            // The ?. turns a missing child into a null value before the check.
            var value = xElement.Element(valueName)?.Value;
            if (throwOnDefault && value.IsNullOrEmpty())
                throw new ArgumentNullException($"{memberName} : {parameterName} : no value found for {valueNameExpression}");

            return value;
        }

        public static string GetXElementValue(this XElement xElement, string valueName, bool throwOnDefault = false,
            [CallerMemberName] string memberName = "", [CallerArgumentExpression(nameof(xElement))] string parameterName = "", [CallerArgumentExpression(nameof(valueName))] string valueNameExpression = "")
        {
            // Only a missing child throws; a present but empty child such as <Port/> returns an
            // empty string.
            var value = xElement.Elements(valueName).FirstOrDefault();
            if (value != null)
                return value.Value;

            if (throwOnDefault)
                throw new ArgumentNullException($"{memberName} : {parameterName} : no value found for {valueNameExpression}");

            return null;
        }

        public static string GetXPathElementValue(this XNode xNode, string expression, [CallerMemberName] string memberName = "", [CallerArgumentExpression(nameof(xNode))] string parameterName = "", [CallerArgumentExpression(nameof(expression))] string expressionExpression = "")
        {
            // The expression is evaluated relative to this node and the first selected element's
            // text is used; no flag turns the check off.
            var value = xNode.XPathSelectElement(expression)?.Value;
            if (value.IsNullOrEmpty())
                throw new ArgumentNullException($"{memberName} : {parameterName} : no value found for expression {expressionExpression} ");

            return value;
        }

        public static XDocument LoadXDocument(this string xmlString)
        {
            try
            {
                var result = ToXDocument(xmlString.LoadXmlDocument());

                return result;
            }
            catch (Exception e)
            {
                // LoadXmlDocument already wraps parse errors, so they are wrapped twice and the
                // parser's exception sits at InnerException.InnerException.
                throw new XmlException($"Failed to load XDocument", e);
            }
        }

        public static XmlDocument LoadXmlDocument(this string xmlString)
        {
            try
            {
                var result = new XmlDocument();
                result.LoadXml(xmlString);
                return result;
            }
            catch (Exception e)
            {
                throw new XmlException($"Failed to load XmlDocument", e);
            }
        }

        public static XDocument ToXDocument(this XmlDocument xmlDocument)
        {
            try
            {
                using var xmlReader = new XmlNodeReader(xmlDocument);
                // MoveToContent skips the declaration, comments and processing instructions ahead
                // of the root, so the XDocument starts at the root element without them.
                xmlReader.MoveToContent();
                return XDocument.Load(xmlReader);
            }
            catch (Exception e)
            {
                throw new XmlException($"Failed to transform XmlDocument to XDocument", e);
            }
        }

        public static XmlDocument ToXmlDocument(this XDocument xDocument)
        {
            try
            {
                var xmlDocument = new XmlDocument();
                using (var xmlReader = xDocument.CreateReader())
                {
                    xmlDocument.Load(xmlReader);
                }
                return xmlDocument;
            }
            catch (Exception e)
            {
                throw new XmlException($"Failed to transform XDocument to XmlDocument", e);
            }
        }
    }
}
