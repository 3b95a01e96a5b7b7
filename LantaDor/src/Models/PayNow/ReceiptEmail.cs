using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LantaDor.Models.PayNow
{
    /// <summary>
    /// The receipt of a pay-now payment, as the status reply carries it in ReceiptEmailJson.
    /// </summary>
    public class ReceiptEmail : ReceiptEmailJson
    {
        public string PaymentDate { get; set; }
    }

    /// <summary>
    /// The status reply holds the receipt as JSON text inside a string field: read that text into
    /// a ReceiptEmail and write it back as text.
    /// </summary>
    public class ReceiptEmailConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(ReceiptEmail);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
                return null;
            if (token.Type == JTokenType.String)
            {
                var text = (string)token;
                return string.IsNullOrWhiteSpace(text) ? null : JsonConvert.DeserializeObject<ReceiptEmail>(text);
            }
            return token.ToObject<ReceiptEmail>();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteValue(JsonConvert.SerializeObject(value));
        }
    }
}
