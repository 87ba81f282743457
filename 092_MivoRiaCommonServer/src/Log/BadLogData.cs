using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// A bad http-listener log item.
    /// This class is thread safe.
    /// </summary>
    public class BadLogData : BaseVersionedData, IEquatable<BadLogData>, IRandomize
    {
        #region Current Version

        /// <summary>
        /// Current version
        /// </summary>
        public const byte CurrentVersionValue = 3;

        #endregion Current Version

        #region Class - Constructor & Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        public BadLogData()
        {
        }

        /// <summary>
        /// Constructor with Http request, client id, and exception.
        /// </summary>
        /// <param name="timestamp">The time of the log occurrence</param>
        /// <param name="request">The Http request that has caused the exception.</param>
        /// <param name="clientId">Client Id that has caused the exception if available. Can be 0.</param>
        /// <param name="ex">The exception. Can not be <c>null</c>.</param>
        public BadLogData(DateTime timestamp, HttpRequest request, int clientId, Exception ex)
        {
            // Url stays null when reading the absolute URI throws, and the record is still
            // written.
            string url = null;
            try
            {
                url = request.Url.AbsoluteUri; // causes an exception in case of invalid syntax
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException	The request URL is a root.
            }
            catch (UriFormatException)
            {
                // UriFormatException	The request URL has invalid syntax.
            }
            // Null values for the referrer, user agent or host address are passed on as null.
            Init(timestamp, url, request.UrlReferrer?.ToString(), request.UserAgent, request.UserHostAddress, clientId, ex);
        }

        /// <summary>
        /// Constructor in case the HttpRequest itself was lost along the way
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="url">host</param>
        /// <param name="urlReferrer">differentiates a "Relogged" value for the view</param>
        /// <param name="userAgent"></param>
        /// <param name="ipAddress"></param>
        /// <param name="clientId"></param>
        /// <param name="ex"></param>
        public BadLogData(DateTime timestamp, String url, String urlReferrer, String userAgent, String ipAddress, int clientId, Exception ex)
        {
            Init(timestamp, url, urlReferrer, userAgent, ipAddress, clientId, ex);
        }

        private void Init(DateTime timestamp, String url, String urlReferrer, String userAgent, String ipAddress, int clientId, Exception ex)
        {
            // The ex parameter must not be null, because its type and message are read straight
            // away.
            string message = ex.GetType().Name + " - " + ex.Message;
            string stackTrace = ex.StackTrace ?? String.Empty;
            Exception inner = ex.InnerException;
            if (inner != null)
            {
                message += " (inner=" + inner.GetType().Name + " - " + inner.Message + ")";
                // The inner stack trace is wrapped even when it is empty, so "(inner=)" marks an
                // inner exception that has no trace.
                stackTrace += " (inner=" + (inner.StackTrace ?? String.Empty) + ")";
            }

            _clientId = clientId;
            ExceptionMessage = message;
            ExceptionStackTrace = stackTrace;
            _timestamp = timestamp;
            Url = url;
            UrlReferrer = urlReferrer;
            UserAgent = userAgent;
            UserHostAddress = ipAddress;
        }

        #endregion Class - Constructor & Destructor

        #region Class Members - BadLogData.Version

        private DateTime _timestamp;
        /// <summary>
        /// The time the exception has occurred
        /// </summary>
        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }

        private int _clientId;
        // links info about client and who's running it
        public int ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        private string _exceptionMessage;
        // error type + message (as returned from Exception.Message)
        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
            // The limit depends on Version, so Version must be set before this setter runs;
            // Randomize sets it first for this reason. Version 3 and later allow 1024 characters,
            // while older versions allow 255 to fit the shorter one-length string format.
            set { ConfigParameter.SetMember(ref _exceptionMessage, value, Version > 2 ? 1024 : 255, RandomizeExceptionMessageKey); }
        }

        private string _exceptionStackTrace;
        // error stack trace (as returned by Exception.StackTrace)
        public string ExceptionStackTrace
        {
            get { return _exceptionStackTrace; }
            set { ConfigParameter.SetMember(ref _exceptionStackTrace, value, 1024, RandomizeExceptionStackTraceKey); }
        }

        private string _url;
        // browsed url (possibly including query string)
        public string Url
        {
            get { return _url; }
            // Url, UrlReferrer and UserHostAddress are passed with the Encode option; the other
            // strings are stored without it.
            set { ConfigParameter.SetMember(ref _url, value, 1024, RandomizeUrlKey, ConfigParameter.SetMemberOptions.Encode); }
        }

        private string _urlReferrer;
        // web page reffered to browse to this url (possibly not including query string)
        public string UrlReferrer
        {
            get { return _urlReferrer; }
            set { ConfigParameter.SetMember(ref _urlReferrer, value, 1024, RandomizeUrlReferrerKey, ConfigParameter.SetMemberOptions.Encode); }
        }

        private string _userAgent;
        // browser user agent
        public string UserAgent
        {
            get { return _userAgent; }
            set { ConfigParameter.SetMember(ref _userAgent, value, 255, RandomizeUserAgentKey); }
        }

        private string _userHostAddress;
        // client ip address (without port)
        public string UserHostAddress
        {
            get { return _userHostAddress; }
            set { ConfigParameter.SetMember(ref _userHostAddress, value, 64, RandomizeUserHostAddressKey, ConfigParameter.SetMemberOptions.Encode); }
        }

        /// <summary>
        /// See <see cref="CurrentVersionValue"/>.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion Class Members - BadLogData.Version

        #region Keys

        /// <summary>
        /// This class' Randomize name.
        /// </summary>
        public const string ClassName = "BadLogData";

        /// <summary>
        /// Randomize key for <see cref="ClientId"/>.
        /// </summary>
        public const string RandomizeClientIdKey = ClassName + ".ClientId";
        /// <summary>
        /// Randomize parameter for <see cref="ClientId"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeClientId = new RandomizeParameter(
                RandomizeClientIdKey, 1, 10);

        /// <summary>
        /// Randomize key for <see cref="ExceptionMessage"/>.
        /// </summary>
        public const string RandomizeExceptionMessageKey = ClassName + ".ExceptionMessage";
        /// <summary>
        /// Randomize parameter for <see cref="ExceptionMessage"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeExceptionMessage = new EnglishStringRandomizeParameter(
                RandomizeExceptionMessageKey, RandomizeStringCase.Random, 8, 24);

        /// <summary>
        /// Randomize key for <see cref="ExceptionStackTrace"/>.
        /// </summary>
        public const string RandomizeExceptionStackTraceKey = ClassName + ".ExceptionStackTrace";
        /// <summary>
        /// Randomize parameter for <see cref="ExceptionStackTrace"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeExceptionStackTrace = new EnglishStringRandomizeParameter(
                RandomizeExceptionStackTraceKey, RandomizeStringCase.Random, 8, 24);

        /// <summary>
        /// Randomize key for <see cref="Timestamp"/>.
        /// </summary>
        public const string RandomizeTimestampKey = ClassName + ".Timestamp";
        /// <summary>
        /// Randomize parameter for <see cref="Timestamp"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter(
                RandomizeTimestampKey, 1, 100);

        /// <summary>
        /// Randomize key for <see cref="Url"/>.
        /// </summary>
        public const string RandomizeUrlKey = ClassName + ".Url";
        /// <summary>
        /// Randomize parameter for <see cref="Url"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(
                RandomizeUrlKey, RandomizeStringCase.Random, 8, 24);

        /// <summary>
        /// Randomize key for <see cref="UrlReferrer"/>.
        /// </summary>
        public const string RandomizeUrlReferrerKey = ClassName + ".UrlReferrer";
        /// <summary>
        /// Randomize parameter for <see cref="UrlReferrer"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUrlReferrer = new EnglishStringRandomizeParameter(
                RandomizeUrlReferrerKey, RandomizeStringCase.Random, 8, 24);

        /// <summary>
        /// Randomize key for <see cref="UserAgent"/>.
        /// </summary>
        public const string RandomizeUserAgentKey = ClassName + ".UserAgent";
        /// <summary>
        /// Randomize parameter for <see cref="UserAgent"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUserAgent = new EnglishStringRandomizeParameter(
                RandomizeUserAgentKey, RandomizeStringCase.Random, 8, 24);

        /// <summary>
        /// Randomize key for <see cref="UserHostAddress"/>.
        /// </summary>
        public const string RandomizeUserHostAddressKey = ClassName + ".UserHostAddress";
        /// <summary>
        /// Randomize parameter for <see cref="UserHostAddress"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUserHostAddress = new EnglishStringRandomizeParameter(
                RandomizeUserHostAddressKey, RandomizeStringCase.Random, 8, 24);

        /// <summary>
        /// Randomize key for <see cref="Version"/>.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        /// <summary>
        /// Randomize parameter for <see cref="Version"/>.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
                RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Get the valid <paramref name="parameters"/> for the given version.
        /// </summary>
        /// <param name="version">The relevant version</param>
        /// <param name="parameters">The input parameters</param>
        /// <returns>The valid parameters</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
                byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            var versionParameters = RandomizeUtility.GetVersionParameters(version, parameters, 
                CurrentVersionValue, RandomizeVersionKey);

            return versionParameters;
        }

        #endregion Keys

        #region	Abstract Methods - IBinaryFileItem

        /// <summary>
        /// See <see cref="IBinaryFileItem.Write(BinaryWriter)"/>.
        /// </summary>
        /// <param name="writer"><inheritdoc cref="IBinaryFileItem.Write(BinaryWriter)" path="/param[@name = 'writer']"/></param>
        /// <exception cref="IOException"><inheritdoc cref="IBinaryFileItem.Write(BinaryWriter)" path="/exception[@cref = 'IOException']"/></exception>
        public override void Write(BinaryWriter writer)
        {
            // The base class writes the version first, and that version then decides the layout of
            // every field that follows.
            base.Write(writer); // so that Version is initialized from BaseVersionedData
            byte version = Version;

            BinaryFileUtility.WriteDateTime(writer, _timestamp);
            writer.Write(_clientId);
            BinaryFileUtility.WriteVarString1(writer, _userHostAddress);
            // Versions below 2 need an empty placeholder string in this position, so files keep
            // the same layout before and after the upgrade.
            if (version < 2)
            {
                // make sure IIS doesn't write the GeoIp to bad log files, 
                // otherwise log files will be different before and after upgrade to version 1.13.1
                BinaryFileUtility.WriteVarString1(writer, String.Empty);
            }
            BinaryFileUtility.WriteVarString1(writer, _userAgent);
            BinaryFileUtility.WriteVarString2(writer, _url);
            BinaryFileUtility.WriteVarString2(writer, _urlReferrer);
            // The exception message format must match its length limit: a two-length string from
            // version 3, a one-length string before that.
            if (version > 2)
            {
                BinaryFileUtility.WriteVarString2(writer, _exceptionMessage);
            }
            else
            {
                BinaryFileUtility.WriteVarString1(writer, _exceptionMessage);
            }
            BinaryFileUtility.WriteVarString2(writer, _exceptionStackTrace);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// See <see cref="IBinaryFileItem.Read(BinaryReader)"/>.
        /// </summary>
        /// <param name="reader"><inheritdoc cref="IBinaryFileItem.Read(BinaryReader)" path="/param[@name = 'reader']"/></param>
        /// <exception cref="IOException"><inheritdoc cref="IBinaryFileItem.Read(BinaryReader)" path="/exception[@cref = 'IOException']"/></exception>
        public override void Read(BinaryReader reader)
        {
            // The field order and the version branches here must mirror Write exactly, or every
            // field after a difference is read wrongly.
            base.Read(reader); // so that Version is initialized from BaseVersionedData
            byte version = Version;

            BinaryFileUtility.ReadDateTime(reader, ref _timestamp);
            _clientId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _userHostAddress);
            string tmp = null;
            if (version < 2)
            {
                // This reads and discards the placeholder written for versions below 2.
                BinaryFileUtility.ReadVarString1(reader, ref tmp);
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

        #endregion Abstract Methods - IBinaryFileItem

        #region	Methods

        /// <summary>
        /// Is this instance identical to the other instance in every way (including timestamp)?
        /// </summary>
        /// <param name="other">other instance</param>
        /// <returns>are instances identical?</returns>
        public bool Equals(BadLogData other)
        {
            // The timestamp is included, so two records of the same failure logged at different
            // times are not equal.
            bool equals = base.Equals(other) && _timestamp.Equals(other._timestamp) &&
                _clientId.Equals(other._clientId) &&
                String.Equals(_exceptionMessage, other._exceptionMessage) &&
                String.Equals(_exceptionStackTrace, other._exceptionStackTrace) &&
                String.Equals(_url, other._url) &&
                String.Equals(_urlReferrer, other._urlReferrer) &&
                String.Equals(_userAgent, other._userAgent) &&
                String.Equals(_userHostAddress, other._userHostAddress);

            return equals;
        }

        #endregion	Methods

        #region IRandomize Members

        /// <summary>
        /// Fill in data randomly.
        /// </summary>
        /// <param name="parameters">Optional. The input parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is randomized first because the ExceptionMessage setter reads it to choose
            // its length limit.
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

        #endregion IRandomize Members

    } // class BadLogData
} // namespace MivoRia.Common.Server.Log
