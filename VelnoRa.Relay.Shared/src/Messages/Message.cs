/*
 * Wraps a mutable JSON object as a protocol message. The protected constructor sets the type
 * field, subclasses add fields through Set, and ToJson writes compact JSON. Received text is
 * parsed by FromJson and read with Get, which throws when a field is missing, or with TryGet,
 * which reports failure instead. Set and Remove return the same instance, so calls can be chained.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelnoRa.Relay.Shared.Messages
{
    public class Message
    {
        public const string SourceField = "source";
        public const string DestinationField = "destination";

        private const string TypeField = "type";

        private readonly JObject data;

        protected Message(string messageType)
            : this(new JObject { [TypeField] = messageType })
        {
        }

        private Message(JObject data)
        {
            this.data = data;
        }

        public static Message FromJson(string json)
        {
            return new Message(JObject.Parse(json));
        }

        public static Message Clone(Message message)
        {
            // DeepClone copies the whole token tree, so later changes to the clone leave the
            // original message untouched.
            return new Message((JObject)message.data.DeepClone());
        }

        public string MessageType => Get<string>(TypeField);

        public T Get<T>() => data.ToObject<T>();

        public T Get<T>(string field)
        {
            if (!data.TryGetValue(field, out var token))
                throw new MessageFormatException($"Mandatory field {field} is missing.");
            return token.ToObject<T>();
        }

        public bool TryGet<T>(string field, out T value)
        {
            // A missing field and a conversion that throws ArgumentException both end with the
            // default value and false. Any other exception propagates to the caller.
            try
            {
                if (data.TryGetValue(field, out var token))
                {
                    value = token.ToObject<T>();
                    return true;
                }
            }
            catch (ArgumentException)
            {
            }
            value = default;
            return false;
        }

        public Message Set<T>(string field, T value)
        {
            return Set(field, JToken.FromObject(value));
        }

        public Message Remove(string field)
        {
            data.Remove(field);
            return this;
        }

        public string ToJson() => data.ToString(Formatting.None);

        private Message Set(string field, JToken value)
        {
            data[field] = value;
            return this;
        }
    }
}
