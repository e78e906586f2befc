using System;
using Newtonsoft.Json;

namespace DataCollection
{
    /// <summary>
    /// Reads a property declared as an interface (a trace event's args) as the concrete
    /// <typeparamref name="T"/>, and writes it as itself.
    /// </summary>
    public class TraceEventConverter<T> : JsonConverter where T : class
    {
        public override bool CanConvert(Type objectType) => objectType.IsAssignableFrom(typeof(T));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                serializer.Serialize(writer, value, value.GetType());
        }
    }
}
