/*
 * Serialization helpers: JSON through DataContractJsonSerializer with one serializer cached per
 * type, binary reads through one shared BinaryFormatter, and a routine that quotes and escapes a
 * string for JavaScript. The static constructor builds these and attaches ClassBinder to the
 * formatter, so binary reads resolve types by type name alone.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Json;
using System.Text;
using UnityEngine;

namespace Pellabex.Parzival.Reflection
{
    internal sealed class ClassBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The assembly name is ignored. Type.GetType with an unqualified name searches only
            // the executing assembly and mscorlib, and returns null when nothing matches.
            return Type.GetType(typeName);
        }
    }

    public static class SerializationUtils
    {
        /// <summary>
        /// Filled lazily by GetDataContractJsonSerializer, one serializer per type.
        /// </summary>
        private static readonly Dictionary<Type, DataContractJsonSerializer> dataContractJsonSerializerMap;
        
        private static readonly BinaryFormatter binaryFormatter;
        private static readonly ClassBinder classBinder;

        static SerializationUtils()
        {
            dataContractJsonSerializerMap = new Dictionary<Type, DataContractJsonSerializer>();
            binaryFormatter = new BinaryFormatter();
            classBinder = new ClassBinder();
            
            binaryFormatter.Binder = classBinder;
        }
        
        public static DataContractJsonSerializer GetDataContractJsonSerializer(Type type)
        {
            // make sure we've got the serializer
            if(!dataContractJsonSerializerMap.ContainsKey(type))
            {
                var serializer = new DataContractJsonSerializer(type);
                dataContractJsonSerializerMap[type] = serializer;
            }

            return dataContractJsonSerializerMap[type];
        }

        public static string SerializeJson(object data)
        {
            // data must be non-null, because GetType is called on it. Its runtime type, not a
            // declared base type, picks the serializer.
            var serializer = GetDataContractJsonSerializer(data.GetType());
            
            var memoryStream = new MemoryStream();
            serializer.WriteObject(memoryStream, data);
            
            // Rewinds after writing; without this, ReadToEnd starts at the end and returns an
            // empty string.
            memoryStream.Position = 0;
            var sr = new StreamReader(memoryStream);
            return sr.ReadToEnd();
        }

        public static object DeserializeJson(Type type, string jsonData, Encoding encoding)
        {
            var serializer = GetDataContractJsonSerializer(type);
            // The string is turned into bytes with the given encoding before the serializer reads
            // them.
            var memoryStream = new MemoryStream(encoding.GetBytes(jsonData));
            return serializer.ReadObject(memoryStream);
        }

        public static T DeserializeObject<T>(Stream stream)
        {
            try
            {
                // A failed cast to T is caught by the same handler as formatter errors.
                return (T) binaryFormatter.Deserialize(stream);
            }
            catch (Exception e)
            {
                // Failures become default(T), which is null for reference types, so callers cannot
                // tell a failed read from a stored null.
                Debug.LogWarning(string.Format("[SerializationUtils.DeserializeObject exception {0}", e.Message));
                return default(T);
            }
        }
        
        /// <summary>
        /// Encodes an string to a JavaScript-compatible string.
        /// </summary>
        public static string EncodeJsString(string s)
        {
            var sb = new StringBuilder();
            // The result includes its surrounding double quotes.
            sb.Append("\"");
            foreach (var c in s)
            {
                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    case '\\':
                        sb.Append("\\\\");
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    default:
                        int i = c;
                        if (i < 32 || i > 127)
                        {
                            sb.AppendFormat("\\u{0:X04}", i);
                        }
                        else
                        {
                            sb.Append(c);
                        }

                        break;
                }
            }

            sb.Append("\"");
            
            return sb.ToString();
        }

    }
}
