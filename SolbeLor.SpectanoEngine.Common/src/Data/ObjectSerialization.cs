#region

using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

#endregion

namespace SolbeLor.SpectanoEngine.Common.Data
{
    /// <summary>
    ///   A Helper class for serializing and deserializing a .NET object.
    /// </summary>
    public static class ObjectSerialization
    {
        private static SerializationType defaultSerializationType = SerializationType.BinarySerialization;
        private static Formatting formatting = Formatting.Indented;

        private static char indentChar = '\t';
        private static int indentCount = 1;

        /// <summary>
        ///   Indicates the default serialization type.
        /// </summary>
        public static SerializationType DefaultSerializationType
        {
            get
            {
                return defaultSerializationType;
            }
            set
            {
                defaultSerializationType = value;
            }
        }

        /// <summary>
        ///   The formatting used in Xml serialization methods.
        /// </summary>
        public static Formatting XmlFormatting
        {
            get
            {
                return formatting;
            }
            set
            {
                formatting = value;
            }
        }

        /// <summary>
        ///   The char used to indent Xml serialized strings.
        /// </summary>
        public static char XmlIndentChar
        {
            get
            {
                return indentChar;
            }
            set
            {
                indentChar = value;
            }
        }

        /// <summary>
        ///   The count of indenting chars in Xml serialized strings.
        /// </summary>
        public static int XmlIndentCount
        {
            get
            {
                return indentCount;
            }
            set
            {
                indentCount = value;
            }
        }

        /// <summary>
        ///   Serializes an object to a byte array which you can store in any place (e.g. database).
        /// </summary>
        /// <param name = "objectToSerialize">The object to serialize.</param>
        /// <returns>The serialized data.</returns>
        public static byte[] Serialize(object objectToSerialize)
        {
            return Serialize(objectToSerialize, defaultSerializationType);
        }

        /// <summary>
        ///   Serializes an object to a byte array which you can store in any place (e.g. database).
        /// </summary>
        /// <param name = "objectToSerialize">The object to serialize.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserializa data.</param>
        /// <returns>The serialized data.</returns>
        public static byte[] Serialize(object objectToSerialize, SerializationType serializationType)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                if (serializationType == SerializationType.BinarySerialization)
                {
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.TypeFormat = System.Runtime.Serialization.Formatters.FormatterTypeStyle.TypesWhenNeeded;
                    bf.Serialize(ms, objectToSerialize);
                }
                else
                {
                    using (XmlTextWriter xw = new XmlTextWriter(ms, Encoding.UTF8))
                    {
                        xw.Formatting = XmlFormatting;
                        xw.IndentChar = XmlIndentChar;
                        xw.Indentation = XmlIndentCount;

                        switch (serializationType)
                        {
                            case SerializationType.NetDataContractSerialization:
                                NetDataContractSerializer netSerializer = new NetDataContractSerializer();
                                netSerializer.WriteObject(xw, objectToSerialize);
                                break;

                            case SerializationType.DataContractSerialization:
                                DataContractSerializer contractSerializer = new DataContractSerializer(objectToSerialize.GetType(), null, int.MaxValue, false, true, null);
                                contractSerializer.WriteObject(xw, objectToSerialize);
                                break;

                            case SerializationType.XmlSerialization:
                                XmlSerializer xs = new XmlSerializer(objectToSerialize.GetType());
                                xs.Serialize(xw, objectToSerialize);
                                break;
                        }
                    }
                }

                byte[] outputData = ms.ToArray();
                ms.Close();
                return outputData;
            }
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "serializedData">A byte array containing the serialized data.</param>
        /// <returns>The deserialized data.</returns>
        public static T DeSerialize<T>(byte[] serializedData)
        {
            return DeSerialize<T>(serializedData, null);
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "serializedData">A byte array containing the serialized data.</param>
        /// <param name="binder">The binder used to find a typeMap to the serialized data</param>
        /// <returns>The deserialized data.</returns>
        public static T DeSerialize<T>(byte[] serializedData, SerializationBinder binder)
        {
            SerializationType serializationType;
            T data;
            DeSerialize(serializedData, out data, out serializationType, binder);
            return data;
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "serializedData">A byte array containing the serialized data.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserialize data.</param>
        public static T DeSerialize<T>(byte[] serializedData, SerializationType serializationType)
        {
            return DeSerialize<T>(serializedData, serializationType, null);
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "serializedData">A byte array containing the serialized data.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserialize data.</param>
        /// <param name="binder">The binder used to find a typeMap to the serialized data</param>
        public static T DeSerialize<T>(byte[] serializedData, SerializationType serializationType, SerializationBinder binder)
        {
            return DeSerialize<T>(new MemoryStream(serializedData), serializationType, binder);
        }
        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "inputStrean">A stream containing the serialized data.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserialize data.</param>
        /// <param name="binder">The binder used to find a typeMap to the serialized data. Without one,
        /// only this product's own types and plain framework data are bound.</param>
        public static T DeSerialize<T>(Stream inputStrean, SerializationType serializationType, SerializationBinder binder)
        {
            T deserializedObject = default(T);

            switch (serializationType)
            {
                case SerializationType.BinarySerialization:
                    BinaryFormatter bf = new BinaryFormatter();
                    bf.Binder = binder ?? new OwnTypesBinder();
                    deserializedObject = (T)bf.Deserialize(inputStrean);
                    break;
                case SerializationType.NetDataContractSerialization:
                    NetDataContractSerializer netSerializer = new NetDataContractSerializer();
                    netSerializer.Binder = binder ?? new OwnTypesBinder();
                    deserializedObject = (T)netSerializer.ReadObject(inputStrean);
                    break;
                case SerializationType.DataContractSerialization:
                    DataContractSerializer contractSerializer = new DataContractSerializer(typeof(T));
                    deserializedObject = (T)contractSerializer.ReadObject(inputStrean);
                    break;
                case SerializationType.XmlSerialization:
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    deserializedObject = (T)xs.Deserialize(inputStrean);
                    break;
            }

            return deserializedObject;
        }
        public static void DeSerialize<T>(byte[] serializedData, out T unserializedData, out SerializationType serializationType, SerializationBinder binder)
        {
            try
            {
                serializationType = defaultSerializationType;
                unserializedData = DeSerialize<T>(serializedData, defaultSerializationType, binder);
            }
            catch
            {
                foreach (SerializationType t in Enum.GetValues(typeof(SerializationType)))
                    if (t != defaultSerializationType)
                        try
                        {
                            serializationType = t;
                            unserializedData = DeSerialize<T>(serializedData, t, binder);
                            return;
                        }
                        catch (SerializationException)
                        {
                        }
                        catch (InvalidOperationException) { }

                throw new SerializationException();
            }
        }


        public static string ToString(object objectToSerialize, SerializationType serializationType)
        {
            if (serializationType == SerializationType.BinarySerialization)
                return ToBase64String(objectToSerialize);
            else
                return ToXmlString(objectToSerialize, serializationType);
        }
        /// <summary>
        ///   Serializes an object into a Base64 string, using Binary serialization.
        /// </summary>
        /// <param name = "objectToSerialize">The object to serialize.</param>
        /// <returns>Serialized object as a Base64 string.</returns>
        public static string ToBase64String(object objectToSerialize)
        {
            return ToBase64String(objectToSerialize, Base64FormattingOptions.None);
        }

        /// <summary>
        ///   Serializes an object into a Base64 string, using Binary serialization.
        /// </summary>
        /// <param name = "objectToSerialize">The object to serialize.</param>
        /// <param name = "options">Whether to insert line breaks after every 76 characters of the output or not.</param>
        /// <returns>Serialized object as a Base64 string.</returns>
        public static string ToBase64String(object objectToSerialize, Base64FormattingOptions options)
        {
            return ToBase64String(objectToSerialize, SerializationType.BinarySerialization, options);
        }

        /// <summary>
        ///   Serializes an object into a Base64 string, using specified serialization type.
        /// </summary>
        /// <param name = "objectToSerialize">The object to serialize.</param>
        /// <param name = "options">Whether to insert line breaks after every 76 characters of the output or not.</param>
        /// <param name = "serializationType">A byte indicating the type of desired serialization.</param>
        /// <returns>Serialized object as a Base64 string.</returns>
        public static string ToBase64String(object objectToSerialize, SerializationType serializationType, Base64FormattingOptions options)
        {
            return Convert.ToBase64String(Serialize(objectToSerialize, serializationType), options);
        }

        /// <summary>
        ///   Serializes an object into an Xml string, using Xml serialization.
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <returns>Serialized object as an Xml string.</returns>
        public static string ToXmlString(object objectToSerialize)
        {
            return ToXmlString(objectToSerialize, SerializationType.XmlSerialization);
        }

        /// <summary>
        ///   Serializes an object into an Xml string, using specified serialization type.
        /// </summary>
        /// <param name="objectToSerialize">The object to serialize.</param>
        /// <param name="serializationType">A byte indicating the type of desired serialization.</param>
        /// <returns>Serialized object as an Xml string.</returns>
        public static string ToXmlString(object objectToSerialize, SerializationType serializationType)
        {
            return new StreamReader(new MemoryStream(Serialize(objectToSerialize, serializationType))).ReadToEnd();
        }

        /// <summary>
        ///   Serializes an object and saves it to a file.
        /// </summary>
        /// <param name = "fileName">Name of the file to save serialized data to.</param>
        /// <param name = "objectToSerialize">The object to serialize.</param>
        public static void ToFile(string fileName, object objectToSerialize)
        {
            ToFile(fileName, objectToSerialize, defaultSerializationType);
        }


        /// <summary>
        ///   Serializes an object and saves it to a file.
        /// </summary>
        /// <param name = "fileName">Name of the file to save serialized data to.</param>
        /// <param name = "objectToSerialize">The object to serialize.</param>
        /// <param name = "serializationType">A byte indicating the type of desired serialization.</param>
        public static void ToFile(string fileName, object objectToSerialize, SerializationType serializationType)
        {
            File.WriteAllBytes(fileName, Serialize(objectToSerialize, serializationType));
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "fileName">Name of the file to deserialize data from.</param>
        /// <param name = "unserializedData">Object to return it's value.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserialize data.</param>
        public static void FromFile<T>(string fileName, out T unserializedData, out SerializationType serializationType)
        {
            DeSerialize(File.ReadAllBytes(fileName), out unserializedData, out serializationType, null);
        }
        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "fileName">Name of the file to deserialize data from.</param>
        /// <param name = "unserializedData">Object to return it's value.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserialize data.</param>
        /// <param name="binder">The binder used to find a typeMap to the serialized data</param>
        public static void FromFile<T>(string fileName, out T unserializedData, out SerializationType serializationType, SerializationBinder binder)
        {
            DeSerialize(File.ReadAllBytes(fileName), out unserializedData, out serializationType, binder);
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "fileName">Name of the file to deserialize data from.</param>
        /// <returns>Deserialized unserialized data.</returns>
        public static T FromFile<T>(string fileName)
        {
            return DeSerialize<T>(File.ReadAllBytes(fileName));
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name="T">Type of data to return.</typeparam>
        /// <param name="fileName">Name of the file to deserialize data from.</param>
        /// <param name="binder">The binder used to find a typeMap to the serialized data</param>
        /// <returns>Deserialized unserialized data.</returns>
        public static T FromFile<T>(string fileName, SerializationBinder binder)
        {
            return DeSerialize<T>(File.ReadAllBytes(fileName), binder);
        }


        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "fileName">Name of the file to deserialize data from.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserialize data.</param>
        /// <returns>Deserialized unserialized data.</returns>
        public static T FromFile<T>(string fileName, SerializationType serializationType)
        {
            return FromFile<T>(fileName, serializationType, null);
        }

        /// <summary>
        ///   Deserializes data into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        /// <param name = "fileName">Name of the file to deserialize data from.</param>
        /// <param name = "serializationType">A byte indicating the serialization type that can be used to deserialize data.</param>
        /// <returns>Deserialized unserialized data.</returns>
        public static T FromFile<T>(string fileName, SerializationType serializationType, SerializationBinder binder)
        {
            T x;
            using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                x = DeSerialize<T>(fileStream, serializationType, binder);
                fileStream.Close();
            }
            return x;
        }

        /// <summary>
        ///   Deserializes data encoded as a Base64 string into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        public static T FromBase64String<T>(string base64String)
        {
            return DeSerialize<T>(Convert.FromBase64String(base64String));
        }

        /// <summary>
        ///   Deserializes data encoded as an Xml string into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        public static T FromXmlString<T>(string xmlString)
        {
            return FromXmlString<T>(xmlString, SerializationType.XmlSerialization);
        }

        /// <summary>
        ///   Deserializes data encoded as an Xml string into an object of specified type.
        /// </summary>
        /// <typeparam name = "T">Type of data to return.</typeparam>
        public static T FromXmlString<T>(string xmlString, SerializationType serializationType)
        {
            MemoryStream stream = new MemoryStream();
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.LoadXml(xmlString);

            document.GetNamespaceOfPrefix("xmlns");
            document.Save(stream);
            stream.Position = 0;

            return DeSerialize<T>(stream, serializationType, null);
        }

        /// <summary>
        ///   Binds the types that data without a binder of its own may name: this product's own types,
        ///   and primitives, strings, dates, enumerations, arrays, nullables and generic collections
        ///   of these. Any other type is refused, so the data cannot create it.
        /// </summary>
        private sealed class OwnTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("The type " + typeName + " may not be deserialized.");
                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                string assemblyName = type.Assembly.GetName().Name;
                if (assemblyName.StartsWith("SolbeLor.") || assemblyName.StartsWith("SpectanoAnalyzerSuite"))
                    return true;
                if (type.IsGenericType)
                    return (type.Namespace == "System.Collections.Generic" || type.GetGenericTypeDefinition() == typeof(Nullable<>))
                           && type.GetGenericArguments().All(IsAllowed);
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                       || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid);
            }
        }

        /// <summary>
        ///   Serialization types supported.
        /// </summary>
        public enum SerializationType
        {
            /// <summary>
            ///   Indicates Binary serialization using BinaryFormatter.
            /// </summary>
            BinarySerialization,

            /// <summary>
            ///   Indicates serialization using NetDataContractSerializer.
            /// </summary>
            NetDataContractSerialization,

            /// <summary>
            ///   Indicates serialization using DataContractSerializer.
            /// </summary>
            DataContractSerialization,

            /// <summary>
            ///   Indicates Xml serialization using XmlSerializer.
            /// </summary>
            XmlSerialization
        }
    }
}
