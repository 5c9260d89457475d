using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Netrunner.Protocol
{
    /// <summary>
    /// Messages travel as one line of JSON each. A request or response is written as a plain object,
    /// so the reader turns it back into the class its Type names.
    /// </summary>
    public static class ProtocolJson
    {
        private static readonly JsonSerializerSettings mSettings = new JsonSerializerSettings
        {
            Converters = { new VersionConverter() }
        };

        public static string Write(object message)
        {
            return JsonConvert.SerializeObject(message, mSettings);
        }

        public static ServerToClientMessage ReadServerMessage(string text)
        {
            var msg = JsonConvert.DeserializeObject<ServerToClientMessage>(text, mSettings);
            if (msg.Request != null)
            {
                msg.Request.Request = ReadAs(msg.Request.Request, msg.Request.Type);
            }
            return msg;
        }

        public static ClientToServerMessage ReadClientMessage(string text)
        {
            var msg = JsonConvert.DeserializeObject<ClientToServerMessage>(text, mSettings);
            if (msg.Response != null)
            {
                msg.Response.Response = ReadAs(msg.Response.Response, msg.Response.Type);
            }
            return msg;
        }

        /// <summary>
        /// Throws for a Type that names no class in Netrunner.Protocol.
        /// </summary>
        private static object ReadAs(object value, string typeName)
        {
            Type type = typeof(DecisionResponse).Assembly.GetType("Netrunner.Protocol." + typeName, true);
            return ((JObject)value).ToObject(type, JsonSerializer.Create(mSettings));
        }
    }
}
