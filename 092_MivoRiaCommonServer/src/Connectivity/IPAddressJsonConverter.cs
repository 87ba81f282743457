/*
 * Converts single IP addresses and collections of them to and from JSON strings. Reading parses
 * each string with IPAddress.Parse and then shapes the list into whatever type the property
 * declares. Writing uses each address's ToString form.
 */
#region

using System;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#endregion

namespace MivoRia.Common.Server.Connectivity
{
    public class IPAddressJsonConverter : JsonConverter
    {
        /// <summary>
        /// Accepts IPAddress itself and any type that implements ICollection&lt;IPAddress&gt;,
        /// which includes IPAddress[] and List&lt;IPAddress&gt;.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(IPAddress) == objectType || typeof(System.Collections.Generic.ICollection<IPAddress>).IsAssignableFrom(objectType);
        }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
                                        JsonSerializer serializer)
        {
            // A JSON null gives a null property rather than an empty collection.
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (typeof(IPAddress) == objectType)
            {
                return IPAddress.Parse(JToken.Load(reader).ToString());
            }


            // Builds an array, a List or the property's own collection type; an unparsable
            // address throws FormatException.
            var list = JToken.Load(reader)
                .Select(addr => IPAddress.Parse(addr.ToString()))
                .ToList();
            if (objectType.IsArray)
                return list.ToArray();
            // Covers List<IPAddress> and the interfaces it implements, so a property declared as
            // ICollection<IPAddress> receives a List.
            if (objectType.IsAssignableFrom(typeof(System.Collections.Generic.List<IPAddress>)))
                return list;

            // Any other collection type, such as HashSet<IPAddress>, is created through its
            // parameterless constructor and filled in order.
            var coll = (System.Collections.Generic.ICollection<IPAddress>)Activator.CreateInstance(objectType);
            foreach (var item in list)
                coll.Add(item);
            return coll;
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is IPAddress)
            {
                JToken.FromObject(value.ToString())
                    .WriteTo(writer);
                return;
            }

            // value is cast to ICollection<IPAddress> because CanConvert admits only that or
            // IPAddress, and written as a JSON array of strings.
            JToken.FromObject(((System.Collections.Generic.ICollection<IPAddress>) value).Select(addr => addr.ToString())
                    .ToArray())
                .WriteTo(writer);
        }
    }
}
