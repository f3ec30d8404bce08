/*
 * Turns an object into indented UTF-8 XML bytes and back, caching one XmlSerializer per type;
 * reading needs the same type the bytes were written from.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SolbeLor.Tools.FileManagement.Container
{
    /// <summary>
    /// Writes and reads parts as XML.
    /// </summary>
    internal static class ContentSerializer
    {
        /// <summary>
        /// Shared by callers on any thread; GetOrAdd keeps one serializer per type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers =
            new ConcurrentDictionary<Type, XmlSerializer>();

        internal static byte[] Serialize(object content)
        {
            using (var stream = new MemoryStream())
            {
                // UTF8Encoding(false) leaves out the byte order mark.
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                {
                    // The runtime type picks the serializer, so null content throws.
                    Get(content.GetType()).Serialize(writer, content);
                }

                // Read only after the writer is disposed, which flushes the XML into the stream.
                return stream.ToArray();
            }
        }

        internal static object Deserialize(Type type, byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return Get(type).Deserialize(stream);
            }
        }

        private static XmlSerializer Get(Type type) => Serializers.GetOrAdd(type, t => new XmlSerializer(t));
    }
}
