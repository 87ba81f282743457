/*
 * Carries the options a client sends in the CPIQ request header: which data categories to return,
 * as request flags, and whether to encrypt. Parse reads the header either as a plain integer or as
 * a small JSON object, using InsightUtility settings for defaults, overrides and forced
 * encryption. Write and CreateRequestHeaderString produce the matching header forms for the
 * sending side. Cloning, equality and random instances through RandomizeUtility are also
 * supported.
 */
using MivoRia.Api.Insight.Core;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MivoRia.Api.Insight.Main
{
    public class InsightRequestData : ICloneable, IEquatable<InsightRequestData>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string RandomizeVersionKey = "InsightRequestData.Version";
        public const string RandomizeEncryptKey = "InsightRequestData.Encrypt";
        public const string RandomizeRequestFlagsKey = "InsightRequestData.RequestFlags";

        public const string HttpRequestHeaderKey = "CPIQ";

        private const string JsonKeyEncrypt = "e";
        private const string JsonKeyRequestFlags = "f";

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeEncrypt =
            new RandomizeParameter(RandomizeEncryptKey, 0, 0, 0, 0, 1);
        /// <summary>
        /// Random flags are drawn between InsightRequestFlags.Minimum and All, taken as long
        /// values.
        /// </summary>
        private static readonly RandomizeParameter RandomizeRequestFlags =
            new RandomizeParameter(RandomizeRequestFlagsKey, (long)InsightRequestFlags.Minimum, (long)InsightRequestFlags.All);

        private InsightRequestFlags _requestFlags;
        private bool _encrypt;

        public bool Encrypt
        {
            get { return _encrypt; }
            set { _encrypt = value; }
        }

        public InsightRequestFlags RequestFlags
        {
            get { return _requestFlags; }
            set { _requestFlags = value; }
        }

        public InsightRequestData()
        {
        }

        public InsightRequestData(InsightRequestData copyFrom)
        {
            _encrypt = copyFrom._encrypt;
            _requestFlags = copyFrom._requestFlags;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string CreateRequestHeaderString(InsightRequestFlags requestFlags, bool encrypt)
        {
            string headerStr;
            if (!encrypt)
            {
                // Flags 5 give "CPIQ: 5\r\n" without encryption and "CPIQ: {"f":5,"e":1}\r\n" with
                // it; the doubled braces in the format string produce literal braces.
                headerStr = string.Format(CultureInfo.InvariantCulture, "{0}: {1}\r\n",
                    HttpRequestHeaderKey, (int)requestFlags);
            }
            else
            {
                headerStr = string.Format(CultureInfo.InvariantCulture,
                    "{0}: {{\"{1}\":{2},\"{3}\":1}}\r\n", HttpRequestHeaderKey,
                    JsonKeyRequestFlags, (int)requestFlags, JsonKeyEncrypt);
            }
            return headerStr;
        }

        public object Clone()
        {
            return new InsightRequestData(this);
        }

        public override string ToString()
        {
            Write(out JsonObject jsonObject);
            return jsonObject.ToString();
        }

        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dict = new Dictionary<string, JsonObject>();
            // Default values are left out, so an object with None flags and no encryption writes
            // an empty JSON object.
            if (InsightRequestFlags.None != _requestFlags)
            {
                dict[JsonKeyRequestFlags] = new JsonObject((long)_requestFlags);
            }
            if (_encrypt)
            {
                dict[JsonKeyEncrypt] = new JsonObject(_encrypt ? 1L : 0L);
            }
            writer = new JsonObject(dict);
        }

        public void Read(JsonObject reader)
        {
            // Cleared first, so a key missing from the JSON keeps its default: DefaultRequestFlags
            // for the flags and false for encryption. Only the integer 1 turns encryption on.
            Clear();
            reader.ValidateDictionary();
            var dict = reader.DictionaryObject;
            if (dict.TryGetValue(JsonKeyRequestFlags, out JsonObject jsonObject))
            {
                _requestFlags = (InsightRequestFlags)jsonObject.IntegerObject;
            }
            if (dict.TryGetValue(JsonKeyEncrypt, out jsonObject))
            {
                _encrypt = (1L == jsonObject.IntegerObject);
            }
        }

        public bool Equals(InsightRequestData other)
        {
            return _requestFlags.Equals(other._requestFlags) && _encrypt.Equals(other._encrypt);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version value is drawn but not stored; only the flags and the encrypt setting
            // change.
            RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _requestFlags = (InsightRequestFlags)RandomizeUtility.RandomInt(parameters, RandomizeRequestFlags);
            _encrypt = RandomizeUtility.RandomBoolean(parameters, RandomizeEncrypt);
        }

        public bool Parse(HttpRequest request)
        {
            // A null request or a missing header gives a null or empty string, which Parse(string)
            // treats as no header.
            string requestHeaderString = request?.Headers?[HttpRequestHeaderKey].ToString();
            return Parse(requestHeaderString);
        }

        public bool Parse(string value)
        {
            Clear();

            // Without a header, success depends on InsightUtility.RespondAll; any non-empty header
            // counts as a request even when its content cannot be used.
            bool success = InsightUtility.RespondAll;

            if (!string.IsNullOrEmpty(value))
            {
                success = true;
            }

            // The header's contents replace the defaults only when AllowRequestFlagsOverride is
            // set. Text that parses as an integer, such as "12", sets the flags directly; anything
            // else is read as JSON, and a parse error is ignored, leaving the values set so far.
            if (InsightUtility.AllowRequestFlagsOverride && !string.IsNullOrEmpty(value))
            {
                if (int.TryParse(value, out int flags))
                {
                    _requestFlags = (InsightRequestFlags)flags;
                }
                else
                {
                    try
                    {
                        JsonObject obj = new JsonObject();
                        obj.Parse(value);
                        Read(obj);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (success)
            {
                // Flags of None, whether from the default or from the header, reject the request;
                // EncryptAll forces encryption only for accepted requests.
                if (InsightRequestFlags.None == _requestFlags)
                {
                    success = false;
                }
                else if (InsightUtility.EncryptAll)
                {
                    _encrypt = true;
                }
            }

            return success;
        }

        public void Clear()
        {
            _requestFlags = InsightUtility.DefaultRequestFlags;
            _encrypt = false;
        }

        public void AppendRequestHeader(HttpRequest request)
        {
            if (request == null) { throw new ArgumentNullException(nameof(request)); }
            Write(out JsonObject writer);
            // Always sends the JSON form, which Parse on the receiving side reads through its JSON
            // branch.
            request.Headers.Add(HttpRequestHeaderKey, writer.ToString());
        }
    }
}
