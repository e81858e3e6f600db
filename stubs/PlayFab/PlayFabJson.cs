// Stands in for the PlayFab server and SDK: PlayFab.Json (the SDK's SimpleJson DOM), handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlayFab.Json
{
    /// <summary>A JSON object: values are JsonObject, JsonArray, string, long, double, bool or null. ToString prints JSON.</summary>
    public class JsonObject : Dictionary<string, object>
    {
        public override string ToString() { return PlayFabSimpleJson.SerializeObject(this); }
    }

    /// <summary>A JSON array with the same value kinds as JsonObject. ToString prints JSON.</summary>
    public class JsonArray : List<object>
    {
        public override string ToString() { return PlayFabSimpleJson.SerializeObject(this); }
    }

    public static class PlayFabSimpleJson
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            Converters = { new DomConverter() },
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static object DeserializeObject(string json)
        {
            return FromToken(Parse(json));
        }

        public static T DeserializeObject<T>(string json)
        {
            return (T)DeserializeObject(json, typeof(T));
        }

        public static object DeserializeObject(string json, Type type)
        {
            if (type == typeof(object) || type == typeof(JsonObject) || type == typeof(JsonArray))
            {
                return DeserializeObject(json);
            }
            return JsonConvert.DeserializeObject(json, type, settings);
        }

        public static string SerializeObject(object json)
        {
            return JsonConvert.SerializeObject(json, Formatting.None, settings);
        }

        /// <summary>Parses JSON text to a JToken, keeping date-like strings as strings.</summary>
        public static JToken Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JToken.ReadFrom(reader);
            }
        }

        /// <summary>Converts a Newtonsoft token to the DOM (JsonObject/JsonArray/string/long/double/bool/null).</summary>
        public static object FromToken(JToken token)
        {
            if (token == null) return null;
            switch (token.Type)
            {
                case JTokenType.Object:
                    var o = new JsonObject();
                    foreach (var p in (JObject)token) o[p.Key] = FromToken(p.Value);
                    return o;
                case JTokenType.Array:
                    var a = new JsonArray();
                    foreach (var v in (JArray)token) a.Add(FromToken(v));
                    return a;
                case JTokenType.Integer: return Convert.ToInt64(((JValue)token).Value);
                case JTokenType.Float: return Convert.ToDouble(((JValue)token).Value);
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return token.ToString();
            }
        }

        class DomConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return objectType == typeof(JsonObject) || objectType == typeof(JsonArray); }
            public override bool CanWrite { get { return false; } }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var v = FromToken(JToken.ReadFrom(reader));
                return objectType.IsInstanceOfType(v) ? v : null;
            }
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { throw new NotSupportedException(); }
        }
    }
}
