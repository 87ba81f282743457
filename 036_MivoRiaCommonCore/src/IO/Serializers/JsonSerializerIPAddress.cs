/*
 * Converts IP addresses to and from JsonObject for three target types: IPAddress, IPAddressStruct
 * and IPAddressStruct?, with each method branching on manager.Type. CreateJsonObject and
 * GetValueFromJsonObject do the conversion at run time. GetDeserializationCode and the two
 * Write...Code methods instead emit C# source lines that call JsonObject or SerializationUtility
 * helpers, and that generated code expects a variable named context in scope.
 */
using System;
using System.Net;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO.Serializers
{
    /// <summary>
    /// Serves IPAddress, IPAddressStruct and nullable IPAddressStruct; the text form is written, and
    /// the text form or the binary form is read back.
    /// </summary>
    public class JsonSerializerIPAddress : JsonSerializerBase<IPAddress>
    {
        public override bool CanHandle(SerializationManager manager) => 
            typeof(IPAddress) == manager.Type || typeof(IPAddressStruct) == manager.Type || typeof(IPAddressStruct?) == manager.Type;

        protected override string GetDefinitionType(SerializationManager manager) => "ip address";

        protected override void GetMinAndMaxString(SerializationManager manager, out string minString, out string maxString)
        {
            // Only 4 and 6 are reported as bounds; any other Min or Max, 0 included, leaves that
            // string null. Example: Min 4 with Max 0 gives "4" and null.
            minString = manager.Min == 4 || manager.Min == 6 ? manager.Min.ToString() : null;
            maxString = manager.Max == 4 || manager.Max == 6 ? manager.Max.ToString() : null;
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey, SerializationManager manager)
        {
            // A null value becomes a JsonObject holding a null byte array, the same case the
            // BinaryObject null check in GetValueFromJsonObject returns as null.
            if (value == null)
                return new JsonObject((byte[]) null);
            
            if (manager.Type == typeof(IPAddress))
                return new JsonObject(((IPAddress) value).ToString());

            // A non-null IPAddressStruct? boxes as a plain IPAddressStruct, so this unbox serves
            // both struct types.
            return new JsonObject(((IPAddressStruct) value).ToString());
        }

        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            // Reading takes the text form written by CreateJsonObject, or the raw address bytes;
            // anything else gives null.
            if (json.IsString)
                return manager.Type == typeof(IPAddress) ? IPAddress.Parse(json.StringObject) : IPAddressStruct.Parse(json.StringObject);

            var bytes = json.BinaryObject;
            if (bytes == null)
                return null;

            // IPAddress(byte[]) accepts 4- or 16-byte arrays and throws ArgumentException for any
            // other length.
            if (manager.Type == typeof(IPAddress))
                return new IPAddress(bytes);
            
            return new IPAddressStruct(bytes, null);
        }

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            // Only IPAddress has a dedicated MessagePack reader; both struct types use the base
            // code.
            if (manager.Type == typeof(IPAddress))
                return "JsonObject.ReadMessagePackIPAddress(" + binaryReaderVariable + ")";

            return base.GetDeserializationCode(manager, binaryReaderVariable);
        }

        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder, string variable, string variableToSet)
        {
            // For the nullable struct, ?.ToString() turns null into a null string before wrapping;
            // the other types hand the variable to the JsonObject constructor as it is.
            if (manager.Type == typeof(IPAddressStruct?))
                codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + "?.ToString());");
            else
                codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + ");");
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder, string jsonVariable, string variableToSet)
        {
            var type = manager.Type;
            var isRawIPAddressType = manager.Type == typeof(IPAddress);
            var functionName = isRawIPAddressType
                ? "GetIPAddressFromJson"
                : "GetIPAddressStructFromJson";
            var isNullableStr = manager.IsNullable.ToString().ToLower();
            
            // IPAddress is a reference type and the nullable struct stays nullable, so .Value is
            // appended only for plain IPAddressStruct. Example: that type emits "x =
            // SerializationUtility.GetIPAddressStructFromJson(j, context, false).Value;".
            codeBuilder.WriteLine($"{variableToSet} = SerializationUtility.{functionName}({jsonVariable}, context, {isNullableStr}){(isRawIPAddressType || manager.IsNullable ? string.Empty : ".Value")};");
        }
    }
}
