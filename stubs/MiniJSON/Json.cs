// Stand-in for the MiniJSON parser the game calls (ANMiniJSON): JSON text to Dictionary<string,object>, List<object>, long, double, string and bool.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ANMiniJSON
{
    public static class Json
    {
        /// <summary>The parsed value, or null when the text is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                return Plain(JToken.ReadFrom(reader));
            }
            catch (JsonException) { return null; }
        }

        static object Plain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                case JTokenType.Array: return t.Select(Plain).ToList();
                default: return ((JValue)t).Value;
            }
        }
    }
}
