/*
 * Wraps a chain of per-step host-collection data with the identity of the monitor run that
 * produced it (monitor type, synthetic location and report window) plus a dirty flag. Those three
 * identity fields alone form the hash key, so host data and the dirty flag never affect it. Create
 * builds the wrapper from single-object test results and follows NextStep links on emulated
 * results to append one step per link. Serialization is split into NoEndOfRecord methods that omit
 * the end-of-record marker, while Write and Read call them and add the marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Server;
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Contains all Host Collections for a Document Complete Test (used to support Embedded Objects).
    /// </summary>
    ///
    /// original file location : //Common/BackEndDataObjects/SyntheticNode/SyntheticNodeMonitorHostCollectionRawData.cs
    /////////////////////////////////////////////////////////////////////////
    [MivoRia.Common.Server.Proguard(MivoRia.Common.Server.ProguardGuardValue.RetainClassesMembers)]
    public class SyntheticNodeMonitorHostCollectionRawData
        : BaseVersionedData, IBinaryReaderNoEndOfRecord, IBinaryReader, ICloneable,
          IEquatable<SyntheticNodeMonitorHostCollectionRawData>, IKey, IRandomize, ISyntheticNodeMonitorRawData
    {
        /// <summary>
        /// The current data version of the object being defined.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// version token used in randomize
        /// </summary>
        public const string RandomizeVersionKey = "SyntheticNodeMonitorHostCollectionData.Version";

        /// <summary>
        /// is-dirty token used in randomize
        /// </summary>
        public const string RandomizeIsDirtyKey = "SyntheticNodeMonitorHostCollectionData.IsDirty";

        /// <summary>
        /// monitor-type token used in randomize
        /// </summary>
        public const string RandomizeMonitorTypeKey = "SyntheticNodeMonitorHostCollectionData.MonitorType";

        /// <summary>
        /// Report-Window-UTC token used in randomize
        /// </summary>
        public const string RandomizeReportWindowUtcKey = "SyntheticNodeMonitorHostCollectionData.ReportWindowUtc";

        /// <summary>
        /// Synthetic-Location-ID token used in randomize
        /// </summary>
        public const string RandomizeSyntheticLocationIdKey = "SyntheticNodeMonitorHostCollectionData.SyntheticLocationId";

        private const string JsonKeyData = "Data";

        private AvailableMonitorType _monitorType;
        /// <summary>
        /// Starts non-null, so Write, Read, Randomize and Clear can call into it on a fresh
        /// instance.
        /// </summary>
        private SyntheticNodeHostCollectionRawData _hostCollectionRawData = new SyntheticNodeHostCollectionRawData();
        private bool _isDirty;
        private DateTime _reportWindowUtc;
        private short _syntheticLocationId;

        #region Get/Set Methods

        public SyntheticNodeHostCollectionRawData HostCollectionRawData
        {
            get { return _hostCollectionRawData; }
            set { _hostCollectionRawData = value; }
        }

        public string KeyString
        {
            // Built from the report window, location id and monitor type cast to a byte; Key
            // returns this same string.
            get { return SyntheticNodeUtility.GetKey(_reportWindowUtc, _syntheticLocationId, (byte)_monitorType); }
        }

        /// <summary>
        /// The current data version of the object type.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Property tracking whether this object has been modified.
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Property returning hash table key.
        /// </summary>
        public object Key
        {
            get { return KeyString; }
        }

        /// <summary>
        /// Type of monitor being collected.
        /// </summary>
        public AvailableMonitorType MonitorType
        {
            get { return _monitorType; }
            set { _monitorType = value; }
        }

        /// <summary>
        /// UTC report window for this collection.
        /// </summary>
        public DateTime ReportWindowUtc
        {
            get { return _reportWindowUtc; }
            set { _reportWindowUtc = value; }
        }

        /// <summary>
        /// Secondary Synthetic-Location-ID.
        /// </summary>
        public int SyntheticLocationIdSecondary
        {
            // Nov 2017: we're now actually encoding these in BytePackedData
            //           so there is no longer a legacy for SVS monitors
            get { return 0; }
            // Assignments are discarded, so 0 is the only value ever read back.
            set { }
        }

        /// <summary>
        /// Synthetic-Location-ID.
        /// </summary>
        public short SyntheticLocationId
        {
            get { return _syntheticLocationId; }
            set { _syntheticLocationId = value; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SyntheticNodeMonitorHostCollectionRawData()
        {
        }

        /// <summary>
        /// Used to create a clone but aggregating.
        /// </summary>
        /// <param name="copyFrom">source</param>
        public SyntheticNodeMonitorHostCollectionRawData(SyntheticNodeMonitorHostCollectionRawData copyFrom)
            : base(copyFrom)
        {
            // The one-argument copy constructor of the host data copies its entire next-step
            // chain, so the copy gets its own chain of step objects.
            _hostCollectionRawData = new SyntheticNodeHostCollectionRawData(copyFrom._hostCollectionRawData);

            _isDirty = copyFrom._isDirty;
            _monitorType = copyFrom._monitorType;
            _reportWindowUtc = copyFrom._reportWindowUtc;
            _syntheticLocationId = copyFrom._syntheticLocationId;
        }

        /// <summary>
        /// Constructor initializing needed keys.
        /// </summary>
        /// <param name="monitorType">a synthetic node monitor type</param>
        /// <param name="resultsData">the test results data</param>
        /// <param name="hostCollectionRawData">gathered raw data</param>
        /// <param name="doDictionaryClone">whether or not to clone the dictionary data</param>
        public SyntheticNodeMonitorHostCollectionRawData(AvailableMonitorType monitorType,
                                                         PrimaryBaseSyntheticNodeTestResultsData resultsData,
                                                         SyntheticNodeHostCollectionRawData
                                                          hostCollectionRawData,
                                                         bool doDictionaryClone)
        {
            // Location id and report window come from the results. A null hostCollectionRawData
            // keeps the empty default instance; without cloning the given object is shared, and
            // with cloning its whole chain is copied.
            _monitorType = monitorType;
            _syntheticLocationId = resultsData.SyntheticLocationId;
            _reportWindowUtc = resultsData.ReportWindowTime;

            if(hostCollectionRawData != null)
            {
                if(!doDictionaryClone)
                    _hostCollectionRawData = hostCollectionRawData;
                else
                    _hostCollectionRawData = new SyntheticNodeHostCollectionRawData(hostCollectionRawData);
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds up the version parameters for randomize purposes.
        /// </summary>
        /// <param name="version">The version to overwrite if needed.</param>
        /// <param name="parameters">The parameters to be used for the randomized source.</param>
        /// <returns>The new version parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
                                                                                   IDictionary<string,
                                                                                               RandomizeParameter>
                                                                                    parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns the wrapper, not the first step; the chain hangs off HostCollectionRawData.
        /// </summary>
        public static SyntheticNodeMonitorHostCollectionRawData Create(AvailableMonitorType monitorType, SyntheticNodeSingleObjectTestResultsData data)
        {
            // The first step shares the results' dictionary, and the wrapper below shares this
            // step object, so linking later steps onto result also changes what resultParent
            // holds.
            SyntheticNodeHostCollectionRawData result = new SyntheticNodeHostCollectionRawData(data, false);

            // The explicit cast throws InvalidCastException unless data is a
            // PrimaryBaseSyntheticNodeTestResultsData.
            SyntheticNodeMonitorHostCollectionRawData resultParent = new SyntheticNodeMonitorHostCollectionRawData(monitorType,
                                                                                    (PrimaryBaseSyntheticNodeTestResultsData)data,
                                                                                    result,
                                                                                    false);

            // Non-emulated results give a single-step chain. For emulated results each NextStep
            // becomes one more linked step: results whose NextStep is A, with A.NextStep B, give a
            // chain of three raw-data objects, each sharing its results' dictionary when those
            // results are logable.
            var nextStep = data as SyntheticNodeEmulatedTestResultsData;
            if (nextStep != null)
            {
                SyntheticNodeHostCollectionRawData lastResult = result;

                nextStep = nextStep.NextStep;
                while (nextStep != null)
                {
                    result = new SyntheticNodeHostCollectionRawData(nextStep, false);
                    lastResult.NextStepRawData = result;
                    lastResult = result;
                    nextStep = nextStep.NextStep;
                }
            }

            return resultParent;
        }

        #endregion

        #region Public methods

        public virtual object Clone()
        {
            return new SyntheticNodeMonitorHostCollectionRawData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // The marker comes after the nested host data, which has already closed its own
            // record.
            WriteNoEndOfRecord(writer);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Writes everything but the final marker; Write calls it and then adds the marker, and a
        /// derived class can override it.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            // Layout must match ReadNoEndOfRecord: base data, monitor type as one byte, location
            // id as Int16, report window in YMD_HM format, dirty flag, then the nested host
            // record.
            writer.Write((byte)_monitorType);
            writer.Write(_syntheticLocationId);
            BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc, DateTimeUtility.Format.YMD_HM);
            writer.Write(_isDirty);

            _hostCollectionRawData.Write(writer);
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            // Reads in WriteNoEndOfRecord's order; the host data is read into the existing
            // instance, so an instance shared with other code is overwritten in place.
            base.Read(reader);

            _monitorType = (AvailableMonitorType)reader.ReadByte();
            _syntheticLocationId = reader.ReadInt16();
            BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc, DateTimeUtility.Format.YMD_HM);
            _isDirty = reader.ReadBoolean();

            _hostCollectionRawData.Read(reader);
        }

        public bool Equals(SyntheticNodeMonitorHostCollectionRawData other)
        {
            // Every field takes part, including the dirty flag, so two records that differ only in
            // IsDirty are unequal even though their keys match.
            bool result = base.Equals(other) &&
                          _monitorType.Equals(other._monitorType) &&
                          _syntheticLocationId.Equals(other._syntheticLocationId) &&
                          _reportWindowUtc.Equals(other._reportWindowUtc) &&
                          _isDirty.Equals(other._isDirty) &&
                          ObjectUtility.Equals(_hostCollectionRawData, other._hostCollectionRawData);

            return result;
        }

        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // After the reset each identity field is drawn, and the host data then randomizes its
            // own chain.
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _isDirty = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDirty);
            // Monitor types are drawn from the numeric values SyntheticUtility converts from the
            // bit flags for any synthetic browser or emulated type.
            _monitorType = (AvailableMonitorType)RandomizeUtility.RandomByte(parameters, RandomizeMonitorType);
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _reportWindowUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeReportWindowUtc);

            _hostCollectionRawData.Randomize(parameters);
        }

        public virtual void Clear()
        {
            // The host data is emptied in place, so a caller that passed it in without cloning
            // sees it cleared; monitor type returns to NotSet.
            _hostCollectionRawData.Clear();
            _isDirty = false;
            _monitorType = AvailableMonitorType.NotSet;
            _reportWindowUtc = DateTime.MinValue;
            _syntheticLocationId = 0;
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // Five columns; GetMonitorContent must emit its cells in the same order.
            writer.Table().Th("Monitor<br/>Type").Th("Synthetic<br/>Location-ID").Th("Report-Window (UTC)").Th(
                "Is-Dirty?").Th("Host-Collections").TrEnd();

            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // The host-collection cell nests the host data's own header, content and footer, which
            // in turn nests any next step.
            writer.Tr().Td(_monitorType).Td(_syntheticLocationId).Td(
                DateTimeUtility.GetString(_reportWindowUtc, DateTimeUtility.Format.YMDTime)).Td(_isDirty).
                Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hostCollectionRawData)).TrEnd();

            return writer.ToString();
        }

        #endregion

        #region Randomize keywords

        /// <summary>
        /// Default randomize parameters, each paired with its public key constant; the version
        /// parameter uses CurrentVersionValue and the monitor-type parameter uses the converted
        /// bit-flag list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeIsDirty = new RandomizeParameter(
            RandomizeIsDirtyKey, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeMonitorType = new RandomizeParameter(
            RandomizeMonitorTypeKey, SyntheticUtility.ConvertMonitorTypeBitFlagsToNumericArray(SyntheticUtility.
                                                                                                  MonitorTypeBitFlagsAnySyntheticBrowserOrEmulated));

        private static readonly RandomizeParameter RandomizeReportWindowUtc = new RandomizeParameter(
            RandomizeReportWindowUtcKey, 1, 100);

        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(
            RandomizeSyntheticLocationIdKey, 1, 99);

        #endregion
    }
}
