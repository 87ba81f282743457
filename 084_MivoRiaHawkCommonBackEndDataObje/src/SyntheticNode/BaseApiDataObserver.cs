/*
 * Holds one queued outbound API push: its target URL, post format, creation time, attempt count
 * and last-attempt time, along with a per-record alert threshold. The fields are saved and loaded
 * as a versioned binary record, cloned, compared and randomized together. A queue calls
 * IncrementAttempts after each push attempt, which updates the two fields that
 * IsReadyForPushAttempt (back-off) and IsReadyForRemoval (age or attempt limit) read.
 * GetFinalizedRequestHeaders adds a Content-Type line matching the post format. HandleMacrosCommon
 * resolves format and time macros, reusing one held UTC time across calls that are close together.
 */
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
    /// Abstract base: derived classes supply Clone and override GetPostData or GetPostDataBytes to
    /// produce the request body.
    /// </summary>
    public abstract class BaseApiDataObserver : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, ICloneable, IEquatable<BaseApiDataObserver>, IRandomize
    {
        /*
         * This class is used to hold API relevant data and for queuing some of it for later send attempt.
         */        
        #region Version Parameters
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Passes the caller's version and parameters to the shared helper, together with this
            // class's current version value and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        } // GetVersionParameters(.)

        #endregion // region Version Parameters
        #region Static methods
        /// <summary>
        /// DateTime.MinValue as the last attempt means no attempt yet, so the record is ready at
        /// once. Otherwise it waits the back-off from GetMaxWaitForRetrySec: with a base of 60 and
        /// 3 attempts the wait is 240 s, so a last attempt at 10:00:00 becomes ready at 10:04:00.
        /// </summary>
        public static bool IsReadyForPushAttempt(DateTime utcNow, int maxWaitForRetrySec, DateTime lastPushAttemptTimestampUtc, int countPushAttempts)
        {
            /*
             * Retries schedule:
             * 1 - Original (input) value.
             * 2 - x2:  1st.
             * 3 - x4:  2nd.
             * 4 - x8:  3rd and all consequences.
             */ 
            bool result = (lastPushAttemptTimestampUtc.Equals(DateTime.MinValue) || utcNow >= lastPushAttemptTimestampUtc.AddSeconds(GetMaxWaitForRetrySec(maxWaitForRetrySec, countPushAttempts)));
            return result;
        } // IsReadyForPushAttempt(..)

        public static int GetMaxWaitForRetrySec(int maxWaitForRetrySecBase, int countPushAttempts)
        {
            // this implementes the retries schedule see IsReadyForPushAttempt(..) method
            int result = maxWaitForRetrySecBase;

            // Counts 0 and 1 keep the base, 2 doubles it and 3 quadruples it. Every other value,
            // including 4 and above and any negative count, falls to the default and multiplies by
            // 8. For example, a base of 30 with 7 attempts gives 240.
            switch (countPushAttempts)
            {
                case 0:
                case 1:
                    // do nothing.
                    break;

                case 2:
                    result *= 2;
                    break;

                case 3:
                    result *= 4;
                    break;

                default:
                    result *= 8;
                    break;
            } // switch

            return result;
        } // GetMaxWaitForRetrySec(..)

        public static string GetFormatTypeHeader(AvailableApiPostFormatType formatType)
        {
            // Stays null for None or any format not listed, which GetFinalizedRequestHeaders
            // treats as "no Content-Type to add".
            string result = null;

            switch (formatType)
            {
                case AvailableApiPostFormatType.Csv:
                    result = ContentTypeCsvDefault;
                    break;

                case AvailableApiPostFormatType.Custom:
                    result = ContentTypeCustomDefault;
                    break;

                case AvailableApiPostFormatType.Json:
                    result = ContentTypeJsonDefault;
                    break;

                case AvailableApiPostFormatType.Xml:
                    result = ContentTypeXmlDefault;
                    break;

                default:
                    break;
            } // switch

            return result;
        } // GetFormatTypeHeader(.)

        public static string GetFinalizedRequestHeaders(AvailableApiPostFormatType formatType, string headers)
        {
            /*
             * Processes a string holding existing request headers, creating new string with added content-type header holding formatType
             * as string ONLY if such header does not exist and the requested format(..) type supports such header.
             */
            StringBuilder sb = new StringBuilder();

            if (false == string.IsNullOrEmpty(headers))
                sb.Append(headers);

            string formatTypeHeader = GetFormatTypeHeader(formatType);
            if (!string.IsNullOrEmpty(formatTypeHeader))
            {
                // The lower-cased copy is used only for detection; the appended text keeps the
                // caller's original casing.
                string lower = sb.ToString().ToLowerInvariant();
                int index = lower.IndexOf("content-type:");
                // A cheap first check: if the text does not occur anywhere, the header is added
                // without scanning lines.
                bool addContentType = (-1 == index);

                if (false == addContentType)
                {
                    /*
                     * We have Content-Type: string in the given headers.
                     * This means we either have such in a bad place (it should be within the value part of the header) or,
                     * we have such header with other value.
                     */ 
                    string[] keyValue = lower.Split('\n');
                    // The text was found, but it may sit inside another header's value, such as
                    // "X-Info: content-type: x". Only a line that begins with the key counts as an
                    // existing header.
                    string part;
                    int count = keyValue.Length;

                    // Start by assuming the header is absent, and clear the flag only when a line
                    // truly starts with the key. Splitting on '\n' and trimming each part also
                    // removes the '\r' of CRLF line ends and any leading spaces.
                    addContentType = true;
                    for (int i = 0; i < count; i++)
                    {
                        part = keyValue[i].Trim();

                        if (part.StartsWith("content-type:"))
                        {
                            // we found the key part that starts the line as we want.
                            addContentType = false;
                            break;
                        }
                    } // for
                } // if

                // Adds a CRLF first unless the caller's text already ends with one, so the new
                // header starts on its own line.
                if (addContentType)
                {
                    // no Content-Type already given by the caller.
                    if (0 < sb.Length)
                    {
                        // We already handled something so close the previous header line.
                        if (false == sb.ToString().EndsWith("\r\n"))
                            sb.Append("\r\n");
                    } // if

                    sb.Append(formatTypeHeader);
                } // if
            } // if

            // Trim drops the CRLF that every format constant ends with, and any whitespace around
            // the caller's headers.
            return sb.ToString().Trim();
        } // GetFinalizedRequestHeaders(.)

        #endregion // region Static methods
        /// <summary>
        /// Version 3 is the first record layout that includes the alert-threshold byte; see
        /// ReadNoEndOfRecord and WriteNoEndOfRecord.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        public const string ClassName = "BaseApiDataObserver";

        #region Randomize const
        public const string RandomizeVersionKey = "BaseApiDataObserver.Version";
        /// <summary>
        /// Randomized records may only take the current version value.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { BaseApiDataObserver.CurrentVersionValue });

        public const string RandomizeCountPushAttemptsKey = "BaseApiDataObserver.CountPushAttempts";
        /// <summary>
        /// Randomize draws the attempt count from 0 to 10 and the alert threshold from 1 to 5.
        /// </summary>
        static readonly RandomizeParameter RandomizeCountPushAttempts = new RandomizeParameter(RandomizeCountPushAttemptsKey, 0, 10);

        public const string RandomizeCountPushAttemptsBeforeAlertKey = "BaseApiDataObserver.CountPushAttemptsBeforeAlert";
        static readonly RandomizeParameter RandomizeCountPushAttemptsBeforeAlert = new RandomizeParameter(RandomizeCountPushAttemptsBeforeAlertKey, 1, 5);

        public const string RandomizeCreateTimestampUtcKey = "BaseApiDataObserver.CreateTimestampUtc";
        static readonly RandomizeParameter RandomizeCreateTimestampUtc = new RandomizeParameter(RandomizeCreateTimestampUtcKey, 1L, 100L);

        public const string RandomizeLastPushAttemptTimestampUtcKey = "BaseApiDataObserver.LastAttemptPushTimestampUtc";
        static readonly RandomizeParameter RandomizeLastPushAttemptTimestampUtc = new RandomizeParameter(RandomizeLastPushAttemptTimestampUtcKey, 1L, 100L);

        public const string RandomizePostFormatTypeKey = "BaseApiDataObserver.PostFormatType";
        /// <summary>
        /// The randomized post format is drawn between the integer values of Json and Custom, then
        /// cast back to the enum.
        /// </summary>
        static readonly RandomizeParameter RandomizePostFormatType = new RandomizeParameter(RandomizePostFormatTypeKey, (int)AvailableApiPostFormatType.Json, (int)AvailableApiPostFormatType.Custom);

        public const string RandomizeUrlKey = "BaseApiDataObserver.Url";
        static readonly RandomizeParameter RandomizeUrl = new EnglishStringRandomizeParameter(RandomizeUrlKey, RandomizeStringCase.Mixed, 8, 32);
        #endregion // region Randomize const

        /// <summary>
        /// Ends with a space after the colon, and each format constant built from it ends with
        /// CRLF.
        /// </summary>
        private const string ContentTypeHeaderKey = "Content-Type: ";
        private const string ContentTypeCsvDefault = ContentTypeHeaderKey + "text/csv\r\n";
        private const string ContentTypeCustomDefault = ContentTypeHeaderKey + "text/plain\r\n";
        private const string ContentTypeJsonDefault = ContentTypeHeaderKey + "application/json\r\n";
        private const string ContentTypeXmlDefault = ContentTypeHeaderKey + "text/xml\r\n";
        /// <summary>
        /// HandleMacrosCommon reuses the held time while it is no more than this many seconds old.
        /// </summary>
        private const int MaxSecondsDifferenceToKeepUtcNowHold = 15;
        #region Data Members
        private AvailableApiPostFormatType _postFormatType;

        // Queue management.
        private byte _countPushAttempts;
        /// <summary>
        /// Read and written only from version 3 onward; earlier records leave it as it was.
        /// </summary>
        private byte _countPushAttemptsBeforeAlert;
        private DateTime _createTimestampUtc;
        /// <summary>
        /// DateTime.MinValue means no attempt yet. Clear sets this value, and Randomize leaves it
        /// there when the attempt count is 0.
        /// </summary>
        private DateTime _lastPushAttemptTimestampUtc;

        // API content.
        private string _url;

        // run-time
        private DateTime _utcNowHold;
        /// <summary>
        /// Passed by reference to the time-format conversion on each time, timeformat or timetrim
        /// macro that has parameters. It is not copied, cleared, compared or serialized.
        /// </summary>
        private IDictionary<int, DateTime> _dictionaryTimeFormatReferences;
        #endregion // region Data Members
        #region Properties
        public int CountPushAttempts
        {
            get { return _countPushAttempts; }
        } // CountPushAttempts

        /// <summary>
        /// The counter is not implemented on all derived API classes, as such setting it will have no effect.<br/>
        /// Unspecified value (0 - default) will use the command processor default value.<br/>
        /// Setting to 1 will avoid retrials on failure.<br/>
        /// </summary>
        public byte CountPushAttemptsBeforeAlert
        {
            get { return _countPushAttemptsBeforeAlert; }
            set { _countPushAttemptsBeforeAlert = value; }
        } // CountPushAttemptsBeforeAlert

        public DateTime CreateTimestampUtc
        {
            get { return _createTimestampUtc; }
            protected set { _createTimestampUtc = value; }
        } // CreateTimestampUtc

        public DateTime LastPushAttemptTimestampUtc
        {
            get { return _lastPushAttemptTimestampUtc; }
        } // LastPushAttemptTimestampUtc

        public AvailableApiPostFormatType PostFormatType
        {
            get { return _postFormatType; }
            set { _postFormatType = value; }
        } // PostFormatType

        public virtual string Url
        {
            get { return _url; }
            set
            {
                // Set through the shared configuration helper with a 1024 limit and the URL
                // randomize key.
                ConfigParameter.SetMember(ref _url, value, 1024, RandomizeUrlKey);
            }
        } // Url

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        } // CurrentVersion

        #endregion // region Properties
        #region Construction / Destruction
        /// <summary>
        /// Initialize all members based on a given source.
        /// </summary>
        /// <param name="copyFrom"></param>
        protected BaseApiDataObserver(BaseApiDataObserver copyFrom)
            : base(copyFrom)
        {
            // Copies only the persisted fields. The held macro time and the time-format dictionary
            // are not copied, so a clone starts with fresh run-time state.
            this._countPushAttempts = copyFrom._countPushAttempts;
            this._countPushAttemptsBeforeAlert = copyFrom._countPushAttemptsBeforeAlert;
            this._createTimestampUtc = copyFrom._createTimestampUtc;
            this._lastPushAttemptTimestampUtc = copyFrom._lastPushAttemptTimestampUtc;
            this._postFormatType = copyFrom._postFormatType;
            this._url = copyFrom._url;
        } // BaseApiDataObserver(.)

        protected BaseApiDataObserver() { } // basic constructor

        protected BaseApiDataObserver(string url, AvailableApiPostFormatType postFormatType, DateTime createTimestampUtc)
        {
            // Uses the virtual Url setter rather than the field. A derived override therefore runs
            // here, before the derived constructor body has executed.
            this.Url = url;
            this._postFormatType = postFormatType;
            this._createTimestampUtc = createTimestampUtc;
        } // BaseApiDataObserver(..)
        #endregion // region Construction / Destruction
        #region IO
        #region Read
        /// <summary>
        /// ReadNoEndOfRecord reads the fields and this method adds the end-of-record marker. A
        /// derived class can read its own fields after the base fields and before the single
        /// marker.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        } // Read(.)
        #endregion // region Read

        #region Write
        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        } // Write(.)
        #endregion // region Write

        #endregion // region IO
        #region IBinaryReaderWriterNoEndOfRecord
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            // The base read sets Version first, because the version decides whether the last byte
            // is present. The field order must match WriteNoEndOfRecord exactly.
            base.Read(reader);
            byte version = this.Version;
            BinaryFileUtility.ReadDateTime(reader, ref _createTimestampUtc);
            BinaryFileUtility.ReadDateTime(reader, ref _lastPushAttemptTimestampUtc);
            // The post format and the attempt count are each stored in one byte.
            this._postFormatType = (AvailableApiPostFormatType)reader.ReadByte();
            this._countPushAttempts = reader.ReadByte();
            BinaryFileUtility.ReadVarString2(reader, ref this._url);
            // Records of version 2 or lower do not include the alert-threshold byte.
            if (version > 2)
            {
                _countPushAttemptsBeforeAlert = reader.ReadByte();
            }
        } // ReadNoEndOfRecord(.)

        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);
            // The object's own Version chooses the layout, not CurrentVersion, so a record loaded
            // as version 2 is written back in the version 2 layout.
            byte version = this.Version;
            BinaryFileUtility.WriteDateTime(writer, _createTimestampUtc);
            BinaryFileUtility.WriteDateTime(writer, _lastPushAttemptTimestampUtc);
            writer.Write((byte)_postFormatType);
            writer.Write(_countPushAttempts);
            BinaryFileUtility.WriteVarString2(writer, this._url);
            if (version > 2)
            {
                writer.Write(_countPushAttemptsBeforeAlert);
            }
        } // WriteNoEndOfRecord(.)
        #endregion // region IBinaryReaderNoEndOfRecord

        #region IEquatable<>
        public bool Equals(BaseApiDataObserver other)
        {
            // Compares the base data and every persisted field. The run-time macro time and the
            // dictionary do not affect equality.
            bool result = base.Equals(other)
                && this._countPushAttempts.Equals(other._countPushAttempts)
                && this._createTimestampUtc.Equals(other._createTimestampUtc)
                && this._lastPushAttemptTimestampUtc.Equals(other._lastPushAttemptTimestampUtc)
                && this._postFormatType.Equals(other._postFormatType)
                && string.Equals(this._url, other._url)
                && this._countPushAttemptsBeforeAlert.Equals(other._countPushAttemptsBeforeAlert)
                ;

            return result;
        } // Equals(.)
        #endregion // region IEquatable<>

        #region IRandomize
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first so that fields skipped below go back to their defaults: the
            // last-attempt time when no attempts are drawn, and the alert threshold for versions
            // of 2 or lower.
            this.Clear();

            // version
            this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = this.Version;

            // fill in content
            this._createTimestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeCreateTimestampUtc);
            this._countPushAttempts = RandomizeUtility.RandomByte(parameters, RandomizeCountPushAttempts);

            // Keeps the record consistent: zero attempts leaves the last-attempt time at MinValue,
            // which IsReadyForPushAttempt reads as "ready now".
            if (0 < this._countPushAttempts)
                this._lastPushAttemptTimestampUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeLastPushAttemptTimestampUtc);

            this._postFormatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte(parameters, RandomizePostFormatType);

            // Goes through the Url setter, so the same length handling as any other assignment
            // applies.
            this.Url = string.Format(CultureInfo.InvariantCulture, "http://api.{0}.com/", RandomizeUtility.RandomString(parameters, RandomizeUrl));

            if (version > 2)
            {
                this._countPushAttemptsBeforeAlert = RandomizeUtility.RandomByte(parameters, RandomizeCountPushAttemptsBeforeAlert);
            }
        } // Randomize(.)
        #endregion // region IRandomize

        #region IBinaryMonitorString
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Builds an HTML key/value table. A null URL shows as &nbsp;, and the attempt rows
            // appear only after at least one attempt.
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Create-Timestamp (UTC)", DateTimeUtility.GetString(_createTimestampUtc, DateTimeUtility.Format.DateFullTime));
            writer.TableKeyValueRecord("URL", _url ?? "&nbsp;");
            writer.TableKeyValueRecord("Post-Format-Type", _postFormatType);
            writer.TableKeyValueRecord("Count-Push-Attempts-Before-Alert", _countPushAttemptsBeforeAlert);

            if (0 < _countPushAttempts)
            {
                writer.TableKeyValueRecord("Count-Push-Attempts", _countPushAttempts);
                writer.TableKeyValueRecord("Last-Push-Attempt-Timestamp (UTC)", DateTimeUtility.GetString(_lastPushAttemptTimestampUtc, DateTimeUtility.Format.DateFullTime));
            } // if

            return writer.ToString();
        } // GetMonitorContent(.)
        #endregion // region IBinaryMonitorString

        #region Operations
        /// <summary>
        /// The base class has no body to send; derived API classes override this method or
        /// GetPostData.
        /// </summary>
        public virtual byte[] GetPostDataBytes() { return null; }
        public virtual string GetPostData()
        {
            return null;
        } // GetPostData()

        /// <summary>
        /// Resets the persisted fields only; Version and the run-time macro state are left
        /// unchanged.
        /// </summary>
        public virtual void Clear()
        {
            this._countPushAttempts = 0;
            this._countPushAttemptsBeforeAlert = 0;
            this._createTimestampUtc = DateTime.MinValue;
            this._lastPushAttemptTimestampUtc = DateTime.MinValue;
            this._postFormatType = AvailableApiPostFormatType.None;
            this._url = null;
        } // Clear()

        public abstract object Clone();

        public bool IsReadyForPushAttempt(DateTime utcNow, int maxWaitForRetrySec)
        {
            // Applies the static back-off rule to this record's own last-attempt time and attempt
            // count.
            return IsReadyForPushAttempt(utcNow, maxWaitForRetrySec, _lastPushAttemptTimestampUtc, _countPushAttempts);
        } // IsReadyForPushAttempt(.)

        public bool IsReadyForRemoval(DateTime utcNow, int maxAgeSec, int maxPushAttempts)
        {
            // The record is removable once it reaches its maximum age or its attempt limit.
            // Example: created at 10:00 with maxAgeSec 3600, it is removable from 11:00. A
            // maxPushAttempts of 0 makes it removable immediately, since 0 <= count.
            bool result = utcNow >= _createTimestampUtc.AddSeconds(maxAgeSec)
                          || maxPushAttempts <= _countPushAttempts;
            return result;
        } // IsReadyForRemoval(.)
        #endregion // region Operations

        #region IHandleMacros
        public virtual bool HandleMacrosCommon(string keyword, string[] parameters, out string result)
        {
            result = null;
            if (string.IsNullOrEmpty(keyword))
                return false;

            // Lower-casing lets any casing of a keyword match the case labels below.
            keyword = keyword.ToLowerInvariant(); // make sure we are lower-case for comparison

            /* Update the _utcNowHold if required.
             * This will make sure all the time related macros will have the same date and time within a single HTTP request.
             */
            DateTime utcNow = DateTime.UtcNow;
            // Replaces the held time when it is unset or more than 15 s old. Example: held at
            // 10:00:00, a call at 10:00:10 reuses it, while a call at 10:00:16 takes the new time.
            if (_utcNowHold.Equals(DateTime.MinValue) || (utcNow - _utcNowHold).TotalSeconds > MaxSecondsDifferenceToKeepUtcNowHold)
                _utcNowHold = utcNow;

            switch (keyword)
            {
                case "if":
                    // The if and switch macros are handed this method as their callback, so the
                    // keywords nested inside them resolve through the same switch.
                    result = LogicNode.HandleMacroUsingIf(parameters, HandleMacrosCommon, false, false);
                    break;

                case "switch":
                    result = LogicNode.HandleMacroUsingSwitch(parameters, HandleMacrosCommon, true, false);
                    break;

                case "postformattype":
                    // Gives the enum name in lower case, for example Json becomes "json".
                    result = this._postFormatType.ToString().ToLowerInvariant();
                    break;

                case "time":
                case "timeformat":
                case "timetrim":
                    if (null != parameters && 0 < parameters.Length)
                    {
                        // The keyword chooses the conversion: timeformat gives Format, timetrim
                        // gives Trim, and plain time gives Add. All of them work from the held
                        // time.
                        SyntheticNodeMacroUtility.TimeType type = (keyword == "timeformat") ? SyntheticNodeMacroUtility.TimeType.Format : ((keyword == "timetrim") ? SyntheticNodeMacroUtility.TimeType.Trim : SyntheticNodeMacroUtility.TimeType.Add);
                        result = SyntheticNodeMacroUtility.ConvertMacroKeywordTimeFormatToData(_utcNowHold, parameters, type, ref _dictionaryTimeFormatReferences);
                    } // if
                    else
                    {
                        // Without parameters, the held time is returned in the Htmlable format.
                        result = DateTimeUtility.GetString(_utcNowHold, DateTimeUtility.Format.Htmlable);
                    } // else
                    break;

                case "timeday":
                    result = DateTimeUtility.GetString(_utcNowHold, DateTimeUtility.Format.DateOnly);
                    break;

                case "timeepoch":
                    result = DateTimeUtility.GetEpochTimeString(_utcNowHold, false);
                    break;


                default:
                    // do nothing.
                    break;
            } // switch

            // Returns true only when a case produced a non-null value. Unknown keywords return
            // false with a null result.
            return (null != result);
        } // HandleMacrosCommon(..)
        #endregion // region IHandleMacros

        public void IncrementAttempts(DateTime utcPushAttemptTimestamp)
        {
            // Records when the attempt happened; IsReadyForPushAttempt measures the back-off from
            // this time.
            _lastPushAttemptTimestampUtc = utcPushAttemptTimestamp;
            // The byte cast wraps the count from 255 back to 0.
            _countPushAttempts = (byte)(_countPushAttempts + 1);
        } // IncrementAttempts(.)
    } // BaseApiDataObserver
}
