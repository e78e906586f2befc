using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using SharedWebAPI.Models;

namespace SharedWebAPI.WebModels
{
    /// <summary>
    /// Lets the hub's JSON protocol read an <see cref="IRowUpdateRequest"/> (the hub takes arrays
    /// of them) as a <see cref="RowUpdateRequest"/>.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public class RowUpdateRequestConverter : JsonConverter<IRowUpdateRequest>
    {
        public override IRowUpdateRequest Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<RowUpdateRequest>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, IRowUpdateRequest value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, value as RowUpdateRequest ?? new RowUpdateRequest { ID = value?.ID, Start = value?.Start ?? default, End = value?.End ?? default }, options);
        }
    }
}
