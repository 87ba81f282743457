/*
 * Holds the equality, HTML monitor output, random test-data generation, alert evaluation and
 * version checks for synthetic-node test results. Equals compares every scalar field first and
 * only then walks the triggered-alert dictionary and the global-variable list through two generic
 * helpers. Randomize clears the object, draws a version number and fills more fields the higher
 * that version is, so a low version yields a sparse record. The alert methods derive response
 * time, availability and ping values from the stored results and the alert item's subtype or
 * metric type, with many base methods returning null, zero or false. ValidateVersion cascades the
 * version check into the nested collections and objects.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [KnownType(typeof(BaseSyntheticNodeTestResultsData))]
    [KnownType(typeof(DebugOnErrorBaseSyntheticNodeTestResultsData))]
    [KnownType(typeof(SyntheticNodeDnsTraceTestResultsData))]
    [KnownType(typeof(SyntheticNodePingTestResultsData))]
    [KnownType(typeof(SyntheticNodeTraceRouteTestResultsData))]
    [KnownType(typeof(SyntheticNodeWifiTestResultsData))]
    // the two ProtoInclude attributes stand on the main piece (PrimaryBaseSyntheticNodeTestResultsData.cs) only
    public abstract partial class PrimaryBaseSyntheticNodeTestResultsData : BaseVersionedData, IComparable<PrimaryBaseSyntheticNodeTestResultsData>, IDataValidator, IEquatable<PrimaryBaseSyntheticNodeTestResultsData>, IIsSsl, IKey, IRandomize, ITestResultsGlobalVariableData, ITestResultsData, IResultsData, IBinaryReaderWriter, IBinaryReader, IBinaryWriter, IJsonReaderWriterDictionary, IJsonReaderDictionary, IJsonWriterDictionary, IMonitorContent, ICloneable, IVersionValidator, IWifiData
    {
        /// <summary>
        /// Value equality over every stored field, short-circuiting on the first mismatch; scalar
        /// and string comparisons come before the two collection walks. The triggered-alert
        /// dictionary is only walked when the alert counts already match and are above zero. The
        /// global-variable list is only compared up to CountGlobalVariables, so extra trailing
        /// entries in either list do not affect the result.
        /// </summary>
        public virtual bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // The collection checks sit at the end of the chain so they run only after all cheaper
            // field comparisons have passed.
            return base.Equals(other) && _totalTimeMSec.Equals(other._totalTimeMSec) && NodeProcessingTimeMSec.Equals(other.NodeProcessingTimeMSec)
                && string.Equals(_syntheticMachineName, other._syntheticMachineName) && _actualRuntime.Equals(other._actualRuntime)
                && _reportWindowTime.Equals(other._reportWindowTime)
                && ObjectUtility.Equals(_expectedRuntime, other._expectedRuntime) && CountTriggeredAlertGroupItems.Equals(other.CountTriggeredAlertGroupItems)
                && ObjectUtility.Equals(_groupNumber, other._groupNumber) && ObjectUtility.Equals(_monitorVersion, other._monitorVersion)
                && ObjectUtility.Equals(_wifiData, other._wifiData) && string.Equals(_errorMessage, other._errorMessage)
                && _syntheticLocationId.Equals(other._syntheticLocationId) && SyntheticLocationIdSecondary.Equals(other.SyntheticLocationIdSecondary)
                && ObjectUtility.Equals(_noSqlProcessingTime, other._noSqlProcessingTime) && ObjectUtility.Equals(_jsonData, other._jsonData)
                && CaptureDataFlags.Equals(other.CaptureDataFlags) && string.Equals(_sslCertificateIssuer, other._sslCertificateIssuer)
                && SslCertificateValidTo.Equals(other.SslCertificateValidTo) && CountGlobalVariables.Equals(other.CountGlobalVariables)
                && RealTimeProcessingTime.Equals(other.RealTimeProcessingTime)
                && ObjectUtility.Equals(_setInternetServicesUsed, other._setInternetServicesUsed, true) && string.Equals(_tracingId, other._tracingId)
                && ObjectUtility.Equals(SetStackMapServicesUsed, other.SetStackMapServicesUsed, true)
                && (0 >= CountTriggeredAlertGroupItems || CheckDictionaryItems(_dictionaryTriggeredAlertGroupItems, other._dictionaryTriggeredAlertGroupItems))
                && CheckListItems(_listGlobalVariables, other._listGlobalVariables, CountGlobalVariables);
        }

        // every pair of the dictionaries matches by key
        private static bool CheckDictionaryItems<TKey, TValue>(IDictionary<TKey, TValue> items, IDictionary<TKey, TValue> others)
        {
            // When either side is null or the counts differ, reference equality decides. Two
            // non-null dictionaries with different counts cannot be the same reference, so this
            // returns true only when both are null. Example: null against an empty dictionary
            // gives false.
            if (items == null || others == null || items.Count != others.Count) return items == others;
            // Because the counts are equal and each key of items must be found in others, a full
            // pass here also shows that the key sets match.
            foreach (KeyValuePair<TKey, TValue> pair in items)
            {
                // Values are compared with the default equality comparer for TValue, so for
                // reference types without their own Equals this is reference identity.
                if (!others.TryGetValue(pair.Key, out TValue other) || !EqualityComparer<TValue>.Default.Equals(pair.Value, other)) return false;
            }
            return true;
        }

        // the first count items of both lists match
        private static bool CheckListItems<T>(IList<T> items, IList<T> others, int count)
        {
            // Only the first count positions are checked, so a count of zero returns true whatever
            // the lists hold. Example: count 2, items [a,b,c], others [a,b] gives true.
            for (int index = 0; index < count; ++index)
            {
                // A null others list, or one shorter than count, fails as soon as the first index
                // it cannot supply is reached.
                if (others == null || others.Count <= index || !EqualityComparer<T>.Default.Equals(items[index], others[index])) return false;
            }
            return true;
        }

        /// <summary>
        /// Writes this result as a key/value HTML table. Optional fields are emitted only when set:
        /// null nullable values, empty strings, zero node time, DateTime.MinValue validity and null
        /// collections are skipped.
        /// </summary>
        protected virtual void GetMonitorContent(HtmlWriter writer)
        {
            // A single default format value is shared by the header, the alert items, the global
            // variables and the wifi section, so they all render in the same format.
            MonitorFormat monitorFormat = default(MonitorFormat);
            writer.Append(MonitorQuerySingleton.GetMonitorHeaderKeyValue(monitorFormat));
            writer.TableKeyValueRecord("Total-Time (msec)", _totalTimeMSec);
            // Zero means the node processing time was not recorded, so no row is written.
            if (NodeProcessingTimeMSec != 0)
            {
                writer.TableKeyValueRecord("Node-Processing-Time (msec)",
                    BaseWaterfallMetric.GetNormalizedMSec(NodeProcessingTimeMSec));
            }
            writer.TableKeyValueRecord("Report-Window-Time (UTC)", DateTimeUtility.GetString(_reportWindowTime, DateTimeUtility.Format.DateTimeZFormat));
            writer.TableKeyValueRecord("Actual-Run-Time (UTC)", DateTimeUtility.GetString(_actualRuntime, DateTimeUtility.Format.DateTimeZFormat));
            if (_expectedRuntime.HasValue)
            {
                writer.TableKeyValueRecord("Expected-Run-Time (UTC)",
                    DateTimeUtility.GetString(_expectedRuntime.Value, DateTimeUtility.Format.DateTimeZFormat));
            }
            if (_noSqlProcessingTime.HasValue)
            {
                writer.TableKeyValueRecord("NoSQL-Processing-Time (UTC)",
                    DateTimeUtility.GetString(_noSqlProcessingTime.Value, DateTimeUtility.Format.DateTimeZFormat));
            }
            if (RealTimeProcessingTime.HasValue)
            {
                writer.TableKeyValueRecord("Realtime-Processing-Time (UTC)",
                    DateTimeUtility.GetString(RealTimeProcessingTime.Value, DateTimeUtility.Format.DateTimeZFormat));
            }
            // The location id is written as an anchor that links to the synthetic-location feeder
            // job entry rather than as a bare number.
            writer.TableKeyValueRecord("Synthetic-Location-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance,_syntheticLocationId));

            // A positive destination id takes precedence. BGP results, which have no destination
            // id, show their flag bits as names instead. Any other type with no destination id
            // gets neither row.
            if (0 < SyntheticLocationDestinationId)
            {
                writer.TableKeyValueRecord("Synthetic-Location-Destination-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, SyntheticLocationDestinationId));
            }
            else if (this is SyntheticNodeBgpTestResultsData)
            {
                writer.TableKeyValueRecord("BGP-Flags", EnumerationUtility.GetBitFlagsString<BgpPushRequestData.BgpPushRequestFlags>(BgpFlags, false, true));
            }

            // The non-breaking-space entity keeps the cell from rendering empty when no machine
            // name is set.
            writer.TableKeyValueRecord("Synthetic-MachineName", _syntheticMachineName ?? "&nbsp;");

            if (HasTriggeredAlertGroupItems)
            {
                // The alert dictionary is rendered through the shared header/content/footer
                // helper, which produces a nested block inside the value cell.
                writer.TableKeyValueRecord("Triggered-Alert-Group-Items", HasTriggeredAlertGroupItems ? MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _dictionaryTriggeredAlertGroupItems) : "&nbsp;");
            }
            if (_groupNumber.HasValue)
            {
                writer.TableKeyValueRecord("Group-Number", _groupNumber.Value);
            }
            if (_jsonData != null)
            {
                writer.TableKeyValueRecord("Json-Data", JsonDataString);
            }

            if (!string.IsNullOrEmpty(_monitorVersion))
            {
                writer.TableKeyValueRecord("Monitor-Version", _monitorVersion);
            }
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                writer.TableKeyValueRecord("Error-Message", _errorMessage);
            }

            if (!string.IsNullOrEmpty(_sslCertificateIssuer))
            {
                writer.TableKeyValueRecord("SSL-Certificate-Issuer", _sslCertificateIssuer);
            }
            // DateTime.MinValue is treated as "no certificate date", matching Randomize, which
            // leaves it unset unless the SSL branch runs.
            if (!SslCertificateValidTo.Equals(DateTime.MinValue))
            {
                writer.TableKeyValueRecord("SSL-Certificate-Valid-To (UTC)", DateTimeUtility.GetString(SslCertificateValidTo, DateTimeUtility.Format.DateTimeZFormat));
            }

            if (InternetServicesUsed != null)
            {
                writer.TableKeyValueRecord("Internet-Services-Used", string.Join(", ", InternetServicesUsed));
            }

            if (StackMapServicesUsed != null)
            {
                writer.TableKeyValueRecord("Stack-Map-Services-Used", string.Join(", ", StackMapServicesUsed));
            }

            // The count is read once into a local, and the loop below indexes _listGlobalVariables
            // up to that count.
            byte countGlobalVariables = CountGlobalVariables;
            if (0 < countGlobalVariables)
            {
                // Opens a row with a label cell and a value cell holding a nested table header.
                // The matching table, cell and row ends are written after the loop.
                writer.Tr().Td("Global-Variables").Td().Append(GlobalVariableData.GetMonitorHeaderLight(monitorFormat));
                for (short index = 0; index < countGlobalVariables; ++index)
                {
                    writer.Append(GlobalVariableData.GetMonitorContentLight(monitorFormat, _listGlobalVariables[index]));
                }
                writer.TableEnd().TdEnd().TrEnd();
            }

            if (_wifiData != null)
            {
                writer.TableKeyValueRecord("Wifi",
                    MonitorQuerySingleton.GetMonitorHeaderContentFooter(monitorFormat, _wifiData));
            }
        }

        /// <summary>
        /// Versions are drawn from 1 through CurrentVersionValue. Randomize uses the drawn number
        /// to decide how many later fields get values.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1L, CurrentVersionValue);
        // the run time is the hour-aligned window plus 0 to 3599 seconds
        private static readonly RandomizeParameter RandomizeActualRunTime = new RandomizeParameter(RandomizeActualRunTimeKey, 0L, 3599L);
        /// <summary>
        /// BGP flag values 0 through 3, written to BgpFlags only for BGP results in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeBgpFlags = new RandomizeParameter(RandomizeBgpFlagsKey, 0L, 3L);
        /// <summary>
        /// Any byte value 0 through 7, cast straight to the capture-data flags enum.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCaptureDataFlags = new RandomizeParameter(RandomizeCaptureDataFlagsKey, 0L, 7L);
        /// <summary>
        /// Zero to three global variables. Zero leaves the list untouched in
        /// RandomizeGlobalVariables.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountGlobalVariables = new RandomizeParameter(RandomizeCountGlobalVariablesKey, 0L, 3L);
        /// <summary>
        /// Zero to three triggered alert items for types that take them.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountTriggeredAlertGroupItems = new RandomizeParameter(RandomizeCountTriggeredAlertGroupItemsKey, 0L, 3L);
        private static readonly RandomizeParameter RandomizeErrorMessage = new EnglishStringRandomizeParameter(RandomizeErrorMessageKey, RandomizeStringCase.AnyWithSpaces, 8, 64);
        /// <summary>
        /// Minutes added to the actual run time to form the expected run time, so the two differ by
        /// at most five minutes either way.
        /// </summary>
        private static readonly RandomizeParameter RandomizeExpectedRunTimeOffsetFromActual = new RandomizeParameter(RandomizeExpectedRunTimeOffsetFromActualKey, -5L, 5L);
        private static readonly RandomizeParameter RandomizeGroupNumber = new RandomizeParameter(RandomizeGroupNumberKey, 0L, 4L);
        /// <summary>
        /// Unlike the plain boolean parameters below, this one is built from a value list weighted
        /// toward zero, so error messages are produced less often than the other optional fields.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasErrorMessage = new RandomizeParameter(RandomizeHasErrorMessageKey, 0, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeHasInternetServices = new BooleanRandomizeParameter(RandomizeHasInternetServicesKey);
        private static readonly RandomizeParameter RandomizeHasJsonData = new BooleanRandomizeParameter(RandomizeHasJsonDataKey);
        private static readonly RandomizeParameter RandomizeHasRealTimeProcessingTime = new BooleanRandomizeParameter(RandomizeHasRealTimeProcessingTimeKey);
        private static readonly RandomizeParameter RandomizeHasSslCertificateValidTo = new BooleanRandomizeParameter(RandomizeHasSslCertificateValidToKey);
        private static readonly RandomizeParameter RandomizeHasStackMapServices = new BooleanRandomizeParameter(RandomizeHasStackMapServicesKey);
        private static readonly RandomizeParameter RandomizeHasSyntheticLocationDestinationId = new BooleanRandomizeParameter(RandomizeHasSyntheticLocationDestinationIdKey);
        private static readonly RandomizeParameter RandomizeHasTracingId = new BooleanRandomizeParameter(RandomizeHasTracingIdKey);
        private static readonly RandomizeParameter RandomizeHasWifi = new BooleanRandomizeParameter(RandomizeHasWifiKey);
        private static readonly RandomizeParameter RandomizeInternetServicesCount = new RandomizeParameter(RandomizeInternetServicesCountKey, 1L, 5L);
        private static readonly RandomizeParameter RandomizeInternetServicesId = new RandomizeParameter(RandomizeInternetServicesIdKey, 1L, 500L);
        /// <summary>
        /// A drawn count of zero leaves _jsonData unset, because the object is only built when at
        /// least one entry was requested.
        /// </summary>
        private static readonly RandomizeParameter RandomizeJsonDataCount = new RandomizeParameter(RandomizeJsonDataCountKey, 0L, 5L);
        /// <summary>
        /// Keys are random lowercase words of 4 to 12 letters. Repeated keys overwrite each other
        /// in Randomize, so the final object can hold fewer entries than the drawn count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeJsonDataKey = new EnglishStringRandomizeParameter(RandomizeJsonDataKeyKey, RandomizeStringCase.Lower, 4, 12);
        private static readonly RandomizeParameter RandomizeJsonDataValue = new RandomizeParameter(RandomizeJsonDataValueKey, 0L, 100000L);
        private static readonly RandomizeParameter RandomizeMonitorVersion = new RandomizeParameter(RandomizeMonitorVersionKey, "1.0.0.0", "15.0.4.0", "15.1.3.0");
        /// <summary>
        /// The drawn value is raised to at least the total time in Randomize. Example: total 25000
        /// and a draw of 12000 give 25000.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNodeProcessingTimeMSec = new RandomizeParameter(RandomizeNodeProcessingTimeMSecKey, 1L, 60000L);
        // seconds after the actual run time
        private static readonly RandomizeParameter RandomizeNoSqlProcessingTime = new RandomizeParameter(RandomizeNoSqlProcessingTimeKey, 1L, 300L);
        // the DateTime parameters are hours before now (negative: after now)
        private static readonly RandomizeParameter RandomizeRealTimeProcessingTime = new RandomizeParameter(RandomizeRealTimeProcessingTimeKey, 0L, 24L);
        /// <summary>
        /// The report window starts 1 to 100 hours before now and is then trimmed to the hour in
        /// Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeReportWindowTime = new RandomizeParameter(RandomizeReportWindowTimeKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeSslCertificateIssuer = new EnglishStringRandomizeParameter(RandomizeSslCertificateIssuerKey, RandomizeStringCase.AnyWithSpaces, 8, 32);
        /// <summary>
        /// With hours counted before now, this spans from 8760 hours (365 days) after now back to
        /// 24 hours before now, so most generated certificates are still valid.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSslCertificateValidTo = new RandomizeParameter(RandomizeSslCertificateValidToKey, -8760L, 24L);
        private static readonly RandomizeParameter RandomizeStackMapServicesCount = new RandomizeParameter(RandomizeStackMapServicesCountKey, 1L, 5L);
        private static readonly RandomizeParameter RandomizeSyntheticLocationDestinationId = new RandomizeParameter(RandomizeSyntheticLocationDestinationIdKey, 1L, 1000L);
        /// <summary>
        /// Location ids stay within 1 to 10, so many randomized results share a location.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1L, 10L);
        private static readonly RandomizeParameter RandomizeSyntheticMachineName = new EnglishStringRandomizeParameter(RandomizeSyntheticMachineNameKey, RandomizeStringCase.Any, 8, 16);
        private static readonly RandomizeParameter RandomizeTotalTimeMSec = new RandomizeParameter(RandomizeTotalTimeMSecKey, 1L, 30000L);
        /// <summary>
        /// A tracing id of 32 lowercase hex characters.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTracingId = new EnglishStringRandomizeParameter(RandomizeTracingIdKey, RandomizeStringCase.LowerHex, 32);

        /// <summary>
        /// Fills _listGlobalVariables with 0 to 3 newly built items, each given light
        /// randomization. On a zero draw the field is not assigned at all.
        /// </summary>
        public void RandomizeGlobalVariables(IDictionary<string,RandomizeParameter> parameters)
        {
            // The same parameter dictionary is passed through, so callers can override the count
            // range by key like every other draw.
            byte countGlobalVariables = RandomizeUtility.RandomByte(parameters, RandomizeCountGlobalVariables);
            if (0 < countGlobalVariables)
            {
                _listGlobalVariables = new List<GlobalVariableData>(countGlobalVariables);
                GlobalVariableData globalVariableData;
                for (byte index = 0; index < countGlobalVariables; ++index)
                {
                    globalVariableData = new GlobalVariableData();
                    globalVariableData.RandomizeLight(parameters);
                    _listGlobalVariables.Add(globalVariableData);
                }
            }
        }
        /// <summary>
        /// Builds a random but internally consistent result: run times are derived from the report
        /// window, and node time is kept at least equal to total time. Each version threshold nests
        /// inside the previous one. Version 1 sets only the core timing, location and machine
        /// fields. Every step up adds fields, in this order: expected run time, group number, NoSQL
        /// time, JSON data, global variables, monitor version, wifi and error message, destination
        /// id or BGP flags (from version 10), SSL data, node and real-time processing times,
        /// internet services, tracing id and stack-map services. Versions 8 and 9 produce the same
        /// fields.
        /// </summary>
        public virtual void Randomize(IDictionary<string,RandomizeParameter> parameters)
        {
            // Clearing first means any field not reached by the drawn version keeps its cleared
            // value instead of leftovers from an earlier run.
            Clear();

            byte number = Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // False for BGP and Wifi results. Those skip alert items, group number, JSON data,
            // monitor version, wifi data and the SSL fields below.
            bool isNotSslOrWifi = !(this is SyntheticNodeBgpTestResultsData) && !(this is SyntheticNodeWifiTestResultsData);

            TotalTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTotalTimeMSec);

            _reportWindowTime = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowTime);
            // Subtracts the minute component so the window starts on the hour. Seconds already in
            // the drawn value stay. Example: 10:47:23 becomes 10:00:23.
            _reportWindowTime = _reportWindowTime.AddMinutes(-_reportWindowTime.Minute);
            var seconds = RandomizeUtility.RandomInt(parameters, RandomizeActualRunTime);
            // Adding 0 to 3599 seconds keeps the actual run time within the hour that starts at
            // the report window.
            _actualRuntime = _reportWindowTime.AddSeconds(seconds);

            if (isNotSslOrWifi)
            {
                // The alert-item count is drawn separately and handed to the dictionary helper,
                // which fills the ref field.
                RandomizeUtility.RandomizeDictionary(ref _dictionaryTriggeredAlertGroupItems, parameters, RandomizeUtility.RandomInt(parameters,RandomizeCountTriggeredAlertGroupItems));
            }
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);

            SyntheticMachineName = RandomizeUtility.RandomString(parameters, RandomizeSyntheticMachineName);

            if (1 < number)
            {
                // Expected run time is anchored on the actual run time, not on the window, so it
                // can fall a few minutes outside the window hour.
                _expectedRuntime = _actualRuntime.AddMinutes(RandomizeUtility.RandomInt(parameters, RandomizeExpectedRunTimeOffsetFromActual));
                if (2 < number)
                {
                    if (isNotSslOrWifi)
                    {
                        _groupNumber = RandomizeUtility.RandomByte(parameters, RandomizeGroupNumber);
                    }
                    if (3 < number)
                    {
                        // NoSQL processing is placed 1 to 300 seconds after the actual run, so it
                        // never precedes it.
                        _noSqlProcessingTime = _actualRuntime.AddSeconds(
                            RandomizeUtility.RandomInt(parameters, RandomizeNoSqlProcessingTime));
                        if (4 < number)
                        {
                            {
                                // Two gates apply: the type must take JSON data and the boolean
                                // draw must succeed. Otherwise _jsonData stays as Clear left it.
                                if (isNotSslOrWifi && RandomizeUtility.RandomBoolean(parameters, RandomizeHasJsonData))
                                {
                                    Dictionary<string, JsonObject> temp = new Dictionary<string, JsonObject>();
                                    byte dataCount = RandomizeUtility.RandomByte(parameters, RandomizeJsonDataCount);
                                    string dataKey;
                                    int dataValue;
                                    for (byte jsonDataIndex = 0; jsonDataIndex < dataCount; jsonDataIndex++)
                                    {
                                        dataKey = RandomizeUtility.RandomString(parameters, RandomizeJsonDataKey);
                                        dataValue = RandomizeUtility.RandomInt(parameters, RandomizeJsonDataValue);
                                        // Indexer assignment rather than Add, so a repeated random
                                        // key replaces the earlier value instead of throwing.
                                        temp[dataKey] = new JsonObject(dataValue);
                                    }
                                    // Skips building an empty JSON object when the drawn count is
                                    // zero.
                                    if (0 < dataCount)
                                    {
                                        _jsonData = new JsonObject(temp);
                                    }
                                }
                                if (5 < number)
                                {
                                    RandomizeGlobalVariables(parameters);
                                    if (6 < number)
                                    {
                                        if (isNotSslOrWifi)
                                        {
                                            MonitorVersion = RandomizeUtility.RandomString(parameters, RandomizeMonitorVersion);
                                        }
                                        if (7 < number)
                                        {
                                            // Wifi data is created and randomized from the same
                                            // parameters only for types other than BGP and Wifi
                                            // results.
                                            if (isNotSslOrWifi && RandomizeUtility.RandomBoolean(parameters, RandomizeHasWifi))
                                            {
                                                _wifiData = new WifiData();
                                                _wifiData.Randomize(parameters);
                                            }
                                            {
                                                // The error message is not type-gated and can appear
                                                // on every result type.
                                                if (RandomizeUtility.RandomBoolean(parameters,
                                                    RandomizeHasErrorMessage))
                                                {
                                                    ErrorMessage = RandomizeUtility.RandomString(parameters,
                                                        RandomizeErrorMessage);
                                                }

                                                if (9 < number)
                                                {
                                                    {
                                                        // The boolean is drawn for every type. Ping and
                                                        // traceroute results then get a destination id of 1
                                                        // to 1000, BGP results get flags, and other types
                                                        // use neither value. This matches the choice the
                                                        // monitor output makes between the two rows.
                                                        if (
                                                            RandomizeUtility.RandomBoolean(parameters,
                                                                RandomizeHasSyntheticLocationDestinationId))
                                                        {
                                                            if (this is SyntheticNodePingTestResultsData ||
                                                                this is SyntheticNodeTraceRouteTestResultsData)
                                                            {
                                                                SyntheticLocationDestinationId =
                                                                    RandomizeUtility.RandomInt(parameters,
                                                                        RandomizeSyntheticLocationDestinationId);
                                                            }
                                                            else if (this is SyntheticNodeBgpTestResultsData)
                                                            {
                                                                BgpFlags = RandomizeUtility.RandomByte(parameters, RandomizeBgpFlags);
                                                            }
                                                        }
                                                        if (10 < number)
                                                        {
                                                            // Capture flags and the certificate expiry are set
                                                            // together, and only when the boolean draw succeeds.
                                                            // The issuer is added only above version 11.
                                                            if (isNotSslOrWifi &&
                                                                RandomizeUtility.RandomBoolean(parameters, RandomizeHasSslCertificateValidTo))
                                                            {
                                                                CaptureDataFlags = (AvailableSyntheticNodeCaptureDataFlags)RandomizeUtility.RandomByte(parameters, RandomizeCaptureDataFlags);
                                                                SslCertificateValidTo = RandomizeUtility.RandomDateTime(parameters, RandomizeSslCertificateValidTo);
                                                                if (11 < number)
                                                                {
                                                                    SslCertificateIssuer = RandomizeUtility.RandomString(parameters, RandomizeSslCertificateIssuer);
                                                                }
                                                            }
                                                            if (12 < number)
                                                            {
                                                                // Math.Max keeps node processing time from falling
                                                                // below total time, whichever value is drawn.
                                                                NodeProcessingTimeMSec = Math.Max(_totalTimeMSec, RandomizeUtility.RandomInt(parameters, RandomizeNodeProcessingTimeMSec));
                                                                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRealTimeProcessingTime))
                                                                {
                                                                    // Real-time processing is 0 to 24 hours before now,
                                                                    // independent of the run times set above.
                                                                    RealTimeProcessingTime = RandomizeUtility.RandomDateTime(parameters, RandomizeRealTimeProcessingTime);
                                                                }

                                                                if (13 < number)
                                                                {
                                                                    {
                                                                        // The lookup job receives the has/count/id
                                                                        // parameters and returns the short-valued set of
                                                                        // services, with 1 to 5 ids drawn from 1 to 500.
                                                                        _setInternetServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesShort(
                                                                    parameters, RandomizeHasInternetServices, RandomizeInternetServicesCount,
                                                                    RandomizeInternetServicesId);
                                                                        if (14 < number)
                                                                        {

                                                                            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasTracingId))
                                                                            {
                                                                                _tracingId =
                                                                                    RandomizeUtility.RandomString(
                                                                                        parameters, RandomizeTracingId);
                                                                            }

                                                                            if (15 < number)
                                                                            {

                                                                                // Stack-map services reuse the internet-service id
                                                                                // range but produce an int-valued set.
                                                                                SetStackMapServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesInt(parameters, RandomizeHasStackMapServices, RandomizeStackMapServicesCount, RandomizeInternetServicesId);

                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// An empty or null list returns 0 without creating a stopwatch. Otherwise a regex
        /// stopwatch is created and passed to the overload, and IsInsightOK records whether the
        /// watch is still running after the check finished.
        /// </summary>
        public virtual int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements)
        {
            int countCustomElements = listCustomElements?.Count ?? 0;
            if (0 == countCustomElements) { return 0; }
            StopWatch watch = SyntheticNodeUtility.CreateRegexStopWatchInsight();
            int countFilteredItems = CheckCustomData(listCustomElements, watch);
            IsInsightOK = watch.IsRunning();
            return countFilteredItems;
        }
        /// <summary>
        /// The base type filters nothing and returns 0. Types that hold content override this
        /// overload.
        /// </summary>
        public virtual int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements, StopWatch watchTimeout)
        {
            return 0;
        }
        /// <summary>
        /// No alert host or tag failures are recorded for the base type.
        /// </summary>
        public virtual void CheckAlertHostTagFailures(FeederAlertGroupItem alertGroupItem, HostFailureData hostFailureData, TagFailureData tagFailureData)
        {
        }
        /// <summary>
        /// Returns the metric value an alert compares against, or null for unsupported subtypes and
        /// metrics. When the item has a metric type, that type decides; otherwise the alert subtype
        /// decides.
        /// </summary>
        public virtual int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue = null)
        {
            int? result;
            bool useTransactionValue;
            // The ternary picks the test: subtype DnsResolveOverall when no metric type is set,
            // metric type DnsTime otherwise.
            if (!alertGroupItem.MetricTypeId.HasValue
                ? (int)AvailableAlertSubtype.DnsResolveOverall == alertGroupItem.AlertSubtypeId
                : (int)AvailablePartitionTestReportMetricType.DnsTime == alertGroupItem.MetricTypeId)
            {
                // DNS alerts report ExpirationTimeInDays. When a caller forces a transaction
                // choice, null is returned instead, so forced evaluation never uses the expiry
                // value.
                return forceTransactionValue.HasValue ? default(int?) : ExpirationTimeInDays;
            }
            result = default(int?);
            // An explicit forceTransactionValue overrides the alert item's own setting.
            useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
            // The || operators bind tighter than ?:, so all three total-time metric types belong
            // to the branch used when a metric type is set.
            if (!alertGroupItem.MetricTypeId.HasValue
                ? AvailableAlertSubtype.PageTotalTimeMsec == (AvailableAlertSubtype)alertGroupItem.AlertSubtypeId
                : alertGroupItem.MetricTypeId == (short)AvailablePartitionTestReportMetricType.Total_Time 
                || alertGroupItem.MetricTypeId == (short)AvailablePartitionTestReportMetricType.Total_Time_Post
                || alertGroupItem.MetricTypeId == (short)AvailablePartitionTestReportMetricType.TotalTime_tcp_Get)
            {
                // Returns transaction-level or plain total time depending on the choice resolved
                // above.
                result = useTransactionValue ? TotalTimeMSecTransaction : TotalTimeMSec;
            }

            return result;
        }
        /// <summary>
        /// The base type has no score, so score alerts get null.
        /// </summary>
        public virtual double? GetAlertScore(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            return null;
        }
        /// <summary>
        /// No script-failure count in the base type.
        /// </summary>
        public virtual byte? GetAlertScriptFailures(FeederAlertGroupItem alertGroupItem)
        {
            return null;
        }
        /// <summary>
        /// The base type produces no raw data.
        /// </summary>
        public virtual BaseSyntheticNodeRawData CreateRawData()
        {
            return null;
        }
        /// <summary>
        /// Nothing is captured in the base type, so there is nothing to reset.
        /// </summary>
        public virtual void ResetCapturedData()
        {
        }
        /// <summary>
        /// Available when there is no error, or when system errors are ignored and the error is an
        /// object-content system failure.
        /// </summary>
        public virtual bool IsAvailablePageCheck(bool ignoreSystemError)
        {
            return !HasError || (ignoreSystemError && HasObjectContentSystemFailure);
        }
        /// <summary>
        /// Transaction page availability equals page availability unless a derived type overrides
        /// it.
        /// </summary>
        public virtual bool IsAvailablePageTransactionCheck(bool ignoreSystemError) { return IsAvailablePageCheck(ignoreSystemError); }
        /// <summary>
        /// Negates HasErrorTransactionCheck. Unless that method is overridden, this works out by De
        /// Morgan's laws to the same result as IsAvailableContentCheck.
        /// </summary>
        public bool IsAvailableContentTransactionCheck(bool ignoreSystemError)
        {
            return !HasErrorTransactionCheck(ignoreSystemError);
        }
        public virtual bool HasErrorTransactionCheck(bool ignoreSystemError)
        {
            // An error counts unless system errors are ignored and the error is an object-content
            // system failure.
            return HasError && (!ignoreSystemError || !HasObjectContentSystemFailure);
        }
        public bool IsAvailableContentCheck(bool ignoreSystemError)
        {
            return !HasError || (HasObjectContentSystemFailure && ignoreSystemError);
        }
        /// <summary>
        /// Only the page and content availability subtypes use the transaction choice and the
        /// item's IgnoreSystemErrors flag. Every other subtype simply reports whether the result
        /// has no error.
        /// </summary>
        public virtual bool GetAlertAvailability(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
        {
            bool useTransactionValue = forceTransactionValue ?? alertGroupItem.UseTransactionValue;
            bool ignoreSystemError = alertGroupItem.IgnoreSystemErrors;
            switch ((AvailableAlertSubtype)alertGroupItem.AlertSubtypeId)
            {
                case AvailableAlertSubtype.DataPageAvailability:
                    return useTransactionValue ? IsAvailablePageTransactionCheck(ignoreSystemError) : IsAvailablePageCheck(ignoreSystemError);
                case AvailableAlertSubtype.DataContentAvailability:
                    return useTransactionValue ? IsAvailableContentTransactionCheck(ignoreSystemError) : IsAvailableContentCheck(ignoreSystemError);
            }
            return !HasError;
        }
        /// <summary>
        /// The base type never triggers ASN alerts and leaves countTriggers unchanged.
        /// </summary>
        public virtual bool GetAlertAsn(FeederAlertGroupItem alertGroupItem, ref uint countTriggers) { return false; }
        /// <summary>
        /// Ping data is tried first. Traceroute data is consulted only when ping yielded no value.
        /// Either source is skipped when it is missing or was captured through debug-on-failure.
        /// </summary>
        public virtual double? GetAlertPingValue(FeederAlertGroupItem alertGroupItem)
        {
            double? result = default(double?);
            IPingData pingResults = this as IPingData;
            ITraceRouteData tracerouteData = this as ITraceRouteData;
            if (null != pingResults && null != pingResults.Ping && !pingResults.Ping.IsFromDebugOnFailure)
            {
                result = GetAlertPingValue(alertGroupItem, pingResults.Ping);
            }
            if (null != tracerouteData && null != tracerouteData.TraceRoute && !result.HasValue && !tracerouteData.TraceRoute.IsFromDebugOnFailure)
            {
                result = GetAlertPingValue(alertGroupItem, tracerouteData.TraceRoute);
            }
            return result;
        }

        /// <summary>
        /// After the base check, the version check is applied to each alert-dictionary value, the
        /// JSON object, each global variable and the wifi data. The null-conditional calls skip
        /// JSON and wifi when they are absent.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryTriggeredAlertGroupItems);
            _jsonData?.ValidateVersion();
            BinaryFileUtility.ValidateListVersion(_listGlobalVariables);
            _wifiData?.ValidateVersion();
        }

        /// <summary>
        /// Sets the version to 17 and does not touch any field.
        /// </summary>
        public virtual void SetToLatestVersion()
        {
            Version = 17;
        }

        /// <summary>
        /// Returns the stack-map service set whatever address is passed, so it is null whenever
        /// that set was never assigned.
        /// </summary>
        public virtual IEnumerable<int> GetStackMapServicesForAdditionalMonitor(IPAddress address)
        {
            return SetStackMapServicesUsed;
        }
    }
}
