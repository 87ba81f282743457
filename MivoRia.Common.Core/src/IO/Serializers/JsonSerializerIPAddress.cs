/*
 * Serializes IP addresses to JSON as their text form and reads them back from that text or from
 * raw bytes, for three target types: IPAddress, IPAddressStruct and nullable IPAddressStruct.
 * Besides converting values at run time, it emits C# source text through CodeBuilder for generated
 * serializers, and most methods branch on whether the target is the built-in IPAddress. Null is
 * written as a JsonObject built from a null byte array, which GetValueFromJsonObject maps back to
 * null.
 */
using System;
using System.Net;
using System.Reflection.Emit;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO.Serializers
{
    public class JsonSerializerIPAddress : JsonSerializerBase<IPAddress>
    {
        #region ISerializer Members ///////////////////////////////////////////////////////////////////////////

        public override bool CanHandle(SerializationManager manager)
        {
            // The test is exact type equality, so only these three types match and subclasses of
            // IPAddress do not.
            return manager.Type == typeof(IPAddress) || manager.Type == typeof(IPAddressStruct)
                || manager.Type == typeof(IPAddressStruct?);
        }

        #endregion

        #region Overrides ////////////////////////////////////////////////////////////////////////

        protected override string GetDefinitionType(SerializationManager manager)
        {
            return "ip address";
        }

        protected override void GetMinAndMaxString(SerializationManager manager,
            out string minString, out string maxString)
        {
            // Only a bound equal to 4 or 6 is reported as text; any other value, zero included,
            // yields null. Example: Min 4 and Max 0 give "4" and null.
            minString = (manager.Min == 4 || manager.Min == 6) ? manager.Min.ToString() : null;
            maxString = (manager.Max == 4 || manager.Max == 6) ? manager.Max.ToString() : null;
        }

        protected override JsonObject CreateJsonObject(object value, int depth, bool isByteKey,
            SerializationManager manager)
        {
            if (value == null)
            {
                // The cast picks the byte[] constructor overload, so null is written the same way
                // for every target type.
                return new JsonObject((byte[])null);
            }

            if (manager.Type == typeof(IPAddress))
            {
                return new JsonObject(((IPAddress)value).ToString());
            }
            else
            {
                // Both IPAddressStruct and a non-null IPAddressStruct? unbox to IPAddressStruct
                // here, because a nullable with a value is boxed as its underlying struct.
                return new JsonObject(((IPAddressStruct)value).ToString());
            }
        }

        /// <summary>
        /// The address is parsed from the text form written by CreateJsonObject, or rebuilt from the
        /// raw bytes in BinaryObject, and a JSON null returns null whatever the target type.
        /// </summary>
        protected override object GetValueFromJsonObject(JsonObject json, int depth, SerializationManager manager)
        {
            if (json.IsString)
            {
                // The nullable struct target is parsed with the struct parser as well.
                return manager.Type == typeof(IPAddress) ? IPAddress.Parse(json.StringObject) : IPAddressStruct.Parse(json.StringObject);
            }

            var value = json.BinaryObject;

            if (value == null)
            {
                return null;
            }
            if (manager.Type == typeof(IPAddress))
            {
                return new IPAddress(value);
            }
            else
            {
                // Every target other than IPAddress, the nullable struct included, is rebuilt as
                // IPAddressStruct from the bytes.
                return new IPAddressStruct(value, null);
            }
        }

        public override string GetDeserializationCode(SerializationManager manager, string binaryReaderVariable)
        {
            if (manager.Type == typeof(IPAddress))
            {
                // Only the built-in type gets a dedicated MessagePack read call; both struct forms
                // use the base class's code.
                return "JsonObject.ReadMessagePackIPAddress(" + binaryReaderVariable + ")";
            }
            else
            {
                return base.GetDeserializationCode(manager, binaryReaderVariable);
            }
        }

        public override void WriteJsonSerializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                        string variable, string variableToSet)
        {
            if (manager.Type == typeof(IPAddressStruct?))
            {
                // convert null to null
                codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + "?.ToString());");
        }
            else
            {
                // Which JsonObject constructor overload is used is settled when the generated code
                // compiles, from the variable's declared type.
                codeBuilder.WriteLine(variableToSet + " = new JsonObject(" + variable + ");");
            }
        }

        public override void WriteJsonDeserializationCode(SerializationManager manager, CodeBuilder codeBuilder,
                                                          string jsonVariable, string variableToSet)
        {
            var type = manager.Type;
            var isBuiltIn = manager.Type == typeof(IPAddress);
            var funcName = isBuiltIn ? "GetIPAddressFromJson" : "GetIPAddressStructFromJson";
            var isNullable = manager.IsNullable.ToString().ToLower();

            // .Value is appended only for a non-nullable IPAddressStruct, to unwrap the helper's
            // result; IPAddress is a reference type and the nullable struct keeps the nullable
            // result. The lower-cased bool prints as a C# literal, e.g. "x =
            // SerializationUtility.GetIPAddressStructFromJson(json, context, false).Value;".
            codeBuilder.WriteLine(variableToSet + " = SerializationUtility." + funcName + "(" + jsonVariable +
                ", context, " + isNullable + ")" +
                (isBuiltIn || manager.IsNullable ? string.Empty : ".Value") + ";");
        }

        #endregion
    }
}
