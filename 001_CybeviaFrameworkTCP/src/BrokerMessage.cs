/*
 * Defines the message envelope serialized to and from JSON: an id that matches replies to
 * requests, a component and function that route it, and a payload left out when unset.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Cybevia.Framework.TCP
{
    public record BrokerMessage
    {
        public string RequestId { get; init; }
        public string Component { get; init; }
        public string Function { get; init; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public JsonElement Payload { get; init; }

        public BrokerMessage()
        {
            // Each new instance gets a fresh GUID; deserializing replaces it only when the JSON
            // carries a RequestId.
            RequestId = Guid.NewGuid().ToString();
            Component = string.Empty;
            Function = string.Empty;
        }

        public static BrokerMessage FromJson(string json) => JsonSerializer.Deserialize<BrokerMessage>(json)!;
        public string ToJson() => JsonSerializer.Serialize(this);
    }
}
