/*
 * Holds a URL in compact form: the scheme becomes a one-byte code, and the rest is kept as text
 * with the scheme and any default port removed, so FullUrl can rebuild a normalized address. Raw
 * text goes through Parse, which the string constructor, the FullUrl and SerializationUrl setters
 * and Randomize all call; it sets the three fields that the derived properties such as Authority,
 * Host and PathAndQuery read back. Input that fails absolute parsing, or whose scheme has no case
 * in Parse, keeps its text unchanged. The binary, JSON array and JSON dictionary forms each write
 * the same three fields in a fixed order after the base class's versioned data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    /// <summary>
    /// Identity comes from the rebuilt FullUrl, which Key, Equals and GetHashCode all use. Ordering
    /// compares the stored text without regard to case and then the scheme code.
    /// </summary>
    [CPDataContract((ushort)43)]
    [DataContract]
    [Serializable]
    public class UrlCompact : BaseVersionedData, ICloneable, IComparable, IComparable<UrlCompact>, IEquatable<UrlCompact>,
        IJsonReaderWriter, IJsonReaderWriterDictionary, IKey, IRandomize
    {
        /// <summary>
        /// Codes stored in the _scheme byte and written by all three serialized forms, so existing
        /// members must keep their numbers. Parse sets None before parsing, and Clear sets it too;
        /// None lies outside the range the Scheme setter accepts.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034")]
        public enum SchemeType
        {
            Http = 0x00,

            Https = 0x01,

            Ftp = 0x02,

            [SuppressMessage("Microsoft.Naming", "CA1704")]
            Ftps = 0x03,

            NetTcp = 0x04,

            [SuppressMessage("Microsoft.Naming", "CA1702")]
            MailTo = 0x05,

            File = 0x06,

            [SuppressMessage("Microsoft.Naming", "CA1704")]
            Ssh = 0x07,

            Sftp = 0x08,

            Other = 0x09,

            Ws = 0x0A,

            Wss = 0x0B,

            Mqtt = 0x0C,

            Mqtts = 0x0D,

            Tcp = 0x0E,

            Tls = 0x0F,

            Ssl = 0x10,

            None = 0xFF
        }

        /// <summary>
        /// Version value returned by CurrentVersion and used as the default when randomizing the
        /// version.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string SchemeHttp = "http";

        public const string SchemeHttps = "https";

        public const string SchemeFile = "file";

        public const string SchemeFtp = "ftp";

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public const string SchemeFtps = "ftps";

        public const string SchemeMqtt = "mqtt";

        public const string SchemeMqtts = "mqtts";

        public const string SchemeSftp = "sftp";

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public const string SchemeSsh = "ssh";

        public const string SchemeSsl = "ssl";

        public const string SchemeTcp = "tcp";

        public const string SchemeTls = "tls";

        public const string SchemeWs = "ws";

        public const string SchemeWss = "wss";

        [SuppressMessage("Microsoft.Naming", "CA1702")]
        public const string SchemeMailTo = "mailto";

        public const string SchemeNetTcp = "net.tcp";

        /// <summary>
        /// Ports left out of the stored text when a parsed address uses them. Parse passes one per
        /// scheme and none for tcp and tls, so an explicit port is always kept for those two.
        /// </summary>
        public const short DefaultPortHttp = 80;

        public const short DefaultPortHttps = 443;

        public const short DefaultPortFtp = 21;

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public const short DefaultPortFtps = 990;

        public const short DefaultPortMqtt = 1883;

        public const short DefaultPortMqtts = 8883;

        public const short DefaultPortSftp = 22;

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public const short DefaultPortSsh = 22;

        public const short DefaultPortSsl = 443;

        public const short DefaultPortWs = 80;

        public const short DefaultPortWss = 443;

        public const string ClassName = "UrlCompact";

        public const string RandomizeAssignToFullHostKey = ClassName + "." + "AssignToFullHost";

        public const string RandomizeHostKey = ClassName + "." + "Host";

        public const string RandomizeHttpsSchemeKey = ClassName + "." + "HttpsScheme";

        public const string RandomizePathKey = ClassName + "." + "Path";

        public const string RandomizeSchemeKey = ClassName + "." + "Scheme";

        public const string RandomizeVersionKey = ClassName + "." + "Version";

        /// <summary>
        /// Default parameters handed to RandomizeUtility together with the caller's dictionary,
        /// each named by one of the public keys above.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAssignToFullHost = new RandomizeParameter(
            RandomizeAssignToFullHostKey, 0L);

        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(
            RandomizeHostKey, RandomizeStringCase.Mix, 5, 10);

        private static readonly RandomizeParameter RandomizeHttpsScheme = new RandomizeParameter(
            RandomizeHttpsSchemeKey, 0L, 0L, 0L, 0L, 1L);

        private static readonly RandomizeParameter RandomizePath = new EnglishStringRandomizeParameter(
            RandomizePathKey, 0, 10);

        private static readonly RandomizeParameter RandomizeScheme = new RandomizeParameter(
            RandomizeSchemeKey, string.Empty);

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Entry count of the JSON array form: version, scheme, text and validity flag.
        /// </summary>
        private const int JsonSizeV1 = 4;

        /// <summary>
        /// Keys for the JSON dictionary form, shared by the member attributes and the dictionary
        /// Write and Read; renaming one breaks reading data written earlier.
        /// </summary>
        private const string JsonKeyIsValidUrl = "X";

        private const string JsonKeyScheme = "S";

        private const string JsonKeyUrl = "U";

        private const string JsonKeySerializationUrl = "SU";

        /// <summary>
        /// Member ids for the attribute-driven form, paired with the JSON keys above.
        /// </summary>
        private const byte ByteKeyIsValidUrl = 1;

        private const byte ByteKeyScheme = 2;

        private const byte ByteKeyUrl = 3;

        private const byte ByteKeySerializationUrl = 4;

        /// <summary>
        /// Length limit passed to ConfigParameter.SetMember by the Url setter and declared on Url;
        /// SerializationUrl declares twice this because it carries the text with its scheme.
        /// </summary>
        private const int UrlMaxLength = 1024;

        private const int SerializationUrlMaxLength = 2048;

        /// <summary>
        /// Set by Parse to whether the input parsed as an absolute address. While it is false, most
        /// derived properties return null or an empty string.
        /// </summary>
        private bool _isValidUrl;

        /// <summary>
        /// SchemeType code. Other means the address parsed but its scheme has no case in Parse, and
        /// _url then holds the whole input.
        /// </summary>
        private byte _scheme;

        /// <summary>
        /// For handled schemes this holds the host, any non-default port, and the path and query,
        /// without the scheme; in every other case it holds the text as given.
        /// </summary>
        private string? _url;

        /// <summary>
        /// Host plus any port, taken from the stored text; null when the address is invalid.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801")]
        public string? Authority
        {
            get
            {
                string? authority = null;
                if (_isValidUrl)
                {
                    // _url holds no scheme, except for Other, where it is the whole address and the
                    // parsed address gives the authority (empty when it has none). The first
                    // path-start character marks where the authority ends; none found means the
                    // whole value is the authority.
                    var url = (byte)SchemeType.Other == _scheme && Uri.TryCreate(_url, UriKind.Absolute, out var uri) ? uri.Authority : _url;
                    var indexOfEnd = url?.IndexOfAny(UrlUtility.StartOfUrlPathCharacters) ?? -1;
                    if (0 < indexOfEnd)
                        authority = url?.Substring(0, indexOfEnd);
                    else if (-1 == indexOfEnd)
                        authority = url;
                }
                return authority;
            }

            set { }
        }

        [SuppressMessage("Microsoft.Design", "CA1056")]
        [DataMember]
        public string FullUrl
        {
            get
            {
                return IsValidUrlAndKnownScheme
                    ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", SchemeString, _url ?? string.Empty)
                    : _url ?? string.Empty;
            }

            set { Parse(value); }
        }

        /// <summary>
        /// Authority with any port removed.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1801")]
        public string? Host
        {
            get
            {
                var host = Authority;
                if (null != host)
                {
                    var indexOfEnd = host.IndexOf(':');
                    if (0 < indexOfEnd) host = host.Substring(0, indexOfEnd);
                }
                return host;
            }

            set { }
        }

        public bool IsSchemeHttps
        {
            get { return (byte)SchemeType.Https == _scheme; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public bool IsSchemeFtps
        {
            get { return (byte)SchemeType.Ftps == _scheme; }
        }

        public bool IsSchemeSftp
        {
            get { return (byte)SchemeType.Sftp == _scheme; }
        }

        public bool IsSchemeWs
        {
            get { return (byte)SchemeType.Ws == _scheme; }
        }

        public bool IsSchemeWss
        {
            get { return (byte)SchemeType.Wss == _scheme; }
        }

        [CPMember((byte)ByteKeyIsValidUrl, JsonKey = JsonKeyIsValidUrl)]
        public bool IsValidUrl
        {
            get { return _isValidUrl; }

            set { _isValidUrl = value; }
        }

        /// <summary>
        /// True exactly when the stored text lacks its scheme, which is the case where FullUrl adds
        /// the scheme back.
        /// </summary>
        public bool IsValidUrlAndKnownScheme
        {
            get { return _isValidUrl && (byte)SchemeType.Other != _scheme; }
        }

        /// <summary>
        /// Text after the authority, read from the stored text, with a leading slash dropped. It is
        /// null when the address is invalid or nothing follows the authority.
        /// </summary>
        public string? PathAndQuery
        {
            get
            {
                string? pathAndQuery = null;
                if (_isValidUrl)
                {
                    var indexOfEnd = _url?.IndexOfAny(UrlUtility.StartOfUrlPathCharacters) ?? -1;
                    if (0 <= indexOfEnd)
                    {
                        // Only a slash is skipped; any other path-start character stays in the
                        // result.
                        if ('/' == _url?[indexOfEnd]) ++indexOfEnd;
                        if (indexOfEnd < _url?.Length) pathAndQuery = _url?.Substring(indexOfEnd);
                    }
                }
                return pathAndQuery;
            }
        }

        public byte Scheme
        {
            get { return _scheme; }

            internal set
            {
                // Accepts codes 0 through 9, Http to Other; any other value, None included, leaves
                // the current code unchanged.
                if ((byte)SchemeType.Http <= value && (byte)SchemeType.Other >= value) _scheme = value;
            }
        }

        /// <summary>
        /// Unchecked access to the same byte for the attribute-driven form, which names it Scheme
        /// and treats it as SchemeType.
        /// </summary>
        [CPMember((byte)ByteKeyScheme, JsonKey = JsonKeyScheme, Name = "Scheme", TypeOverride = typeof(SchemeType))]
        public byte SchemeForSerialization
        {
            get { return _scheme; }

            set { _scheme = value; }
        }

        /// <summary>
        /// Scheme name, ://, then Authority; empty when invalid. For Other the name part is empty,
        /// because GetSchemeString has no case for it.
        /// </summary>
        public string SchemeAuthority
        {
            get
            {
                return _isValidUrl
                    ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", SchemeString, Authority ?? string.Empty)
                    : string.Empty;
            }
        }

        /// <summary>
        /// Same shape as SchemeAuthority, but uses Host, so the port is dropped.
        /// </summary>
        public string SchemeHost
        {
            get
            {
                return _isValidUrl
                    ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", SchemeString, Host ?? string.Empty)
                    : string.Empty;
            }
        }

        public string SchemeString
        {
            get { return GetSchemeString(_scheme); }
        }

        /// <summary>
        /// Direct access to the stored text. Setting it changes neither the scheme code nor the
        /// validity flag, so callers must keep those consistent with it.
        /// </summary>
        [CPMember((byte)ByteKeyUrl, JsonKey = JsonKeyUrl, Max = UrlMaxLength)]
        public string? Url
        {
            get { return _url; }

            set
            {
                // Parse and both JSON reads also assign through here, so the 1024 limit and member
                // name apply to every path into _url.
                ConfigParameter.SetMember(ref _url, value, UrlMaxLength, ClassName + '.' + "Url",
                    ConfigParameter.SetMemberOptions.None);
            }
        }

        /// <summary>
        /// Write-only entry for the attribute-driven form: a non-null value is reparsed, and null
        /// is ignored rather than clearing the object.
        /// </summary>
        [CPMember((byte)ByteKeySerializationUrl, JsonKey = JsonKeySerializationUrl, Max = SerializationUrlMaxLength)]
        public string? SerializationUrl
        {
            set
            {
                if (null != value)
                    Parse(value);
            }

            // Always null, so reading this gives nothing; the address itself travels in the
            // Scheme, Url and validity entries.
            get { return null; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public object Key
        {
            get { return FullUrl; }
        }

        public UrlCompact()
        {
        }

        [SuppressMessage("Microsoft.Design", "CA1054")]
        public UrlCompact(string url)
        {
            Parse(url);
        }

        /// <summary>
        /// Copies the three fields after the base constructor copies its own state.
        /// </summary>
        public UrlCompact(UrlCompact copyFrom)
            : base(copyFrom)
        {
            _isValidUrl = copyFrom._isValidUrl;
            _scheme = copyFrom._scheme;
            _url = copyFrom._url;
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this type's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version, IDictionary<string, RandomizeParameter>? parameters)
        {
            return RandomizeUtility.GetVersionParameters(
                version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Maps a code to its scheme name; Other, None and any undefined value give an empty
        /// string.
        /// </summary>
        public static string GetSchemeString(byte scheme)
        {
            string? schemeString;

            switch ((SchemeType)scheme)
            {
                case SchemeType.Http:
                    schemeString = SchemeHttp;
                    break;

                case SchemeType.Https:
                    schemeString = SchemeHttps;
                    break;

                case SchemeType.Ftp:
                    schemeString = SchemeFtp;
                    break;

                case SchemeType.Ftps:
                    schemeString = SchemeFtps;
                    break;

                case SchemeType.File:
                    schemeString = SchemeFile;
                    break;

                case SchemeType.MailTo:
                    schemeString = SchemeMailTo;
                    break;

                case SchemeType.Mqtt:
                    schemeString = SchemeMqtt;
                    break;

                case SchemeType.Mqtts:
                    schemeString = SchemeMqtts;
                    break;

                case SchemeType.NetTcp:
                    schemeString = SchemeNetTcp;
                    break;

                case SchemeType.Sftp:
                    schemeString = SchemeSftp;
                    break;

                case SchemeType.Ssh:
                    schemeString = SchemeSsh;
                    break;

                case SchemeType.Ssl:
                    schemeString = SchemeSsl;
                    break;

                case SchemeType.Tcp:
                    schemeString = SchemeTcp;
                    break;

                case SchemeType.Tls:
                    schemeString = SchemeTls;
                    break;

                case SchemeType.Ws:
                    schemeString = SchemeWs;
                    break;

                case SchemeType.Wss:
                    schemeString = SchemeWss;
                    break;

                default:
                    schemeString = string.Empty;
                    break;
            }

            return schemeString;
        }

        /// <summary>
        /// Builds the stored text from the parsed address: the host, then :port when needed, then
        /// the path and query that UrlUtility.GetPathAndQueryFromUrl reads from the original input.
        /// Example: host example.com with port 8443 and default 443 gives example.com:8443 followed
        /// by the path.
        /// </summary>
        private static string GetParsedUrl(Uri result, string url, int defaultPort = 0)
        {
            var parsedUrl = new StringBuilder(url.Length);

            var port = result.Port;
            var pathAndQuery = UrlUtility.GetPathAndQueryFromUrl(url);

            parsedUrl.Append(result.Host);

            if ((0 < port) && (port != defaultPort))
                parsedUrl.AppendFormat(CultureInfo.InvariantCulture, ":{0}", port);

            // Only a path and query longer than one character is appended, so a bare root slash
            // never reaches the stored text.
            if ((null != pathAndQuery) && (1 < pathAndQuery.Length)) parsedUrl.Append(pathAndQuery);

            return parsedUrl.ToString();
        }

        public object Clone()
        {
            return new UrlCompact(this);
        }

        /// <summary>
        /// A null argument or any non-UrlCompact becomes null here, so the typed overload throws.
        /// </summary>
        public new int CompareTo(object obj)
        {
            var compareTo = obj as UrlCompact;
            return CompareTo(compareTo);
        }

        /// <summary>
        /// Orders by stored text ignoring case, then by scheme code. Null text sorts before
        /// non-null text, and two null texts compare equal whatever their schemes; a null argument
        /// throws instead of sorting.
        /// </summary>
        public int CompareTo(UrlCompact? other)
        {
            var comparison = 0;
            if (null != other)
            {
                if (null != _url)
                {
                    if (null != other._url)
                    {
                        comparison = string.Compare(_url, other._url, StringComparison.OrdinalIgnoreCase);
                        if (0 == comparison) comparison = _scheme.CompareTo(other.Scheme);
                    }
                    else
                    {
                        comparison = 1;
                    }
                }
                else if (null != other._url)
                {
                    comparison = -1;
                }
            }
            else
            {
                throw new ArgumentException("The other object was not an 'UrlCompact' object.");
            }

            return comparison;
        }

        /// <summary>
        /// Requires base equality as well. Key compares the FullUrl strings with ordinal,
        /// case-sensitive string equality.
        /// </summary>
        public bool Equals(UrlCompact? other)
        {
            return null != other && base.Equals(other) && Key.Equals(other.Key);
        }

        /// <summary>
        /// Hashes FullUrl, the same value that Equals compares through Key.
        /// </summary>
        public override int GetHashCode()
        {
            return FullUrl.GetHashCode();
        }

        public override string ToString()
        {
            return FullUrl;
        }

        /// <summary>
        /// Binary layout after the base data is the scheme byte, the stored text, then the validity
        /// flag; Read must take them in this order.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.Write(_scheme);
            BinaryFileUtility.WriteVarString2(writer, _url);
            writer.Write(_isValidUrl);
        }

        /// <summary>
        /// Positional array of version, scheme, text and flag; its order must match
        /// Read(JsonObject).
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var list = new List<JsonObject>(JsonSizeV1);

            list.Add(new JsonObject(Version));
            list.Add(new JsonObject(_scheme));
            list.Add(new JsonObject(_url));
            list.Add(new JsonObject(_isValidUrl));

            writer = new JsonObject(list);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _scheme = reader.ReadByte();
            BinaryFileUtility.ReadVarString2(reader, ref _url);
            _isValidUrl = reader.ReadBoolean();
        }

        public void Read(JsonObject reader)
        {
            // Assert the number of entries is as expected for this version.
            reader.ValidateArray(JsonSizeV1);

            var list = reader.ArrayObject;
            var i = 0;

            // Positions follow Write(JsonObject): 0 is the version, 1 the scheme, 2 the text, 3
            // the flag.
            Version = (byte)list[i++].IntegerObject;
            
            _scheme = (byte)list[i++].IntegerObject;
            // Goes through the Url setter so the length limit applies; the scheme and flag are
            // assigned without range checks.
            Url = list[i++].StringObject;
            _isValidUrl = list[i++].BooleanObject;
        }

        public override void Write(IDictionary<string, JsonObject>? writer)
        {
            base.Write(writer);
            var jsonSerializer = new JsonSerializationBuilder(writer);

            // Adds S, U and X to the base entries, with the flag written as 1 or 0.
            jsonSerializer.AddEntry(JsonKeyScheme, _scheme)
                .AddEntry(JsonKeyUrl, _url)
                .AddEntry(JsonKeyIsValidUrl, _isValidUrl ? 1 : 0, 1);
        }

        public override void Read(IDictionary<string, JsonObject>? reader)
        {
            base.Read(reader);
            var jsonDeserializer = new JsonDeserializer(reader);

            _scheme = jsonDeserializer.GetByte(JsonKeyScheme, (byte)SchemeType.Http);
            Url = jsonDeserializer.GetString(JsonKeyUrl);
            _isValidUrl = 1 == jsonDeserializer.GetByte(JsonKeyIsValidUrl, (byte)1);
        }

        /// <summary>
        /// Builds a random address text and passes it to Parse, so the result is normalized the
        /// same way real input is.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter>? parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var fullHost = RandomizeUtility.RandomBoolean(parameters, RandomizeAssignToFullHost) ? "{1}" : "www.{1}.com";

            var scheme = RandomizeUtility.RandomString(parameters, RandomizeScheme);
            // A scheme given in the parameters wins; if none is given, a random boolean picks
            // https or http.
            if (string.IsNullOrEmpty(scheme))
                scheme = RandomizeUtility.RandomBoolean(parameters, RandomizeHttpsScheme) ? SchemeHttps : SchemeHttp;

            Parse(
                string.Format(CultureInfo.InvariantCulture, "{0}://" + fullHost + "/{2}", scheme,
                    RandomizeUtility.RandomString(parameters, RandomizeHost),
                    RandomizeUtility.RandomString(parameters, RandomizePath)));
        }

        /// <summary>
        /// Resets to the state of a null parse. Version and other base-class state are left as they
        /// are.
        /// </summary>
        public void Clear()
        {
            _isValidUrl = false;
            _scheme = (byte)SchemeType.None;
            _url = null;
        }

        /// <summary>
        /// Normalizes the input, sets all three fields, and returns whether the input parsed as an
        /// absolute address.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1054")]
        public bool Parse(string? url)
        {
            // The reset comes first so that null or unparseable input leaves None rather than the
            // previous scheme.
            _scheme = (byte)SchemeType.None;

            if (null == url)
            {
                _isValidUrl = false;
                Url = null;
                return false;
            }

            _isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out var result);

            if (_isValidUrl)
            {
                switch (result.Scheme)
                {
                    case SchemeHttp:
                        _scheme = (byte)SchemeType.Http;
                        Url = GetParsedUrl(result, url, DefaultPortHttp);
                        break;

                    case SchemeHttps:
                        _scheme = (byte)SchemeType.Https;
                        Url = GetParsedUrl(result, url, DefaultPortHttps);
                        break;

                    case SchemeFtp:
                        _scheme = (byte)SchemeType.Ftp;
                        Url = GetParsedUrl(result, url, DefaultPortFtp);
                        break;

                    case SchemeFtps:
                        _scheme = (byte)SchemeType.Ftps;
                        Url = GetParsedUrl(result, url, DefaultPortFtps);
                        break;

                    case SchemeMqtt:
                        _scheme = (byte)SchemeType.Mqtt;
                        Url = GetParsedUrl(result, url, DefaultPortMqtt);
                        break;

                    case SchemeMqtts:
                        _scheme = (byte)SchemeType.Mqtts;
                        Url = GetParsedUrl(result, url, DefaultPortMqtts);
                        break;

                    case SchemeSftp:
                        _scheme = (byte)SchemeType.Sftp;
                        Url = GetParsedUrl(result, url, DefaultPortSftp);
                        break;

                    case SchemeSsh:
                        _scheme = (byte)SchemeType.Ssh;
                        Url = GetParsedUrl(result, url, DefaultPortSsh);
                        break;

                    case SchemeSsl:
                        _scheme = (byte)SchemeType.Ssl;
                        Url = GetParsedUrl(result, url, DefaultPortSsl);
                        break;

                    // No default port is passed for tcp and tls, so GetParsedUrl keeps any
                    // explicit port.
                    case SchemeTcp:
                        _scheme = (byte)SchemeType.Tcp;
                        Url = GetParsedUrl(result, url);
                        break;

                    case SchemeTls:
                        _scheme = (byte)SchemeType.Tls;
                        Url = GetParsedUrl(result, url);
                        break;

                    case SchemeWs:
                        _scheme = (byte)SchemeType.Ws;
                        Url = GetParsedUrl(result, url, DefaultPortWs);
                        break;

                    case SchemeWss:
                        _scheme = (byte)SchemeType.Wss;
                        Url = GetParsedUrl(result, url, DefaultPortWss);
                        break;

                    // Every other scheme, file, mailto and net.tcp among them, is stored as Other
                    // with the full input text.
                    default:
                        _scheme = (byte)SchemeType.Other;
                        Url = url;
                        break;
                }
            }
            else
            {
                // Invalid input is kept as given with scheme None, so FullUrl returns it
                // unchanged.
                Url = url;
            }

            return _isValidUrl;
        }
    }
}
