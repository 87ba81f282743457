using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
// ReSharper disable UnusedMember.Global

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// The Bad log data.
    /// </summary>
    public class BadLogData : BaseVersionedData, IEquatable<BadLogData>, IRandomize
    {
        /// <summary>
        /// The current version value.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// The class name
        /// </summary>
        public const string ClassName = "BadLogData";

        /// <summary>
        /// The randomize client id key.
        /// </summary>
        public const string RandomizeClientIdKey = ClassName + ".ClientId";

        /// <summary>
        /// The randomize exception message key.
        /// </summary>
        public const string RandomizeExceptionMessageKey = ClassName + ".ExceptionMessage";

        /// <summary>
        /// The randomize exception stack trace key.
        /// </summary>
        public const string RandomizeExceptionStackTraceKey = ClassName + ".ExceptionStackTrace";

        /// <summary>
        /// The randomize timestamp key.
        /// </summary>
        public const string RandomizeTimestampKey = ClassName + ".Timestamp";

        /// <summary>
        /// The randomize URL key.
        /// </summary>
        public const string RandomizeUrlKey = ClassName + ".Url";

        /// <summary>
        /// The randomize URL referrer key.
        /// </summary>
        public const string RandomizeUrlReferrerKey = ClassName + ".UrlReferrer";

        /// <summary>
        /// The randomize user agent key.
        /// </summary>
        public const string RandomizeUserAgentKey = ClassName + ".UserAgent";

        /// <summary>
        /// The randomize user host address key.
        /// </summary>
        public const string RandomizeUserHostAddressKey = ClassName + ".UserHostAddress";

        /// <summary>
        /// The randomize version key.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        #region Private Fields

        private DateTime _timestamp;
        private int _clientId;
        private string _exceptionMessage;
        private string _exceptionStackTrace;
        private string _url;
        private string _urlReferrer;
        private string _userAgent;
        private string _userHostAddress;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Gets or sets the ClientId.
        /// </summary>
        public int ClientId
        {
            get => _clientId;
            set => _clientId = value;
        }

        /// <summary>
        /// Gets or sets the ExceptionMessage.
        /// </summary>
        public string ExceptionMessage
        {
            get => _exceptionMessage;
            // The length limit follows the string form Write uses for this field: version 3 and
            // later use WriteVarString2 and allow 1024 characters, older versions use
            // WriteVarString1 and allow 255. Version has to be set before this property, or the
            // wrong limit is applied.
            set => ConfigParameter.SetMember(ref _exceptionMessage, value, Version > 2 ? 1024 : 255, RandomizeExceptionMessageKey);
        }

        /// <summary>
        /// Gets or sets the ExceptionStackTrace.
        /// </summary>
        public string ExceptionStackTrace
        {
            get => _exceptionStackTrace;
            set => ConfigParameter.SetMember(ref _exceptionStackTrace, value, 1024, RandomizeExceptionStackTraceKey);
        }

        /// <summary>
        /// Gets or sets the Timestamp.
        /// </summary>
        public DateTime Timestamp
        {
            get => _timestamp;
            set => _timestamp = value;
        }

        /// <summary>
        /// Gets or sets the Url.
        /// </summary>
        public string Url
        {
            get => _url;
            // The URL is trimmed before the 1024-character limit is applied. The same applies to
            // the referrer and the host address.
            set => ConfigParameter.SetMember(ref _url, value, 1024, RandomizeUrlKey, ConfigParameter.SetMemberOptions.Trim);
        }

        /// <summary>
        /// Gets or sets the UrlReferrer.
        /// </summary>
        public string UrlReferrer
        {
            get => _urlReferrer;
            set => ConfigParameter.SetMember(ref _urlReferrer, value, 1024, RandomizeUrlReferrerKey, ConfigParameter.SetMemberOptions.Trim);
        }

        /// <summary>
        /// Gets or sets the UserAgent.
        /// </summary>
        public string UserAgent
        {
            get => _userAgent;
            set => ConfigParameter.SetMember(ref _userAgent, value, 255, RandomizeUserAgentKey);
        }

        /// <summary>
        /// Gets or sets the UserHostAddress.
        /// </summary>
        public string UserHostAddress
        {
            get => _userHostAddress;
            set => ConfigParameter.SetMember(ref _userHostAddress, value, 64, RandomizeUserHostAddressKey, ConfigParameter.SetMemberOptions.Trim);
        }


        /// <summary>
        /// Gets the current version.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BadLogData" /> class.
        /// </summary>
        public BadLogData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BadLogData" /> class.
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="url">
        /// The URL.
        /// </param>
        /// <param name="urlReferrer">
        /// The URL referrer.
        /// </param>
        /// <param name="userAgent">
        /// The user agent.
        /// </param>
        /// <param name="ipAddress">
        /// The IP address.
        /// </param>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        /// <param name="ex">
        /// The exception.
        /// </param>
        public BadLogData(DateTime timestamp, string url, string urlReferrer, string userAgent, string ipAddress, int clientId, Exception ex)
        {
            Init(timestamp, url, urlReferrer, userAgent, ipAddress, clientId, ex);
        }

        /// <summary>
        /// Initializes the object
        /// </summary>
        /// <param name="timestamp">
        /// The timestamp.
        /// </param>
        /// <param name="url">
        /// The URL.
        /// </param>
        /// <param name="urlReferrer">
        /// The URL referrer.
        /// </param>
        /// <param name="userAgent">
        /// The user agent.
        /// </param>
        /// <param name="ipAddress">
        /// The IP address.
        /// </param>
        /// <param name="clientId">
        /// The client id.
        /// </param>
        /// <param name="ex">
        /// The Exception.
        /// </param>
        private void Init(DateTime timestamp, string url, string urlReferrer, string userAgent, string ipAddress, int clientId, Exception ex)
        {
            // This builds text such as "InvalidOperationException - Bad state (inner=IOException -
            // Disk full)". Only the first inner exception is included, not any deeper ones. A null
            // exception throws here.
            string exceptionMessage = ex.GetType().Name + @" - " + ex.Message;
            // StackTrace is null for an exception that was never thrown. The empty string keeps
            // the appended "(inner=...)" text well formed.
            string exceptionStackTrace = ex.StackTrace ?? string.Empty;
            Exception innerException = ex.InnerException;
            if (innerException != null)
            {
                exceptionMessage += $" (inner={innerException.GetType().Name} - {innerException.Message})";
                exceptionStackTrace += " (inner=" + (innerException.StackTrace ?? string.Empty) + @")";
            }

            // The client id and timestamp have no limits, so they are stored directly. The strings
            // go through their property setters so that each length limit and trim option is
            // applied.
            _clientId = clientId;
            ExceptionMessage = exceptionMessage;
            ExceptionStackTrace = exceptionStackTrace;
            _timestamp = timestamp;
            Url = url;
            UrlReferrer = urlReferrer;
            UserAgent = userAgent;
            UserHostAddress = ipAddress;
        }

        #endregion Constructor

        #region Versioning

        /// <summary>
        /// Gets the version parameters based on the version
        /// </summary>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        /// <returns>
        /// The randomize parameters based on the version
        /// </returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // This passes in this class's current version and version key, so the shared helper
            // can resolve the parameters for the requested record version.
            IDictionary<string, RandomizeParameter> localParameters = RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
            return localParameters;
        }

        #endregion Versioning

        #region IO Binary

        /// <summary>
        /// Implemented by inheriting classes that will write to a binary file writer.
        /// </summary>
        /// <param name="writer">
        /// The binary file writer.
        /// </param>
        public override void Write(BinaryWriter writer)
        {
            // The base class writes its part first, so Version is read only after it, and Read
            // must follow the same order.
            base.Write(writer);
            byte version = Version;

            BinaryFileUtility.WriteDateTime(writer, _timestamp);
            writer.Write(_clientId);
            BinaryFileUtility.WriteVarString1(writer, _userHostAddress);
            // Records older than version 2 still had a string in this position. An empty
            // placeholder is written so these records keep the layout that Read expects.
            if (version < 2)
            {
                BinaryFileUtility.WriteVarString1(writer, string.Empty);
            }

            BinaryFileUtility.WriteVarString1(writer, _userAgent);
            BinaryFileUtility.WriteVarString2(writer, _url);
            BinaryFileUtility.WriteVarString2(writer, _urlReferrer);
            // From version 3 the exception message is written with WriteVarString2, to match its
            // larger length limit.
            if (version > 2)
            {
                BinaryFileUtility.WriteVarString2(writer, _exceptionMessage);
            }
            else
            {
                BinaryFileUtility.WriteVarString1(writer, _exceptionMessage);
            }

            BinaryFileUtility.WriteVarString2(writer, _exceptionStackTrace);
            // The end-of-record marker closes each record, and ReadEndOfRecord consumes it when
            // reading.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Implemented by inheriting classes that will read from a binary file reader.
        /// </summary>
        /// <param name="reader">
        /// The binary file reader.
        /// </param>
        public override void Read(BinaryReader reader)
        {
            // Every field must be read in exactly the order and string form that Write used for
            // the same version, or every later field is misread.
            base.Read(reader);
            byte version = Version;

            BinaryFileUtility.ReadDateTime(reader, ref _timestamp);
            _clientId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _userHostAddress);
            // The pre-version-2 value is read only to move past it, and is then discarded.
            string obsoleteValue = null;
            if (version < 2)
            {
                BinaryFileUtility.ReadVarString1(reader, ref obsoleteValue);
            }

            BinaryFileUtility.ReadVarString1(reader, ref _userAgent);
            BinaryFileUtility.ReadVarString2(reader, ref _url);
            BinaryFileUtility.ReadVarString2(reader, ref _urlReferrer);
            if (version > 2)
            {
                BinaryFileUtility.ReadVarString2(reader, ref _exceptionMessage);
            }
            else
            {
                BinaryFileUtility.ReadVarString1(reader, ref _exceptionMessage);
            }

            BinaryFileUtility.ReadVarString2(reader, ref _exceptionStackTrace);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion #region IO Binary

        #region IEquatable<BadLogData>

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        /// <returns>
        /// true when objects are equal
        /// </returns>
        public bool Equals(BadLogData other)
        {
            // The strings are compared ordinally and case-sensitively, and two null strings count
            // as equal.
            bool result = base.Equals(other) && _timestamp.Equals(other._timestamp) && _clientId.Equals(other._clientId) && string.Equals(_exceptionMessage, other._exceptionMessage) && string.Equals(_exceptionStackTrace, other._exceptionStackTrace) && string.Equals(_url, other._url) && string.Equals(_urlReferrer, other._urlReferrer) && string.Equals(_userAgent, other._userAgent) && string.Equals(_userHostAddress, other._userHostAddress);
            return result;
        }

        #endregion IEquatable<BadLogData>

        #region IRandomize Members

        /// <summary>
        /// Randomize the data considering the specified parameters.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is assigned first because the ExceptionMessage setter picks its length limit
            // from Version.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _timestamp = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp);
            _clientId = RandomizeUtility.RandomInt(parameters, RandomizeClientId);
            ExceptionMessage = RandomizeUtility.RandomString(parameters, RandomizeExceptionMessage);
            ExceptionStackTrace = RandomizeUtility.RandomString(parameters, RandomizeExceptionStackTrace);
            Url = RandomizeUtility.RandomString(parameters, RandomizeUrl);
            UrlReferrer = RandomizeUtility.RandomString(parameters, RandomizeUrlReferrer);
            UserAgent = RandomizeUtility.RandomString(parameters, RandomizeUserAgent);
            UserHostAddress = RandomizeUtility.RandomString(parameters, RandomizeUserHostAddress);
        }

        #endregion

        #region Randomize parameters

        /// <summary>
        /// Each parameter is built with its matching Randomize...Key constant, which is the name
        /// that identifies it in the parameters dictionary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeClientId = new RandomizeParameter(RandomizeClientIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeExceptionMessage = new EnglishStringRandomizeParameter(RandomizeExceptionMessageKey, RandomizeStringCase.CapitalizedWords, 8, 24);
        private static readonly RandomizeParameter RandomizeExceptionStackTrace = new EnglishStringRandomizeParameter(RandomizeExceptionStackTraceKey, RandomizeStringCase.CapitalizedWords, 8, 24);
        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(RandomizeTimestampKey, 1, 100);
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.CapitalizedWords, 8, 24);
        private static readonly RandomizeParameter RandomizeUrlReferrer = new EnglishStringRandomizeParameter(RandomizeUrlReferrerKey, RandomizeStringCase.CapitalizedWords, 8, 24);
        private static readonly RandomizeParameter RandomizeUserAgent = new EnglishStringRandomizeParameter(RandomizeUserAgentKey, RandomizeStringCase.CapitalizedWords, 8, 24);
        private static readonly RandomizeParameter RandomizeUserHostAddress = new EnglishStringRandomizeParameter(RandomizeUserHostAddressKey, RandomizeStringCase.CapitalizedWords, 8, 24);
        /// <summary>
        /// The version parameter is built from CurrentVersionValue alone.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        #endregion Randomize parameters
    }
}
