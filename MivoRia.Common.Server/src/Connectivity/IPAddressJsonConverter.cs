using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MivoRia.Common.Server.Connectivity
{
    /// <summary>
    /// Helper to serialize an IP address or an ICollection of IP addresses in an array.
    /// JSON.Net likes to serialize System.Net.IPAddress in far more verbose way,
    ///  so we had to create a custom JSON converter.
    ///
    /// Collections of IP addresses are read and written as JSON arrays of address strings.
    /// </summary>
    public class IPAddressJsonConverter: JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            // This matches a single IPAddress or any type assignable to ICollection<IPAddress>,
            // including arrays and lists.
            return typeof(IPAddress) == objectType || typeof(ICollection<IPAddress>).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            if (typeof(IPAddress) == objectType)
                return IPAddress.Parse(JToken.Load(reader).ToString());

            // Each element is parsed with IPAddress.Parse, so one malformed entry makes the whole
            // read throw.
            var list = JToken.Load(reader).Select(addr => IPAddress.Parse(addr.ToString())).ToList();
            if (objectType.IsArray)
                return list.ToArray();
            // Interface targets such as ICollection<IPAddress> or IList<IPAddress> receive the
            // List. Any other collection type must have a parameterless constructor.
            if (objectType.IsAssignableFrom(typeof(List<IPAddress>)))
                return list;

            var coll = (ICollection<IPAddress>)Activator.CreateInstance(objectType);
            foreach (var item in list)
                coll.Add(item);
            return coll;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is IPAddress addr)
                JToken.FromObject(addr.ToString()).WriteTo(writer);
            else
                JToken.FromObject(((ICollection<IPAddress>)value).Select(addr2 => addr2.ToString()).ToArray()).WriteTo(writer);
        }
    }
}
