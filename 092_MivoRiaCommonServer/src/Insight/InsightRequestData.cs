/*
 * Represents a client's insight request: which data groups the flags select, and whether to
 * encrypt. It is read from the CPIQ HTTP header, whose value can be a plain integer or a JSON
 * object with keys f and e. Parse applies the configured defaults and overrides and reports
 * whether a response should be produced. The class also writes itself as JSON, builds header
 * strings for clients, and supports cloning, equality and randomized generation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Web;
using System.Web;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Server.Insight
{
    public class InsightRequestData : ICloneable, IEquatable<InsightRequestData>, IJsonReaderWriter, IRandomize
    {
        public const string ClassName = "InsightRequestData";
        public const byte CurrentVersionValue = 1;

        public const string RandomizeVersionKey = "InsightRequestData.Version";
        public const string RandomizeEncryptKey = "InsightRequestData.Encrypt";
        public const string RandomizeRequestFlagsKey = "InsightRequestData.RequestFlags";
        public const string HttpRequestHeaderKey = "CPIQ";

        private const string JsonKeyEncrypt     = "e";
        private const string JsonKeyRequestFlags = "f";

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeEncrypt =
            new RandomizeParameter(RandomizeEncryptKey, 0L, 0L, 0L, 0L, 1L);
        private static readonly RandomizeParameter RandomizeRequestFlags =
            new RandomizeParameter(RandomizeRequestFlagsKey, 1L, 65535L);

        private InsightRequestFlags _requestFlags;
        private bool _encrypt;

        public bool Encrypt { get { return _encrypt; } set { _encrypt = value; } }

        public InsightRequestFlags RequestFlags { get { return _requestFlags; } set { _requestFlags = value; } }

        public InsightRequestData()
        {
        }

        public InsightRequestData(InsightRequestData copyFrom)
        {
            _encrypt = copyFrom._encrypt;
            _requestFlags = copyFrom._requestFlags;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// For flags 5, this produces "CPIQ: 5\r\n" without encryption and "CPIQ:
        /// {"f":5,"e":1}\r\n" with it.
        /// </summary>
        public static string CreateRequestHeaderString(InsightRequestFlags requestFlags, bool encrypt)
        {
            string header;
            if (!encrypt)
            {
                header = HttpRequestHeaderKey + ": " + ((int)requestFlags) + "\r\n";
            }
            else
            {
                header = HttpRequestHeaderKey + ": {\"" + JsonKeyRequestFlags + "\":" + ((int)requestFlags) + ",\"" + JsonKeyEncrypt + "\":1}\r\n";
            }
            return header;
        }

        public object Clone()
        {
            return new InsightRequestData(this);
        }

        public override string ToString()
        {
            JsonObject writer;
            Write(out writer);
            return writer.ToString();
        }

        /// <summary>
        /// Keys are left out for None flags and for false encryption, so an instance with neither
        /// writes an empty object.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> data = new Dictionary<string, JsonObject>(); ;
            if (InsightRequestFlags.None != _requestFlags)
            {
                data[JsonKeyRequestFlags] = new JsonObject((long)_requestFlags);
            }
            if (_encrypt)
            {
                data[JsonKeyEncrypt] = new JsonObject((long)(_encrypt ? 1 : 0));
            }
            writer = new JsonObject(data);
        }

        /// <summary>
        /// Clear runs first, so a missing f key leaves the configured default flags in place. Only
        /// a value of exactly 1 for e turns encryption on.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Clear();
            reader.ValidateDictionary();

            IDictionary<string, JsonObject> data = reader.DictionaryObject;
            JsonObject item;
            if (data.TryGetValue(JsonKeyRequestFlags, out item))
            {
                _requestFlags = (InsightRequestFlags)item.IntegerObject;
            }
            if (data.TryGetValue(JsonKeyEncrypt, out item))
            {
                _encrypt = (1 == item.IntegerObject);
            }
        }

        public bool Equals(InsightRequestData other)
        {
            bool bEquals =
                _requestFlags.Equals(other._requestFlags) &&
                _encrypt.Equals(other._encrypt);
            return bEquals;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            byte version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _requestFlags = (InsightRequestFlags)RandomizeUtility.RandomInt(parameters, RandomizeRequestFlags);
            _encrypt = RandomizeUtility.RandomBoolean(parameters, RandomizeEncrypt);
        }

        public bool Parse(WebOperationContext context)
        {
            var incomingRequest = context?.IncomingRequest;
            // Each step tolerates null, so a missing context or header ends up as Parse(null).
            var headers = incomingRequest == null ? null : incomingRequest.Headers ?? null;
            string header = headers == null ? null : headers[HttpRequestHeaderKey] ?? null;

            return Parse(header);
        }

        public bool Parse(HttpRequest request)
        {
            string header = request?.Headers?[HttpRequestHeaderKey];

            return Parse(header);
        }

        /// <summary>
        /// Starts from the default flags and the RespondAll setting. Any non-empty header forces a
        /// response, but the value replaces the flags only if AllowRequestFlagsOverride is on. An
        /// integer sets the flags directly; otherwise the value is read as JSON, and text that
        /// fails to parse is ignored. For example, with override on, "0" gives None flags and Parse
        /// returns false.
        /// </summary>
        public bool Parse(string value)
        {
            Clear();
            bool respondAll = InsightUtility.RespondAll;
            if (!String.IsNullOrEmpty(value))
            {
                respondAll = true;
                if (InsightUtility.AllowRequestFlagsOverride && !String.IsNullOrEmpty(value))
                {
                    if (Int32.TryParse(value, out int flags))
                    {
                        _requestFlags = (InsightRequestFlags)flags;
                    }
                    else
                    {
                        try
                        {
                            var json = new JsonObject();
                            json.Parse(value);
                            Read(json);
                        }
                        catch (Exception) { }
                    }
                }
            }
            if (respondAll)
            {
                // Responding with no flags would send nothing, so None turns the response off.
                if (InsightRequestFlags.None == _requestFlags)
                {
                    respondAll = false;
                }
                else
                {
                    // EncryptAll forces encryption whenever a response will be sent, whatever the
                    // client asked for.
                    if (InsightUtility.EncryptAll)
                    {
                        _encrypt = true;
                    }
                }
            }

            return respondAll;
        }

        public void Clear()
        {
            _requestFlags = InsightUtility.DefaultRequestFlags;
            _encrypt = false;
        }

        /// <summary>
        /// Always writes the JSON form, even when the integer form would do.
        /// </summary>
        public void AppendRequestHeader(HttpRequest request)
        {
            if (null == request)
            {
                throw new ArgumentNullException("request");
            }

            JsonObject json;
            Write(out json);
            request.Headers.Add(HttpRequestHeaderKey, json.ToString());
        }
    }
}
