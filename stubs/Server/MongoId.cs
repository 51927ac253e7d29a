// Stand-in for the game server's MongoId: a 24-hex-digit id, read and written in JSON as a string.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SPTarkov.Server.Core.Models.Common;

[JsonConverter(typeof(MongoIdConverter))]
public readonly record struct MongoId
{
    private readonly string? _value;

    public MongoId(string? value)
    {
        if (!string.IsNullOrEmpty(value) && (value.Length != 24 || !value.All(Uri.IsHexDigit)))
        {
            throw new ArgumentException($"'{value}' is not a 24-hex-digit id");
        }

        _value = string.IsNullOrEmpty(value) ? null : value.ToLowerInvariant();
    }

    public bool IsEmpty => _value is null;

    /// <summary>
    /// Ids here are the first 24 hex digits of a random Guid, while the game server's ids begin
    /// with a timestamp like MongoDB ObjectIds.
    /// </summary>
    public static MongoId Generate() => new(Guid.NewGuid().ToString("N")[..24]);

    public static implicit operator MongoId(string? value) => new(value);

    public override string ToString() => _value ?? "";
}

public class MongoIdConverter : JsonConverter<MongoId>
{
    public override MongoId Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => new(reader.GetString());

    public override void Write(Utf8JsonWriter writer, MongoId value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());

    public override MongoId ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => new(reader.GetString());

    public override void WriteAsPropertyName(Utf8JsonWriter writer, MongoId value, JsonSerializerOptions options) => writer.WritePropertyName(value.ToString());
}
