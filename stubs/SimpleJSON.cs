// Stand-in for the SimpleJSON library: JSON.Parse and a node's ["key"], Value and AsInt, handed on
// to System.Text.Json. A missing key gives an empty node.
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JsonElement? element;

        internal JSONNode(JsonElement? element) { this.element = element; }

        public JSONNode this[string key] =>
            new JSONNode(element is { ValueKind: JsonValueKind.Object } e && e.TryGetProperty(key, out var v) ? v : null);

        public string Value => element switch
        {
            null => "",
            { ValueKind: JsonValueKind.String } e => e.GetString(),
            { ValueKind: JsonValueKind.Null } => "",
            var e => e.Value.GetRawText()
        };

        public int AsInt => int.TryParse(Value, out var i) ? i : 0;
    }

    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonDocument.Parse(aJSON).RootElement);
    }
}
