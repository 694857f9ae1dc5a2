/*
 * Plugs Newtonsoft.Json into RestSharp as its request serializer and response deserializer, so
 * models bind through their JsonProperty names.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Deserializers;
using RestSharp.Serialization;
using RestSharp.Serializers;

namespace VelnoRa.Common.Account
{
    public class JsonNetSerializer : IRestSerializer, ISerializer, IDeserializer
    {
        public string[] SupportedContentTypes { get; } =
        {
            "application/json", "text/json", "text/x-json", "text/javascript", "*+json"
        };

        public string ContentType { get; set; } = "application/json";

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Reads the raw response Content as JSON, whatever the response's content type.
        /// </summary>
        public T Deserialize<T>(IRestResponse response)
        {
            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        public DataFormat DataFormat { get; }

        /// <summary>
        /// Used only by Serialize(Parameter), so null properties are dropped from parameter bodies
        /// while Serialize(object) keeps them with default settings.
        /// </summary>
        private readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        public string Serialize(Parameter parameter)
        {
            return JsonConvert.SerializeObject(parameter.Value, settings);
        }
    }
}
