/*
 * Converts between objects and JSON text with DataContractJsonSerializer, using UTF-8 for input.
 * Every method catches all exceptions and returns null or default(T) instead, so callers such as
 * AuthorizeManager treat a failed read or write the same as missing data.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

namespace SuperSocialShare.Helper
{
    internal class JsonConverter
    {
        public static object GetObjectFromJsonString(string jsonstring, Type type)
        {
            try
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(type);
                using (var stream = new MemoryStream())
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(jsonstring);
                    stream.Write(buffer, 0, buffer.Length);
                    // Rewind after writing the bytes so ReadObject starts at the beginning; left
                    // at the end it would find no data, fail, and return null.
                    stream.Position = 0;
                    return json.ReadObject(stream);
                }
            }
            catch
            {
                return null;
            }
        }
        public static T GetObjectFromJsonString<T>(string jsonstring) where T : new()
        {
            try
            {
                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(T));

                using (var stream = new MemoryStream())
                {
                    byte[] buffer = Encoding.UTF8.GetBytes(jsonstring);
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Position = 0;
                    return (T)json.ReadObject(stream);
                }
            }
            catch
            {
                // For a class T this is null, matching the non-generic overload.
                return default(T);
            }
        }
        /// <summary>
        /// A null obj throws on GetType inside the try, so it also returns null.
        /// </summary>
        public static string GetJsonStringFromObject(object obj)
        {
            try
            {
                var json = new DataContractJsonSerializer(obj.GetType());
                using (var stream = new MemoryStream())
                {
                    json.WriteObject(stream, obj);
                    // Rewound so the reader returns everything the serializer wrote.
                    stream.Position = 0;
                    var reader = new StreamReader(stream);
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
