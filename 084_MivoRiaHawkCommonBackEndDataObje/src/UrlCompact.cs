namespace MivoRia.Hawk.Common.BackEndDataObjects
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;

    /// <summary>
    /// This class provides compact representation of a URL. The URL is
    /// first parsed to determine the URL scheme and whether the URL is valid.
    /// If the URL is valid then only the authority + path and query are stored in
    /// the string and the scheme is provided separately in the Scheme member.
    /// This class implements IJsonReaderWriter, IRandomize, ICloneable, IComparable,
    /// IComparable<UrlCompact>, and IEquatable<UrlCompact>
    /// </summary>
    [Serializable]
    [CPDataContract((ushort)BackEndDataObjectTypes.UrlCompact)]
    [DataContract]
    public class UrlCompact : BaseVersionedData, ICloneable, IComparable, IComparable<UrlCompact>, IEquatable<UrlCompact>, IJsonReaderWriter, IJsonReaderWriterDictionary, IKey, IRandomize
    {
        /// <summary>
        /// Current version of this object.
        /// </summary>
        public override byte CurrentVersion { get => CurrentVersionValue; }

        #region constructors/destructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public UrlCompact() : base()
        {
        }

        /// <summary>
        /// Constructor that accepts a URL.
        /// </summary>
        /// <param name="url"></param>
        public UrlCompact(string url) : this() => Parse(url);

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="copyFrom"></param>
        public UrlCompact(UrlCompact copyFrom) : base(copyFrom)
        {
            _isValidUrl = copyFrom._isValidUrl;
            _scheme = copyFrom._scheme;
            _url = copyFrom._url;
        }

        #endregion

        /// <summary>
        /// Current version of this object.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// http URL scheme.
        /// </summary>
        public const string SchemeHttp = "http";

        /// <summary>
        /// https URL scheme.
        /// </summary>
        public const string SchemeHttps = "https";

        /// <summary>
        /// ftp URL scheme.
        /// </summary>
        public const string SchemeFtp = "ftp";

        /// <summary>
        /// ftps URL scheme.
        /// </summary>
        public const string SchemeFtps = "ftps";

        /// <summary>
        /// File URL scheme.
        /// </summary>
        public const string SchemeFile = "file";

        /// <summary>
        /// mqtt URL scheme.
        /// </summary>
        public const string SchemeMqtt = "mqtt";

        /// <summary>
        /// mqtts URL scheme.
        /// </summary>
        public const string SchemeMqtts = "mqtts";

        /// <summary>
        /// Sftp URL scheme.
        /// </summary>
        public const string SchemeSftp = "sftp";

        /// <summary>
        /// Ssh URL scheme.
        /// </summary>
        public const string SchemeSsh = "ssh";

        /// <summary>
        /// Ssl URL scheme.
        /// </summary>
        public const string SchemeSsl = "ssl";

        /// <summary>
        /// Tcp URL scheme.
        /// </summary>
        public const string SchemeTcp = "tcp";

        /// <summary>
        /// Tls URL scheme.
        /// </summary>
        public const string SchemeTls = "tls";

        /// <summary>
        /// Ws URL scheme.
        /// </summary>
        public const string SchemeWs = "ws";

        /// <summary>
        /// Wss URL scheme.
        /// </summary>
        public const string SchemeWss = "wss";

        /// <summary>
        /// MailTo URL scheme.
        /// </summary>
        public const string SchemeMailTo = "mailto";

        /// <summary>
        /// NetTcp URL scheme.
        /// </summary>
        public const string SchemeNetTcp = "net.tcp";

        /// <summary>
        /// HTTP default port.
        /// </summary>
        public const short DefaultPortHttp = 80;

        /// <summary>
        /// HTTPS default port.
        /// </summary>
        public const short DefaultPortHttps = 443;

        /// <summary>
        /// FTP default port.
        /// </summary>
        public const short DefaultPortFtp = 21;

        /// <summary>
        /// FTPS default port.
        /// </summary>
        public const short DefaultPortFtps = 990;

        /// <summary>
        /// MQTT default port.
        /// </summary>
        public const short DefaultPortMqtt = 1883;

        /// <summary>
        /// MQTTS default port.
        /// </summary>
        public const short DefaultPortMqtts = 8883;

        /// <summary>
        /// SFTP default port.
        /// </summary>
        public const short DefaultPortSftp = 22;

        /// <summary>
        /// SSH default port.
        /// </summary>
        public const short DefaultPortSsh = 22;

        /// <summary>
        /// SSL default port.
        /// </summary>
        public const short DefaultPortSsl = 443;

        /// <summary>
        /// WS default port.
        /// </summary>
        public const short DefaultPortWs = 80;

        /// <summary>
        /// WSS default port.
        /// </summary>
        public const short DefaultPortWss = 443;

        /// <summary>
        /// The class name of this class.
        /// </summary>
        public const string ClassName = "UrlCompact";

        #region Randomize

        /// <summary>
        /// The RandomizeUrlCompact payload version randomize key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter($"{ClassName}.Version", CurrentVersionValue);

        /// <summary>
        /// Randomize payload host key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter($"{ClassName}.Host", RandomizeStringCase.Proper, minLength: 5, maxLength: 10);

        /// <summary>
        /// Randomize payload assign to full host key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeAssignToFullHost = new RandomizeParameter($"{ClassName}.AssignToFullHost", 0);

        /// <summary>
        /// Randomize payload http/https scheme key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHttpsScheme = new RandomizeParameter($"{ClassName}.HttpsScheme", 0, 0, 0, 0, 1);

        /// <summary>
        /// Randomize payload path key.
        /// </summary>
        private static readonly RandomizeParameter RandomizePath = new EnglishStringRandomizeParameter($"{ClassName}.Path", minLength: 0, maxLength: 10);

        /// <summary>
        /// Randomize payload scheme key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeScheme = new RandomizeParameter($"{ClassName}.Scheme", "");

        /// <summary>
        /// These strings must stay identical to the names given to the RandomizeParameter fields
        /// above.
        /// </summary>
        public const string RandomizeAssignToFullHostKey = $"{ClassName}.AssignToFullHost";
        public const string RandomizeHostKey = $"{ClassName}.Host";
        public const string RandomizeHttpsSchemeKey = $"{ClassName}.HttpsScheme";
        public const string RandomizePathKey = $"{ClassName}.Path";
        public const string RandomizeSchemeKey = $"{ClassName}.Scheme";
        public const string RandomizeVersionKey = $"{ClassName}.Version";

        #endregion

        /// <summary>
        /// URL scheme types.
        /// The valid values are from 0 to 16 but may change in the future so range should be checked
        /// </summary>
        public enum SchemeType
        {
            /// <summary>
            /// http scheme.
            /// </summary>
            Http,
            /// <summary>
            /// https scheme.
            /// </summary>
            Https,
            /// <summary>
            /// ftp scheme.
            /// </summary>
            Ftp,
            /// <summary>
            /// ftps scheme.
            /// </summary>
            Ftps,
            /// <summary>
            /// net.tcp scheme.
            /// </summary>
            NetTcp,
            /// <summary>
            /// mailto scheme.
            /// </summary>
            MailTo,
            /// <summary>
            /// file scheme.
            /// </summary>
            File,
            /// <summary>
            /// ssh scheme.
            /// </summary>
            Ssh,
            /// <summary>
            /// sftp scheme.
            /// </summary>
            Sftp,
            /// <summary>
            /// any other URL scheme.
            /// </summary>
            Other = 0x09,
            /// <summary>
            /// WebSockets scheme.
            /// </summary>
            Ws,
            /// <summary>
            /// Secure WebSockets scheme.
            /// </summary>
            Wss,
            /// <summary>
            /// mqtt scheme.
            /// </summary>
            Mqtt,
            /// <summary>
            /// mqtts scheme.
            /// </summary>
            Mqtts,
            /// <summary>
            /// tcp scheme.
            /// </summary>
            Tcp,
            /// <summary>
            /// tls scheme.
            /// </summary>
            Tls,
            /// <summary>
            /// ssl scheme.
            /// </summary>
            Ssl,
            /// <summary>
            /// None or unknown URL scheme.
            /// </summary>
            None = 0xFF
        }

        #region Serialization

        /// <summary>
        /// Number of elements in the JSON array form.
        /// </summary>
        private const int JsonSizeV1 = 4;

        // JSON keys
        private const string JsonKeyIsValidUrl = "X";
        private const string JsonKeyScheme = "S";
        private const string JsonKeyUrl = "U";
        private const string JsonKeySerializationUrl = "SU";

        // CPBinary keys
        private const byte ByteKeyIsValidUrl = 1;
        private const byte ByteKeyScheme = 2;
        private const byte ByteKeyUrl = 3;
        private const byte ByteKeySerializationUrl = 4;

        // Limits
        private const int UrlMaxLength = 1024;
        /// <summary>
        /// Twice the stored URL limit (2048), because this value is a full URL that still has to go
        /// through Parse.
        /// </summary>
        private const int SerializationUrlMaxLength = 2 * UrlMaxLength;

        #endregion

        #region Properties

        /// <summary>
        /// Returns the authority portion of the URL (everything between
        /// the double-slash after the scheme's colon and the first
        /// occurance of a colon or character from the StartOfUrlPathCharacters char array).
        /// Returns null if IsValidUrl is false or the authority is empty. For the Other scheme,
        /// whose stored URL keeps its scheme, the parsed address gives the authority, which is
        /// empty rather than null when the address has none.
        /// </summary>
        public string? Authority
        {
            get
            {
                string? authority = null;
                if (_isValidUrl)
                {
                    string? url = _scheme == (byte)SchemeType.Other && Uri.TryCreate(_url, UriKind.Absolute, out var uri) ? uri.Authority : _url;
                    // Finds the first path-start character. A value above 0 gives the prefix, -1
                    // gives the whole string, and 0 (nothing before it) leaves the result null.
                    int colon = url?.IndexOfAny(UrlUtility.StartOfUrlPathCharacters) ?? -1;
                    if (colon > 0)
                    {  // URL is authority:rest...
                        authority = url!.Substring(0, colon);
                    }
                    else if (-1 == colon)
                    {
                        authority = url;
                    }
                }
                return authority;
            }
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the full URL including scheme.
        /// </summary>
        [DataMember]
        public string FullUrl
        {
            get => IsValidUrlAndKnownScheme
                    ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", SchemeString, _url ?? string.Empty)
                    : _url ?? string.Empty;
            set => Parse(value);
        }

        public string? Host
        {
            get
            {
                var host = Authority;

                if (host is not null)
                {
                    // Strips a port, e.g. "example.com:8080" becomes "example.com". A colon at
                    // index 0 is left untouched.
                    var portIndex = host.IndexOf(':');

                    if (portIndex > 0)
                    {
                        host = host.Substring(0, portIndex);
                    }
                }

                return host;
            }
            set
            {
            }
        }

        /// <summary>
        /// Returns true if Scheme is SchemeType.Https
        /// </summary>
        public bool IsSchemeHttps => _scheme == (byte)SchemeType.Https;

        /// <summary>
        /// Returns true if Scheme is SchemeType.Ftps
        /// </summary>
        public bool IsSchemeFtps => _scheme == (byte)SchemeType.Ftps;

        /// <summary>
        /// Returns true if Scheme is SchemeType.Sftp
        /// </summary>
        public bool IsSchemeSftp => _scheme == (byte)SchemeType.Sftp;

        /// <summary>
        /// Returns true if scheme is Web Socket.
        /// </summary>
        public bool IsSchemeWs => _scheme == (byte)SchemeType.Ws;

        /// <summary>
        /// Returns true if Scheme is secure Web Socket.
        /// </summary>
        public bool IsSchemeWss => _scheme == (byte)SchemeType.Wss;

        /// <summary>
        /// If true, then the URL has a scheme and authority (which may
        /// itself be an IP address.)
        /// </summary>
        [CPMember((byte)ByteKeyIsValidUrl, JsonKey = JsonKeyIsValidUrl)]
        public bool IsValidUrl
        {
            get => _isValidUrl;
            set => _isValidUrl = value;
        }

        /// <summary>
        /// If true, both the IsValidUrl and known scheme checks are passed.
        /// </summary>
        public bool IsValidUrlAndKnownScheme => _isValidUrl && _scheme != (byte)SchemeType.Other;

        /// <summary>
        /// Returns the path 
        /// </summary>
        public string? PathAndQuery
        {
            get
            {
                string? pathAndQuery = null;
                if (_isValidUrl)
                {
                    // Skips one leading '/', so "example.com/a?b" gives "a?b". "example.com/"
                    // gives null because nothing follows the slash.
                    int urlStart = _url?.IndexOfAny(UrlUtility.StartOfUrlPathCharacters) ?? -1;
                    if (urlStart >= 0)
                    {
                        if (_url![urlStart] == '/')
                            ++urlStart;

                        if (urlStart < _url.Length)
                            pathAndQuery = _url.Substring(urlStart);
                    }
                }
                return pathAndQuery;
            }
        }

        /// <summary>
        /// URL scheme, as a SchemeType value.
        /// </summary>
        public byte Scheme
        {
            get => _scheme;
            internal set
            {
                // Values above Other (9) are ignored, so None and every code from Ws upward cannot
                // be set through this property.
                if (value >= 0 && value <= (byte)SchemeType.Other)
                {
                    _scheme = value;
                }
            }
        }

        /// <summary>
        /// For serialization purposes as when serializing it was throwing out
        /// as a byte could not cast the byte value of the enum into am enum value
        /// so serialization would fail 
        /// </summary>
        [CPMember((byte)ByteKeyScheme, JsonKey = JsonKeyScheme, TypeOverride = typeof(SchemeType), Name = "Scheme")]
        public byte SchemeForSerialization
        {
            // No range check, so any stored byte, None included, round-trips through
            // serialization.
            get => _scheme;
            set => _scheme = value;
        }

        /// <summary>
        /// If the URL is valid, it returns 'scheme://authority'.
        /// Otherwise it returns an empty string.
        /// </summary>
        public string SchemeAuthority => _isValidUrl ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", SchemeString, Authority ?? string.Empty) : string.Empty;

        /// <summary>
        /// If the URL is valid, it returns 'scheme://host'.
        /// Otherwise it returns an empty string.
        /// </summary>
        public string SchemeHost => _isValidUrl ? string.Format(CultureInfo.InvariantCulture, "{0}://{1}", SchemeString, Host ?? string.Empty) : string.Empty;

        /// <summary>
        /// URL scheme, defaults to an empty string.
        /// </summary>
        public string SchemeString => GetSchemeString(_scheme);

        /// <summary>
        /// URL without its scheme and default port, or the whole URL string when it could not be parsed.
        /// This member does not need to be accessed through get or set; it is public for
        /// serialization purposes only.
        /// </summary>
        [CPMember(ByteKeyUrl, JsonKey = JsonKeyUrl, Max = (ulong)UrlMaxLength)]
        public string? Url
        {
            get => _url;
            // Setting goes through ConfigParameter.SetMember with the 1024-character limit. Parse
            // and the JSON readers assign through this property for that reason.
            set => ConfigParameter.SetMember(ref _url, value, UrlMaxLength, $"{ClassName}.Url", ConfigParameter.SetMemberOptions.Default);
        }

        /// <summary>
        /// For serialization purposes only: setting it parses the given full URL,
        /// getting it always returns null.
        /// </summary>
        [CPMember(ByteKeySerializationUrl, JsonKey = JsonKeySerializationUrl, Max = (ulong)SerializationUrlMaxLength)]
        public string? SerializationUrl
        {
            // Write-only in effect: reads are always null, and setting it re-parses, which
            // replaces the scheme, URL and validity.
            get => null;
            set
            {
                if (value is not null)
                {
                    Parse(value);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns an IDictionary of RandomizeParameters given a version to generate against and the master IDictionary.
        /// </summary>
        /// <remarks>
        /// Will always return a RandomizeVersion parameter with the target version to override what is in the current version in the master.
        /// If filterDuplicates is passed in as true, then any other parameters not relative to this current version are going to
        /// be returned in the master as is.
        /// </remarks>
        /// <param name="version">The version to override to.</param>
        /// <param name="parameters">The master IDictionary of RandomizeParameters.</param>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
            => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        /// <summary>
        /// Get URL scheme string from its numeric value
        /// </summary>
        /// <param name="scheme">URL scheme numeric value</param>
        /// <returns>lowercase URL scheme string. Empty string if input is not a valid numeric value</returns>
        public static string GetSchemeString(byte scheme) => ((SchemeType)scheme) switch
        {
            SchemeType.Http => SchemeHttp,
            SchemeType.Https => SchemeHttps,
            SchemeType.Ftp => SchemeFtp,
            SchemeType.Ftps => SchemeFtps,
            SchemeType.File => SchemeFile,
            SchemeType.MailTo => SchemeMailTo,
            SchemeType.Mqtt => SchemeMqtt,
            SchemeType.Mqtts => SchemeMqtts,
            SchemeType.NetTcp => SchemeNetTcp,
            SchemeType.Sftp => SchemeSftp,
            SchemeType.Ssh => SchemeSsh,
            SchemeType.Ssl => SchemeSsl,
            SchemeType.Tcp => SchemeTcp,
            SchemeType.Tls => SchemeTls,
            SchemeType.Ws => SchemeWs,
            SchemeType.Wss => SchemeWss,
            _ => string.Empty
        };

        /// <summary>
        /// Returns the host, the port unless it is the default one, and the path and query of the specified URL.
        /// </summary>
        private static string GetParsedUrl(Uri result, string url, int defaultPort = 0)
        {
            var stringBuilder = new StringBuilder(url.Length);
            var port = result.Port;
            var pathAndQuery = UrlUtility.GetPathAndQueryFromUrl(url);

            stringBuilder.Append(result.Host);

            if (port > 0 && port != defaultPort)
            {
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, ":{0}", port);
            }

            if (pathAndQuery is not null && pathAndQuery.Length > 1)
            {
                stringBuilder.Append(pathAndQuery);
            }

            return stringBuilder.ToString();
        }

        #endregion

        #region Private variables

        private bool _isValidUrl;

        private byte _scheme;

        private string? _url;

        #endregion

        #region ICloneable Implementation

        /// <summary>
        /// Clone the URL.
        /// </summary>
        public object Clone() => new UrlCompact(this);

        #endregion

        #region IComparable Implementation

        /// <summary>
        /// Compare based on the URL then on the scheme
        /// </summary>
        /// <param name="obj">The other object</param>
        /// <returns>an integer specifying the comparison result (-1, 0, or 1)</returns>
        public int CompareTo(object? obj)
        {
            // A non-UrlCompact argument becomes null and reaches the ArgumentException in the
            // typed overload.
            var other = obj as UrlCompact;
            return CompareTo(other);
        }

        #endregion

        #region IComparable<UrlCompact> Implementation

        /// <summary>
        /// Compare based on the URL then on the scheme.
        /// </summary>
        /// <param name="other">the other URL object</param>
        /// <returns>an integer specifying the comparison result</returns>
        public int CompareTo(UrlCompact? other)
        {
            var result = 0;

            if (other is not null)
            {
                if (_url is not null)
                {
                    if (other._url is not null)
                    {
                        // Stored URLs are compared ignoring case, with the scheme only as a
                        // tie-break. A null URL sorts before a non-null one, and two nulls compare
                        // equal.
                        result = string.Compare(_url, other._url, StringComparison.OrdinalIgnoreCase);
                        if (result == 0)
                        {
                            result = _scheme.CompareTo(other.Scheme);
                        }
                    }
                    else
                    {
                        result = 1;
                    }
                }
                else if (other._url is not null)
                {
                    result = -1;
                }
            }
            else
            {
                // Null is rejected rather than ordered.
                throw new ArgumentException("The other object was not an 'UrlCompact' object.");
            }

            return result;
        }

        #endregion

        #region IEquatable<UrlCompact> Implementation

        /// <summary>
        /// Equality test based on the base class data and the key.
        /// </summary>
        /// <param name="other">the other object</param>
        /// <returns>true if the other object is equal to this, false if not</returns>
        public bool Equals(UrlCompact? other) => other is not null && base.Equals(other) && this.Key.Equals(other.Key);

        #endregion

        #region Overrides of Object

        /// <summary>
        /// Hash code.
        /// </summary>
        /// <returns>The hashcode.</returns>
        public override int GetHashCode() => FullUrl.GetHashCode();

        /// <summary>
        /// Stringified version of this object.
        /// <returns>Stringified version of this object.</returns>
        /// </summary>
        public override string ToString() => FullUrl;

        #endregion

        #region IBinaryReaderWriter Implementation

        /// <summary>
        /// Write all the data to the writer - BinaryWriter.
        /// </summary>
        /// <param name="writer">where to write the value</param>
        public override void Write(BinaryWriter writer)
        {
            // Binary order is the base data, then scheme, URL and validity. The binary Read below
            // must follow the same order.
            base.Write(writer);
            writer.Write(_scheme);
            BinaryFileUtility.WriteVarString2(writer, _url);
            writer.Write(_isValidUrl);
        }

        #endregion

        #region IJsonReaderWriter Implementation

        /// <summary>
        /// Write all the data to the writer.
        /// </summary>
        /// <param name="writer">where to write the value</param>
        public void Write(out JsonObject writer)
        {
            // Fixed 4-element array: version, scheme, URL, validity. Read checks the same size.
            var container = new List<JsonObject>(capacity: JsonSizeV1)
            {
                new JsonObject(Version),
                new JsonObject(_scheme),
                new JsonObject(_url),
                new JsonObject(_isValidUrl)
            };
            writer = new JsonObject(container);
        }

        /// <summary>
        /// Read all the data from the reader.
        /// </summary>
        /// <param name="reader">where to read the value from</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _scheme = reader.ReadByte();
            // Reads straight into the field, so the UrlMaxLength check in the Url setter is not
            // applied here.
            BinaryFileUtility.ReadVarString2(reader, ref _url);
            _isValidUrl = reader.ReadBoolean();
        }

        public void Read(JsonObject reader)
        {
            reader.ValidateArray(JsonSizeV1);

            var values = reader.ArrayObject!;
            var index = 0;
            this.Version = (byte)values[index++].IntegerObject;
            _scheme = (byte)values[index++].IntegerObject;
            // Assigned through Url so the length limit applies.
            this.Url = values[index++].StringObject;
            _isValidUrl = values[index++].BooleanObject;
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);

            var serializer = new JsonSerializationBuilder(writer);
            // The defaults here (Http, null, 1) must match the ones used in the dictionary Read,
            // or an omitted entry would read back as a different value.
            _ = serializer
                .AddEntry(JsonKeyScheme, _scheme, defaultValue: (byte)SchemeType.Http)
                .AddEntry(JsonKeyUrl, _url, defaultValue: null)
                .AddEntry(JsonKeyIsValidUrl, (this._isValidUrl ? 1 : 0), defaultValue: 1)
                ;
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            base.Read(reader);

            var deserializer = new JsonDeserializer(reader);
            _scheme = deserializer.GetByte(JsonKeyScheme, (byte)SchemeType.Http);
            this.Url = deserializer.GetString(JsonKeyUrl, null);
            // Validity is stored as 1 or 0. Only 1 means true, and a missing entry counts as true.
            _isValidUrl = deserializer.GetByte(JsonKeyIsValidUrl, 1) == 1;
        }

        #endregion

        #region IRandomize Implementation

        /// <summary>
        /// Will set randomized values unless a field is incompatible with the passed in version.
        /// </summary>
        /// <param name="parameters"></param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var assignToFullHost = RandomizeUtility.RandomBoolean(parameters, RandomizeAssignToFullHost);
            var url = assignToFullHost ? "{1}" : "www.{1}.com";
            var scheme = RandomizeUtility.RandomString(parameters, RandomizeScheme);
            // A non-empty Scheme parameter overrides the http/https draw.
            var randomScheme = string.IsNullOrEmpty(scheme) ? (RandomizeUtility.RandomBoolean(parameters, RandomizeHttpsScheme) ? SchemeHttps : SchemeHttp) : scheme;

            this.Parse(string.Format(CultureInfo.InvariantCulture, "{0}://" + url + "/{2}",
                                                randomScheme,
                                                RandomizeUtility.RandomString(parameters, RandomizeHost),
                                                RandomizeUtility.RandomString(parameters, RandomizePath)));
        }

        #endregion

        /// <summary>
        /// Sets this instance to its initial state.
        /// </summary>
        public void Clear()
        {
            _isValidUrl = false;
            // Uses None (0xFF) as the empty scheme, which differs from the default field value 0
            // (Http) of a new instance.
            _scheme = 0xFF;
            _url = null;
        }

        /// <summary>
        /// The parser first tries to create a .NET URI object using the URL string. If that fails,
        /// then the URL's validity bit is set to false and the entire URL string is stored in an uninterpreted
        /// way. If the URL is valid, then the scheme is stored separately from the URL, which is the rest of
        /// the URL string.
        /// </summary>
        /// <param name="url">string URL</param>
        /// <returns>True if the url is distilled, false if it couldn't be -- all parts of the url were stored as is.</returns>
        public bool Parse(string url)
        {
            // The scheme is reset to None (0xFF) first, so a null or unparsable input never keeps
            // the previous scheme.
            _scheme = 0xFF;

            if (url is null)
            {
                _isValidUrl = false;
                this.Url = null;
                return false;
            }

            // Only absolute URIs are accepted. A relative form such as "host/path/file.css" fails
            // and is stored verbatim with IsValidUrl false.
            _isValidUrl = Uri.TryCreate(url, UriKind.Absolute, out Uri result);
            if (_isValidUrl)
            {
                string? scheme = result.Scheme;
                // Uri reports the scheme in lowercase, which matches the lowercase constants.
                switch (scheme)
                {
                    case SchemeHttp:
                        _scheme = (byte)SchemeType.Http;
                        this.Url = GetParsedUrl(result, url, DefaultPortHttp);
                        break;
                    case SchemeHttps:
                        _scheme = (byte)SchemeType.Https;
                        this.Url = GetParsedUrl(result, url, DefaultPortHttps);
                        break;
                    case SchemeFtp:
                        _scheme = (byte)SchemeType.Ftp;
                        this.Url = GetParsedUrl(result, url, DefaultPortFtp);
                        break;
                    case SchemeFtps:
                        _scheme = (byte)SchemeType.Ftps;
                        this.Url = GetParsedUrl(result, url, DefaultPortFtps);
                        break;
                    case SchemeMqtt:
                        _scheme = (byte)SchemeType.Mqtt;
                        this.Url = GetParsedUrl(result, url, DefaultPortMqtt);
                        break;
                    case SchemeMqtts:
                        _scheme = (byte)SchemeType.Mqtts;
                        this.Url = GetParsedUrl(result, url, DefaultPortMqtts);
                        break;
                    case SchemeSftp:
                        _scheme = (byte)SchemeType.Sftp;
                        this.Url = GetParsedUrl(result, url, DefaultPortSftp);
                        break;
                    case SchemeSsh:
                        _scheme = (byte)SchemeType.Ssh;
                        this.Url = GetParsedUrl(result, url, DefaultPortSsh);
                        break;
                    case SchemeSsl:
                        _scheme = (byte)SchemeType.Ssl;
                        this.Url = GetParsedUrl(result, url, DefaultPortSsl);
                        break;
                    case SchemeWs:
                        _scheme = (byte)SchemeType.Ws;
                        this.Url = GetParsedUrl(result, url, DefaultPortWs);
                        break;
                    case SchemeWss:
                        _scheme = (byte)SchemeType.Wss;
                        this.Url = GetParsedUrl(result, url, DefaultPortWss);
                        break;
                    // Tcp and tls have no default port (0), so any explicit positive port is kept.
                    case SchemeTcp:
                        _scheme = (byte)SchemeType.Tcp;
                        this.Url = GetParsedUrl(result, url);
                        break;
                    case SchemeTls:
                        _scheme = (byte)SchemeType.Tls;
                        this.Url = GetParsedUrl(result, url);
                        break;
                    // Unknown schemes keep the whole original string, scheme included.
                    // IsValidUrlAndKnownScheme is then false, so FullUrl returns it without adding
                    // a prefix.
                    default:
                        _scheme = (byte)SchemeType.Other;
                        this.Url = url;
                        break;
                }
            }
            else
            {
                // URL isn't a valid absolute form such as "host/path/file.css", so assume it belongs to the
                // parent page's scheme, domain, etc.
                this.Url = url;
            }
            return _isValidUrl;
        }

        #region IKey

        /// <summary>
        /// Gets key based on FullUrl.
        /// </summary>
        public object Key => FullUrl;

        #endregion
    }
}
