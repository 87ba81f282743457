using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    ///     Base object for data pushed to an API endpoint. Holds the URL, the post format type
    ///     and the push attempt bookkeeping used for retries and removal.
    /// </summary>
    public abstract class BaseApiDataObserver : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, ICloneable,
        IEquatable<BaseApiDataObserver>, IRandomize
    {
        /// <summary>
        ///     1: Original version.
        ///     2: Added CountPushAttemptsBeforeAlert.
        ///     3: Changed paths and file names.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        ///     Class name. Useful when serializing.
        /// </summary>
        public const string ClassName = "BaseApiDataObserver";

        /// <summary>
        ///     String key for the version number stored under the <see cref="IRandomize" /> Randomize string.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        ///     String key for the count push attempts number stored under the <see cref="IRandomize" />
        ///     Randomize string.
        /// </summary>
        public const string RandomizeCountPushAttemptsKey = ClassName + ".CountPushAttempts";

        /// <summary>
        ///     String key for the count push attempts before alert number stored under the <see cref="IRandomize" />
        ///     Randomize string. Only available with version 3 or greater.
        /// </summary>
        public const string RandomizeCountPushAttemptsBeforeAlertKey = ClassName + ".CountPushAttemptsBeforeAlert";

        /// <summary>
        ///     String key for the create timestamp of the Observer(UTC) stored under the
        ///     <see cref="IRandomize" /> Randomize string.
        /// </summary>
        public const string RandomizeCreateTimestampUtcKey = ClassName + ".CreateTimestampUtc";

        /// <summary>
        ///     String key for the last push attempt timestamp of the Observer(UTC) stored under the
        ///     <see cref="IRandomize" /> Randomize string.
        /// </summary>
        public const string RandomizeLastPushAttemptTimestampUtcKey = ClassName + ".LastAttemptPushTimestampUtc";

        /// <summary>
        ///     String key for the post type of the Observer stored under the <see cref="IRandomize" /> Randomize
        ///     string.
        /// </summary>
        public const string RandomizePostFormatTypeKey = ClassName + ".PostFormatType";

        /// <summary>
        ///     String key for the url of the Observer stored under the <see cref="IRandomize" /> Randomize string.
        /// </summary>
        public const string RandomizeUrlKey = ClassName + ".Url";

        // HTTP request headers :: Content-Type entries
        private const string ContentTypeHeaderKey = "Content-Type: ";
        private const string ContentTypeCsvDefault = ContentTypeHeaderKey + "text/csv\r\n";
        private const string ContentTypeCustomDefault = ContentTypeHeaderKey + "text/plain\r\n";
        private const string ContentTypeJsonDefault = ContentTypeHeaderKey + "application/json\r\n";
        private const string ContentTypeXmlDefault = ContentTypeHeaderKey + "text/xml\r\n";
        private const int MaxSecondsDifferenceToKeepUtcNowHold = 15;
        private readonly static RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private readonly static RandomizeParameter RandomizeCountPushAttempts =
            new RandomizeParameter(RandomizeCountPushAttemptsKey, 0, 10);

        private readonly static RandomizeParameter RandomizeCountPushAttemptsBeforeAlert =
            new RandomizeParameter(RandomizeCountPushAttemptsBeforeAlertKey, 1, 5);

        private readonly static RandomizeParameter RandomizeCreateTimestampUtc =
            new RandomizeParameter(RandomizeCreateTimestampUtcKey, 1, 100);

        private readonly static RandomizeParameter RandomizeLastPushAttemptTimestampUtc =
            new RandomizeParameter(RandomizeLastPushAttemptTimestampUtcKey, 1, 100);

        private readonly static RandomizeParameter RandomizePostFormatType =
            new RandomizeParameter(RandomizePostFormatTypeKey, (int)AvailableApiPostFormatType.Json,
                (int)AvailableApiPostFormatType.Custom);

        private readonly static RandomizeParameter RandomizeUrl =
            new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Lower, 8, 32);
        private byte _countPushAttempts;
        private byte _countPushAttemptsBeforeAlert;
        private DateTime _createTimestampUtc;
        private DateTime _lastPushAttemptTimestampUtc;
        private AvailableApiPostFormatType _postFormatType;
        private string _url;
        private DateTime _utcNowHold;
        private IDictionary<int, DateTime> _dictionaryTimeFormatReferences;

        /// <summary>
        ///     Clone this data object instance.
        /// </summary>
        /// <returns>Deep copy.</returns>
        public abstract object Clone();

        /// <summary>
        ///     Gets number of push attempts had on this object so far.
        /// </summary>
        public int CountPushAttempts
        {
            get { return _countPushAttempts; }
        }

        /// <summary>
        ///     Gets configured count push attempts before an alert should be produced. This
        ///     parameter is only stored with version 3 or greater. This parameter determines
        ///     health, it does not impact how the object is stored. The default or class instance
        ///     value is 0. From inside the class (not Randomize) this member should be set
        ///     explicitly.
        /// </summary>
        public byte CountPushAttemptsBeforeAlert
        {
            get { return _countPushAttemptsBeforeAlert; }
            set { _countPushAttemptsBeforeAlert = value; }
        }

        /// <summary>
        ///     Gets when this object was created/initiated (UTC).
        /// </summary>
        public DateTime CreateTimestampUtc
        {
            get { return _createTimestampUtc; }
            protected set { _createTimestampUtc = value; }
        }

        /// <summary>
        ///     Gets when the last attempt was made to push on this object (UTC).
        /// </summary>
        public DateTime LastPushAttemptTimestampUtc
        {
            get { return _lastPushAttemptTimestampUtc; }
        }

        /// <summary>
        ///     Gets or sets the post format to use.
        /// </summary>
        public AvailableApiPostFormatType PostFormatType
        {
            get { return _postFormatType; }
            set { _postFormatType = value; }
        }

        /// <summary>
        ///     Gets or sets URL. Default is null. Length limit is 1024. Still pass-through macro
        ///     variables. Recommended call macro method before setting/storing.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1056")] // No.
        public virtual string Url
        {
            get { return _url; }
            set
            {
                // Url goes through the config setter so the 1024 length limit applies; the other
                // constructors and the copy constructor set fields directly.
                ConfigParameter.SetMember(ref _url, value, 1024, RandomizeUrlKey,
                    default(ConfigParameter.SetMemberOptions));
            }
        }

        /// <summary>
        ///     Gets default or current instance version depending on class instance type.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        ///     Constructor.
        /// </summary>
        protected BaseApiDataObserver()
        {
        }

        /// <summary>
        ///     Constructor. Sets URL, post format type and create timestamp.
        /// </summary>
        /// <param name="url">               URL.</param>
        /// <param name="postFormatType">    Post format type.</param>
        /// <param name="createTimestampUtc">Create timestamp (UTC).</param>
        protected BaseApiDataObserver(string url, AvailableApiPostFormatType postFormatType,
            DateTime createTimestampUtc)
        {
            Url = url;
            _postFormatType = postFormatType;
            _createTimestampUtc = createTimestampUtc;
        }

        /// <summary>
        ///     Copy constructor.
        /// </summary>
        /// <param name="copyFrom">Object to copy.</param>
        protected BaseApiDataObserver(BaseApiDataObserver copyFrom)
            : base(copyFrom)
        {
            // The held macro time and the format references are not copied, so a clone takes a
            // fresh time the first time it expands a macro.
            _countPushAttempts = copyFrom._countPushAttempts;
            _countPushAttemptsBeforeAlert = copyFrom._countPushAttemptsBeforeAlert;
            _createTimestampUtc = copyFrom._createTimestampUtc;
            _lastPushAttemptTimestampUtc = copyFrom._lastPushAttemptTimestampUtc;
            _postFormatType = copyFrom._postFormatType;
            _url = copyFrom._url;
        }

        /// <summary>
        ///     Get Version-only Randomize parameters.
        /// </summary>
        /// <param name="version">   Version number.</param>
        /// <param name="parameters">Any other parameters.</param>
        /// <returns>Parameters with Version.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        ///     Is this object ready for push attempt? Generic method for BaseApiDataObserver+Result/Point
        ///     objects. Any attempts to push are based on normal intervals, and/or the exponential
        ///     backoff algorithm.
        /// </summary>
        /// <param name="utcNow">                     Current time (UTC).</param>
        /// <param name="maxWaitForRetrySec">         Max seconds to wait for retry.</param>
        /// <param name="lastPushAttemptTimestampUtc">Last push attempt timestamp (UTC).</param>
        /// <param name="countPushAttempts">          Number of push attempts so far.</param>
        /// <returns>true if ready, false if not.</returns>
        public static bool IsReadyForPushAttempt(DateTime utcNow, int maxWaitForRetrySec,
            DateTime lastPushAttemptTimestampUtc, int countPushAttempts)
        {
            // DateTime.MinValue means "never attempted", so the first attempt is always allowed at
            // once, whatever the wait.
            bool isReadyForRetry = lastPushAttemptTimestampUtc.Equals(DateTime.MinValue) ||
                                   utcNow >= lastPushAttemptTimestampUtc.AddSeconds(
                                       GetMaxWaitForRetrySec(maxWaitForRetrySec, countPushAttempts));
            return isReadyForRetry;
        }

        /// <summary>
        ///     Get max wait for retry value by number of retry attempts.
        /// </summary>
        /// <param name="maxWaitForRetrySecBase">Base amount.</param>
        /// <param name="countPushAttempts">     Number of push attempts so far.</param>
        /// <returns>max wait for retry seconds.</returns>
        public static int GetMaxWaitForRetrySec(int maxWaitForRetrySecBase, int countPushAttempts)
        {
            // The wait grows by attempt count: with a base of 30, attempts 0 and 1 wait 30
            // seconds, 2 waits 60, 3 waits 120, and 4 or more stay capped at 240. A negative count
            // takes the default branch and gets the largest multiplier. Large bases can overflow
            // int when multiplied by 8.
            int maxWaitForRetrySec = maxWaitForRetrySecBase;
            switch (countPushAttempts)
            {
                case 0:
                    break;
                case 1:
                    break;
                case 2:
                    maxWaitForRetrySec *= 2;
                    break;
                case 3:
                    maxWaitForRetrySec *= 4;
                    break;
                default:
                    maxWaitForRetrySec *= 8;
                    break;
            }

            return maxWaitForRetrySec;
        }

        /// <summary>
        ///     Gets the HTTP request header line for content type based on
        ///     AvailableApiPostFormatType. Note it ends with HTTP end of line.
        /// </summary>
        /// <param name="formatType">format type.</param>
        /// <returns>null or a string. Ends with HTTP end-of-line.</returns>
        /// text/plain: for Custom
        /// text/csv: for CSV
        /// application/json: for JSON
        /// text/xml: for XML
        public static string GetFormatTypeHeader(AvailableApiPostFormatType formatType)
        {
            string formatTypeHeader = null;
            switch (formatType)
            {
                case AvailableApiPostFormatType.Custom:
                    formatTypeHeader = ContentTypeCustomDefault;
                    break;
                case AvailableApiPostFormatType.Csv:
                    formatTypeHeader = ContentTypeCsvDefault;
                    break;
                case AvailableApiPostFormatType.Json:
                    formatTypeHeader = ContentTypeJsonDefault;
                    break;
                case AvailableApiPostFormatType.Xml:
                    formatTypeHeader = ContentTypeXmlDefault;
                    break;
                // Any format type not listed here gives null, and GetFinalizedRequestHeaders then
                // adds no Content-Type.
                default:
                    break;
            }

            return formatTypeHeader;
        }

        /// <summary>
        ///     This exists because some url request types override the Content-Type from whatever
        ///     user has for headers! This method first takes existing headers, appends the new
        ///     Content-Type header if one was not specified, and then returns headers. This method
        ///     also trims before finalization.
        /// </summary>
        /// <param name="formatType">Format type.</param>
        /// <param name="headers">    Original headers, or can be empty.</param>
        /// <returns>Updated request headers with the new Content-Type in it.</returns>
        public static string GetFinalizedRequestHeaders(AvailableApiPostFormatType formatType, string headers)
        {
            StringBuilder finalHeadersStringBuilder = new StringBuilder();

            if (!string.IsNullOrEmpty(headers))
            {
                finalHeadersStringBuilder.Append(headers);
            }

            string formatTypeHeader = GetFormatTypeHeader(formatType);
            if (!string.IsNullOrEmpty(formatTypeHeader))
            {
                // Only the lowercased copy is searched; the builder keeps the caller's original
                // casing, and that is what gets returned.
                string finalHeaders = finalHeadersStringBuilder.ToString().ToLowerInvariant();

                // A plain substring hit is not enough, because "content-type:" may appear inside
                // another header's value, so a hit is only a hint and the line-by-line check below
                // decides.
                int indexOfContentType = finalHeaders.IndexOf("content-type:");
                bool needsOurHeader = (-1 == indexOfContentType);
                if (!needsOurHeader)
                {
                    // Check that a header line actually starts with Content-Type.
                    string[] allHeadersSplit = finalHeaders.Split(new[] { '\n' });
                    int max = allHeadersSplit.Length;
                    needsOurHeader = true;
                    for (int i = 0; i < max; ++i)
                    {
                        string header = allHeadersSplit[i].Trim();
                        if (header.StartsWith("content-type:"))
                        {
                            // User specified their own Content-Type.
                            needsOurHeader = false;
                            break;
                        }
                    }
                }

                // They don't have the content-type correctly specified for their request
                if (needsOurHeader)
                {
                    // Without this separator the added header would run on to the caller's last
                    // header line and form one malformed line.
                    if ((finalHeadersStringBuilder.Length > 0) && (!finalHeadersStringBuilder.ToString().EndsWith("\r\n")))
                    {
                        finalHeadersStringBuilder.Append("\r\n");
                    }

                    finalHeadersStringBuilder.Append(formatTypeHeader);
                }
            }

            // The final Trim removes the "\r\n" that every default Content-Type line ends with, so
            // a result with only our header carries no line ending. Empty or null headers with an
            // unknown format type give an empty string, not null.
            return finalHeadersStringBuilder.ToString().Trim();
        }

        /// <summary>
        ///     Write this class and its members in a simple way to a binary writer.
        /// </summary>
        /// <param name="writer">Writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // The end-of-record marker comes last so that subclasses can append their own fields
            // through WriteNoEndOfRecord before it.
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        ///     Write without end-of-record.
        /// </summary>
        /// <param name="writer">     To write with.</param>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);
            byte version = Version;

            // Order per version:
            // Version 1 (we can assume valid version number and minimum required version).
            BinaryFileUtility.WriteDateTime(writer, _createTimestampUtc);
            BinaryFileUtility.WriteDateTime(writer, _lastPushAttemptTimestampUtc);
            writer.Write((byte)_postFormatType);
            writer.Write(_countPushAttempts);
            BinaryFileUtility.WriteVarString2(writer, _url);
            // The alert count exists only from version 3 on; older records end after the URL, so
            // the field is written only when the version says the reader will expect it.
            if (version > 2)
            {
                writer.Write(_countPushAttemptsBeforeAlert);
            }
        }

        /// <summary>
        ///     Read this class, its members, and any parent classes in a simple way from a
        ///     binary reader.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public override void Read(BinaryReader reader)
        {
            // Reading must consume the same end-of-record marker that Write puts down, or the next
            // record starts at the wrong place.
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        ///     Read without end-of-record.
        /// </summary>
        /// <param name="reader">     To read from.</param>
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);
            byte version = Version;

            // Order per version:
            // Version 1 (we can assume valid version number and minimum required version).
            BinaryFileUtility.ReadDateTime(reader, ref _createTimestampUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _lastPushAttemptTimestampUtc);
            _postFormatType = (AvailableApiPostFormatType)reader.ReadByte();
            _countPushAttempts = reader.ReadByte();
            BinaryFileUtility.ReadVarString2(reader, ref _url);
            // This must mirror the version check in WriteNoEndOfRecord exactly; reading the byte
            // for version 1 or 2 records would consume the next record's data.
            if (version > 2)
            {
                _countPushAttemptsBeforeAlert = reader.ReadByte();
            }
        }

        /// <summary>
        ///     Check for equivalence. Ignores transient values (non-persistent).
        /// </summary>
        /// <param name="other">Other object.</param>
        /// <returns>true if equal, false otherwise (null objects are false).</returns>
        public bool Equals(BaseApiDataObserver other)
        {
            // The held macro time and the time format references are left out, as they are
            // transient. A null other throws here rather than returning false, since its fields
            // are read directly.
            var same = base.Equals(other) &&
                       _countPushAttempts.Equals(other._countPushAttempts) &&
                       _createTimestampUtc.Equals(other._createTimestampUtc) &&
                       _lastPushAttemptTimestampUtc.Equals(other._lastPushAttemptTimestampUtc) &&
                       _postFormatType.Equals(other._postFormatType) &&
                       string.Equals(_url, other._url) &&
                       _countPushAttemptsBeforeAlert.Equals(other._countPushAttemptsBeforeAlert);
            return same;
        }

        /// <summary>
        ///     Setup this object with random values (for prototyping, etc.). Don't forget to set
        ///     Version to what the version number should be.
        /// </summary>
        /// <param name="parameters">   Any parameters we should use.</param>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so fields left out for the chosen version, such as the alert count
            // before version 3, stay at their defaults rather than keeping old values.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _createTimestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateTimestampUtc);
            _countPushAttempts = RandomizeUtility.RandomByte(parameters, RandomizeCountPushAttempts);
            // The last attempt timestamp is only filled when there were attempts, keeping MinValue
            // as the "never attempted" marker that IsReadyForPushAttempt relies on.
            if (_countPushAttempts > 0)
            {
                _lastPushAttemptTimestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastPushAttemptTimestampUtc);
            }

            _postFormatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte(parameters, RandomizePostFormatType);
            // Setting through Url rather than the field applies the same length limit of 1024 that
            // any caller faces.
            Url = string.Format(CultureInfo.InvariantCulture, "http://api.{0}.com/", RandomizeUtility.RandomString(parameters, RandomizeUrl));
            if (version > 2)
            {
                _countPushAttemptsBeforeAlert = RandomizeUtility.RandomByte(parameters, RandomizeCountPushAttemptsBeforeAlert);
            }
        }

        /// <summary>
        ///     Gets content relating to this object instance for a Monitor to respond with, for
        ///     example. Only includes extended properties where values have been set.
        /// </summary>
        /// <param name="format">Monitor format.</param>
        /// <returns>Content pertaining to this object instance.</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.TableKeyValueRecord("Create-Timestamp (UTC)", DateTimeUtility.GetString(_createTimestampUtc, DateTimeUtility.Format.DayAndTime));

            // A non-breaking space keeps the table cell from collapsing when no URL is set.
            writer.TableKeyValueRecord("URL", _url ?? "&nbsp;");
            writer.TableKeyValueRecord("Post-Format-Type", _postFormatType);
            writer.TableKeyValueRecord("Count-Push-Attempts-Before-Alert", _countPushAttemptsBeforeAlert);
            // The attempt count and last attempt time are shown only after at least one attempt,
            // since before that the timestamp is MinValue.
            if (_countPushAttempts > 0)
            {
                writer.TableKeyValueRecord("Count-Push-Attempts", _countPushAttempts);
                writer.TableKeyValueRecord("Last-Push-Attempt-Timestamp (UTC)",
                    DateTimeUtility.GetString(_lastPushAttemptTimestampUtc, DateTimeUtility.Format.DayAndTime));
            }

            return writer.ToString();
        }

        /// <summary>
        ///     This method exists in this format as opposed to a string variable by itself because
        ///     this parameter may be set by the overriding class when it's called. DOES NOT Trim.
        /// </summary>
        /// <returns>null, if not specified.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024")] // No.
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031")] // We need to know the issue.
        public virtual string GetPostData()
        {
            return null;
        }

        /// <summary>
        ///     This method exists in this format as opposed to a string variable by itself because
        ///     this parameter may be set by the overriding class when it's called. DOES NOT Trim.
        /// </summary>
        /// <returns>null, if not specified.</returns>
        public virtual byte[] GetPostDataBytes()
        {
            return null;
        }

        /// <summary>
        ///     Clear.
        /// </summary>
        public virtual void Clear()
        {
            _countPushAttempts = 0;
            _countPushAttemptsBeforeAlert = 0;
            _createTimestampUtc = DateTime.MinValue;
            _lastPushAttemptTimestampUtc = DateTime.MinValue;
            _postFormatType = default(AvailableApiPostFormatType);
            _url = null;
        }

        /// <summary>
        ///     Is this object ready for push attempt? Any attempts to adhere to normal intervals, or
        ///     an exponential backoff algorithm.
        /// </summary>
        /// <param name="utcNow">             Current time (UTC).</param>
        /// <param name="maxWaitForRetrySec"> Max seconds to wait for retry.</param>
        /// <returns>true if ready, false if not.</returns>
        public bool IsReadyForPushAttempt(DateTime utcNow, int maxWaitForRetrySec)
        {
            return IsReadyForPushAttempt(utcNow, maxWaitForRetrySec, _lastPushAttemptTimestampUtc, _countPushAttempts);
        }

        /// <summary>
        ///     Is this object ready for removal? This especially applies to post data that has failed
        ///     to be accepted for whatever reason (configuration mistakes, etc.).
        /// </summary>
        /// <param name="utcNow">          Current time (UTC).</param>
        /// <param name="maxAgeSec">       Max age in seconds this Result object should spend
        ///     in the Producer.</param>
        /// <param name="maxPushAttempts"> Max push attempts for this object.</param>
        /// <returns>true if ready for removal, false if not.</returns>
        public bool IsReadyForRemoval(DateTime utcNow, int maxAgeSec, int maxPushAttempts)
        {
            // Either limit alone is enough for removal. A maxPushAttempts of 0 or less makes every
            // object ready at once, even before its first attempt.
            bool isReadyForRemoval = (utcNow >= _createTimestampUtc.AddSeconds(maxAgeSec)) || (maxPushAttempts <= _countPushAttempts);
            return isReadyForRemoval;
        }

        /// <summary>
        ///     This does the common macro variable handling for all children of BaseApiDataObserver.
        /// </summary>
        /// <param name="keyword">   The keyword to search for.</param>
        /// <param name="parameters">The parameters for the keyword.</param>
        /// <param name="result">    The result of the macro.</param>
        /// <returns>true if the keyword was valid and produced a result, false if not.</returns>
        public virtual bool HandleMacrosCommon(string keyword, string[] parameters, out string result)
        {
            result = null;
            if (string.IsNullOrEmpty(keyword))
                return false;

            // Keywords are matched case-insensitively by lowercasing them before the switch.
            keyword = keyword.ToLowerInvariant();

            DateTime utcNow = DateTime.UtcNow;
            // Macros expanded within 15 seconds of each other share one held "now", so the time,
            // timeday and timeepoch values in one post agree even if expansion crosses a second
            // boundary. The hold only moves forward once more than 15 seconds have passed since it
            // was last taken.
            if (_utcNowHold.Equals(DateTime.MinValue) ||
                (utcNow - _utcNowHold).TotalSeconds > MaxSecondsDifferenceToKeepUtcNowHold)
            {
                _utcNowHold = utcNow;
            }

            switch (keyword)
            {
                case "postformattype":
                    result = _postFormatType.ToString().ToLowerInvariant();
                    break;

                case "time":
                case "timeformat":
                case "timetrim":
                    // With parameters the time is formatted by the macro utility, which may cache
                    // format lookups in the shared reference dictionary across calls; without
                    // parameters the default string form is used.
                    if (parameters != null && parameters.Length > 0)
                    {
                        SyntheticNodeMacroUtility.TimeType timeType = keyword == "timeformat"
                            ? SyntheticNodeMacroUtility.TimeType.Format
                            : keyword == "timetrim"
                                ? SyntheticNodeMacroUtility.TimeType.Trim
                                : SyntheticNodeMacroUtility.TimeType.None;
                        result = SyntheticNodeMacroUtility.ConvertMacroKeywordTimeFormatToData(_utcNowHold,
                            parameters,
                            timeType,
                            ref _dictionaryTimeFormatReferences);
                    }
                    else
                    {
                        result = DateTimeUtility.GetString(_utcNowHold);
                    }

                    break;
                case "timeday":
                    result = DateTimeUtility.GetString(_utcNowHold, DateTimeUtility.Format.Day);
                    break;
                case "timeepoch":
                    result = DateTimeUtility.GetEpochTimeString(_utcNowHold);
                    break;
                case "if":
                    // The logic macros call back into this method for nested keywords, so nested
                    // time macros also use the same held time.
                    result = LogicNode.HandleMacroUsingIf(parameters, HandleMacrosCommon, false, false);
                    break;
                case "switch":
                    result = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacrosCommon, true, false);
                    break;
                default:
                    // Unrecognized
                    break;
            }

            // A null result marks an unknown keyword or a missing value, so the return value and
            // result always agree.
            return (null != result);
        }

        /// <summary>
        ///     Increments attempts and sets last push attempt timestamp.
        /// </summary>
        /// <param name="utcPushAttemptTimestamp">Timestamp for attempt (UTC).</param>
        public void IncrementAttempts(DateTime utcPushAttemptTimestamp)
        {
            _lastPushAttemptTimestampUtc = utcPushAttemptTimestamp;
            // The count is a byte, so the 256th increment wraps it back to 0, which resets the
            // backoff multiplier and can make IsReadyForRemoval stop seeing the attempt limit.
            ++_countPushAttempts;
        }
    }
}
