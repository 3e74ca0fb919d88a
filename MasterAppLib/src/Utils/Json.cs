using System.Text.Json;
using System.Text.Json.Serialization;

namespace MasterAppLib.Utils
{
    /// <summary>
    /// The JSON of the QR codes and SMS: enums by name (numbers are read too).
    /// </summary>
    public static class Json
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() }
        };

        public static string Serialize<T>(T value)
        {
            return JsonSerializer.Serialize(value, Options);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
