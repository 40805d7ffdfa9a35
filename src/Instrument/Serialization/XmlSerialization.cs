/*
 * Extension methods that wrap XmlSerializer, turning objects into XML fragments and XML text back
 * into objects.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Brimerel.MIP.Reader.AscentBase.Instrument.Serialization
{
    public static class XmlSerialization
    {
        /// <summary>
        /// Serializes with XmlSerializer, without the XML declaration, so the result can be
        /// spliced into another document.
        /// </summary>
        public static string SerializeObject(this object value)
        {
            var root = (XmlRootAttribute)Attribute.GetCustomAttribute(value.GetType(), typeof(XmlRootAttribute));
            var namespaces = new XmlSerializerNamespaces();
            // The root's namespace, or the empty namespace when the type has no XmlRoot, is
            // registered as the only, unprefixed namespace. This keeps XmlSerializer from adding
            // its own xsi and xsd declarations.
            namespaces.Add(string.Empty, root?.Namespace ?? string.Empty);
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                // Disposing the writer flushes its buffer, so the text is complete when it is read
                // afterwards.
                new XmlSerializer(value.GetType()).Serialize(writer, value, namespaces);
            }
            return text.ToString();
        }

        public static T FromXml<T>(this string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }
    }
}
