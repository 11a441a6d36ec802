// Stands in for the fastJSON library (class fastJSON.JSON), which no package registry serves.
// Written from the calls in src/: only the members they use, with the result shapes they rely on.
// Newtonsoft.Json reads and writes the JSON text.
//
// Type markers: ToJSON(obj, true) writes "$type" with the type's full name (no assembly) on the root
// object and on every object whose runtime type differs from the declared type of its slot (e.g. the
// elements of a List<object>); a collection in such a slot is written {"$type": ..., "$values": [...]}.
// Every ToObject resolves a "$type" name over the assemblies loaded in the AppDomain (an assembly-qualified
// name is accepted too). ToObject(string) finds the marker anywhere in its object; ToObject(string, Type)
// and ToObject<T> honour it where it comes first, as ToJSON writes it.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace fastJSON
{
    public class JSON
    {
        public static readonly JSON Instance = new JSON();

        /// <summary>Used by ToJSON(obj, extensions): false leaves out members whose value is null.</summary>
        public bool SerializeNullValues = true;

        /// <summary>Read by the sync code and handed back to ToJSON; its payloads hold no Guid, so it changes nothing.</summary>
        public bool UseFastGuid = false;

        /// <summary>Read by the sync code and handed back to ToJSON; its payloads hold no DataSet, so it changes nothing.</summary>
        public bool UseOptimizedDatasetSchema = false;

        private static readonly TypeNameBinder binder = new TypeNameBinder();

        /// <summary>
        /// Untyped parse: object -> Dictionary&lt;string, object&gt;, array -> ArrayList,
        /// number -> its text as written, string -> string, true/false -> bool, null -> null.
        /// </summary>
        public object Parse(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                int[] lineStarts = LineStarts(json);

                Next(reader);
                object value = ReadValue(reader, json, lineStarts);

                if (reader.Read())
                {
                    throw new JsonReaderException("Unexpected content after the JSON value: " + reader.TokenType);
                }

                return value;
            }
        }

        /// <summary>Object of the type named by the root "$type" marker.</summary>
        public object ToObject(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                object value = CreateSerializer(MetadataPropertyHandling.ReadAhead).Deserialize(reader, typeof(object));

                if (value is JToken)
                {
                    throw new JsonSerializationException("The JSON names no \"$type\" at its root.");
                }

                return value;
            }
        }

        /// <summary>A root object gives one instance of type; a root array gives an ArrayList of them.</summary>
        public object ToObject(string json, Type type)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                JsonSerializer serializer = CreateSerializer(MetadataPropertyHandling.Default);

                if (!reader.Read())
                {
                    throw new JsonReaderException("No JSON value.");
                }

                if (reader.TokenType != JsonToken.StartArray)
                {
                    return serializer.Deserialize(reader, type);
                }

                ArrayList list = new ArrayList();

                while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                {
                    list.Add(serializer.Deserialize(reader, type));
                }

                if (reader.TokenType != JsonToken.EndArray)
                {
                    throw new JsonReaderException("Unterminated JSON array.");
                }

                return list;
            }
        }

        public T ToObject<T>(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                return CreateSerializer(MetadataPropertyHandling.Default).Deserialize<T>(reader);
            }
        }

        public string ToJSON(object obj, bool enableSerializerExtensions)
        {
            return ToJSON(obj, enableSerializerExtensions, UseFastGuid, UseOptimizedDatasetSchema, SerializeNullValues);
        }

        /// <summary>
        /// Public fields and properties by name; numbers in invariant culture.
        /// enableSerializerExtensions writes the "$type" markers described at the top of this file;
        /// useFastGuid and useOptimizedDatasetSchema change nothing (see the fields).
        /// </summary>
        public string ToJSON(object obj, bool enableSerializerExtensions, bool useFastGuid, bool useOptimizedDatasetSchema, bool serializeNullValues)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = serializeNullValues ? NullValueHandling.Include : NullValueHandling.Ignore;
            settings.TypeNameHandling = enableSerializerExtensions ? TypeNameHandling.Auto : TypeNameHandling.None;
            settings.SerializationBinder = binder;

            // declared type object: with the extensions the root carries its "$type" too
            return JsonConvert.SerializeObject(obj, typeof(object), settings);
        }

        // ReadAhead finds a "$type" anywhere in its object, but reads numbers before knowing the member type;
        // Default (a "$type" must come first, as ToJSON writes it) hands a number to a string member as written.
        private static JsonSerializer CreateSerializer(MetadataPropertyHandling metadataHandling)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.DateParseHandling = DateParseHandling.None;
            settings.TypeNameHandling = TypeNameHandling.Auto;
            settings.MetadataPropertyHandling = metadataHandling;
            settings.SerializationBinder = binder;
            return JsonSerializer.Create(settings);
        }

        private static void Next(JsonTextReader reader)
        {
            if (!reader.Read())
            {
                throw new JsonReaderException("Unexpected end of JSON.");
            }
        }

        // The value at the reader's current token (read on to its last token).
        private static object ReadValue(JsonTextReader reader, string json, int[] lineStarts)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    Dictionary<string, object> dictionary = new Dictionary<string, object>();

                    for (Next(reader); reader.TokenType != JsonToken.EndObject; Next(reader))
                    {
                        string name = (string)reader.Value;
                        Next(reader);
                        dictionary[name] = ReadValue(reader, json, lineStarts);
                    }

                    return dictionary;

                case JsonToken.StartArray:
                    ArrayList array = new ArrayList();

                    for (Next(reader); reader.TokenType != JsonToken.EndArray; Next(reader))
                    {
                        array.Add(ReadValue(reader, json, lineStarts));
                    }

                    return array;

                case JsonToken.Integer:
                case JsonToken.Float:
                    return NumberText(reader, json, lineStarts);

                default:
                    // string, bool, null
                    return reader.Value;
            }
        }

        // The number as written: the reader stands just after it (line and column), and it ends there.
        private static string NumberText(JsonTextReader reader, string json, int[] lineStarts)
        {
            int end = lineStarts[reader.LineNumber - 1] + reader.LinePosition;
            int start = end;

            while (start > 0 && "0123456789+-.eE".IndexOf(json[start - 1]) >= 0)
            {
                start--;
            }

            if (start == end)
            {
                return Convert.ToString(reader.Value, CultureInfo.InvariantCulture);
            }

            return json.Substring(start, end - start);
        }

        // Offsets where the reader's lines start; like the reader, "\r\n", "\r" and "\n" each end a line.
        private static int[] LineStarts(string json)
        {
            List<int> starts = new List<int>();
            starts.Add(0);

            for (int i = 0; i < json.Length; i++)
            {
                if (json[i] == '\r' && i + 1 < json.Length && json[i + 1] == '\n')
                {
                    i++;
                }

                if (json[i] == '\r' || json[i] == '\n')
                {
                    starts.Add(i + 1);
                }
            }

            return starts.ToArray();
        }

        // "$type" names: written as the full name; read by searching the loaded assemblies.
        private class TypeNameBinder : ISerializationBinder
        {
            private readonly ConcurrentDictionary<string, Type> found = new ConcurrentDictionary<string, Type>();

            public void BindToName(Type serializedType, out string assemblyName, out string typeName)
            {
                assemblyName = null;
                typeName = serializedType.FullName;
            }

            public Type BindToType(string assemblyName, string typeName)
            {
                string key = assemblyName == null ? typeName : typeName + ", " + assemblyName;
                Type type;

                if (found.TryGetValue(key, out type))
                {
                    return type;
                }

                if (assemblyName != null)
                {
                    type = Type.GetType(key, false);
                }

                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (type != null)
                    {
                        break;
                    }

                    type = assembly.GetType(typeName, false);
                }

                if (type == null)
                {
                    throw new JsonSerializationException("Unknown \"$type\": " + key);
                }

                found[key] = type;
                return type;
            }
        }
    }
}
