// Stand-in for JsonFx (JsonFx.Json), handed on to Newtonsoft.Json. Byte arrays are written as
// arrays of numbers, as JsonFx writes them, and empty members are left out.
using System;
using Newtonsoft.Json;

namespace JsonFx.Json
{
    public static class JsonReader
    {
        public static T Deserialize<T>(string value)
        {
            return JsonConvert.DeserializeObject<T>(value, JsonWriter.settings);
        }
    }

    public static class JsonWriter
    {
        class ByteArrayConverter : JsonConverter<byte[]>
        {
            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, byte[] value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                foreach (byte item in value)
                {
                    writer.WriteValue(item);
                }
                writer.WriteEndArray();
            }

            public override byte[] ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, byte[] existingValue, bool hasExistingValue, JsonSerializer serializer)
            {
                return serializer.Deserialize<int[]>(reader) is int[] values ? Array.ConvertAll(values, item => (byte)item) : null;
            }
        }

        internal static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new ByteArrayConverter() }
        };

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, settings);
        }
    }
}
