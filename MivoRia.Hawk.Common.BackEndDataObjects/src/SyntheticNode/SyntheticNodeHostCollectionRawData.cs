/*
 * Holds the host-collection dictionary for one web object and links further transaction steps as a
 * singly linked chain through NextStepRawData, where each step is a full instance of this class.
 * Instances are built from single-object test results, deep-copied, written and read as a
 * versioned binary record, compared, randomized and rendered as monitor HTML.
 * GetTransactionStepRawData picks one step by its one-based index, or for index 0 returns a lazily
 * cached instance whose dictionary merges every step. AggregateMeasurement feeds the chosen step's
 * dictionary into report aggregation. Version decides which trailing fields the binary record
 * carries.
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
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Server;
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Contains the host-collection dictionary for a single web object.
    /// </summary>
    ///
    /// original file location : //Common/BackEndDataObjects/SyntheticNode/SyntheticNodeHostCollectionRawData.cs
    /////////////////////////////////////////////////////////////////////////
    [MivoRia.Common.Server.Proguard(MivoRia.Common.Server.ProguardGuardValue.RetainClassesMembers)]
    public class SyntheticNodeHostCollectionRawData : BaseVersionedData, ICloneable,
        IEquatable<SyntheticNodeHostCollectionRawData>, IRandomize
    {
        /// <summary>
        /// The current data version of the object being defined.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// version token used in randomize
        /// </summary>
        public const string RandomizeVersionKey = "SyntheticNodeHostCollectionData.Version";

        /// <summary>
        /// Actual-Runtime-UTC token used in randomize
        /// </summary>
        public const string RandomizeActualRuntimeUtcKey = "SyntheticNodeHostCollectionData.ActualRuntimeUtc";

        /// <summary>
        /// Document-Complete-Time-MS token used in randomize
        /// </summary>
        public const string RandomizeDocumentCompleteTimeMSecKey = "SyntheticNodeHostCollectionData.DocumentCompleteTimeMSec";

        /// <summary>
        /// Has-Next-Step token used in randomize
        /// </summary>
        public const string RandomizeHasNextStepKey = "SyntheticNodeHostCollectionData.HasNextStep";

        /// <summary>
        /// Step-Name-Index token used in randomize
        /// </summary>
        public const string RandomizeStepNameIndexKey = "SyntheticNodeHostCollectionData.StepNameIndex";

        private const string JsonKeyData = "Data";

        /// <summary>
        /// Runtime, document-complete time and step index describe this step only; _nextStepRawData
        /// heads the rest of the chain and is null on the last step.
        /// </summary>
        private DateTime _actualRuntimeUtc;
        private int _documentCompleteTimeMSec;
        private SyntheticNodeHostCollectionRawData _nextStepRawData;
        private ushort? _stepNameIndex;
        /// <summary>
        /// Starts as an empty dictionary, so Write, Read and Clear, which call into it without a
        /// null check, work on a freshly constructed instance.
        /// </summary>
        private SyntheticNodeHostCollectionDictionary
            _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();
        /// <summary>
        /// Lazily built cache of every step's hosts merged; it is cleared only by Clear and Read,
        /// so other changes to steps after the first build are not reflected.
        /// </summary>
        private SyntheticNodeHostCollectionRawData _rawDataAllSteps;

        #region Get/Set Methods

        /// <summary>
        /// Actual run-time of the web object.
        /// </summary>
        public DateTime ActualRuntimeUtc
        {
            get { return _actualRuntimeUtc; }
            set { _actualRuntimeUtc = value; }
        }

        /// <summary>
        /// Document-Complete-Time
        /// </summary>
        public int DocumentCompleteTimeMSec
        {
            get { return _documentCompleteTimeMSec; }
            set { _documentCompleteTimeMSec = value; }
        }

        /// <summary>
        /// The host/collection dictionary for this web object.
        /// </summary>
        public SyntheticNodeHostCollectionDictionary HostCollectionDictionary
        {
            get { return _hostCollectionDictionary; }
            set { _hostCollectionDictionary = value; }
        }

        public SyntheticNodeHostCollectionRawData NextStepRawData
        {
            get { return _nextStepRawData; }
            set { _nextStepRawData = value; }
        }

        public ushort? StepNameIndex
        {
            get { return _stepNameIndex; }
            set { _stepNameIndex = value; }
        }

        /// <summary>
        /// The current data version of the object type.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SyntheticNodeHostCollectionRawData()
        {
        }

        /// <summary>
        /// Used to create a clone but aggregating.
        /// </summary>
        /// <param name="copyFrom">source</param>
        public SyntheticNodeHostCollectionRawData(SyntheticNodeHostCollectionRawData copyFrom)
            : this(copyFrom, true)
        {
        }

        /// <summary>
        /// Used to create a clone but aggregating.
        /// </summary>
        /// <param name="copyFrom">source</param>
        /// <param name="includeNextStepData">yes/no copy the next step data (if defined)</param>
        public SyntheticNodeHostCollectionRawData(SyntheticNodeHostCollectionRawData copyFrom, bool includeNextStepData)
            : base(copyFrom)
        {
            _actualRuntimeUtc = copyFrom._actualRuntimeUtc;
            _documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
            // The dictionary is rebuilt rather than shared, so changes to the copy leave the
            // source's dictionary object untouched.
            _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(copyFrom._hostCollectionDictionary);

            // The one-argument constructor passes true, so the copy recurses down the whole
            // remaining chain; passing false yields a single step, which is how the merged cache
            // in GetTransactionStepRawData starts. The merged cache itself is never copied and is
            // rebuilt on demand.
            if (includeNextStepData && copyFrom._nextStepRawData != null)
                _nextStepRawData = new SyntheticNodeHostCollectionRawData(copyFrom._nextStepRawData);

            _stepNameIndex = copyFrom._stepNameIndex;
        }

        /// <summary>
        /// Constructor initializing needed keys.
        /// </summary>
        /// <param name="resultsData">the test results data</param>
        /// <param name="doDictionaryClone">whether or not to clone the dictionary data</param>
        public SyntheticNodeHostCollectionRawData(SyntheticNodeSingleObjectTestResultsData resultsData, bool doDictionaryClone)
        {
            // Timing values are always taken; the dictionary is kept only when the results are
            // logable and carry one, otherwise the empty dictionary from the field initializer
            // stays.
            _actualRuntimeUtc = resultsData.ActualRuntime;
            _documentCompleteTimeMSec = resultsData.DocumentCompleteOrTotalTimeMSec;

            if(resultsData.IsLogable)
            {
                SyntheticNodeHostCollectionDictionary hostCollectionDictionary = resultsData.HostCollectionDictionary;

                if(hostCollectionDictionary != null)
                {
                    // Without cloning, this object shares the results' dictionary, so later
                    // changes on either side are seen by both.
                    if(!doDictionaryClone)
                        _hostCollectionDictionary = hostCollectionDictionary;
                    else
                        _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(hostCollectionDictionary);
                }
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
                                                                                   IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion

        #region Public methods

        public object Clone()
        {
            // Deep copy including every following step, through the one-argument copy constructor.
            return new SyntheticNodeHostCollectionRawData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // Field order here is the record layout and must match Read exactly: base data,
            // runtime, dictionary, optional next step as a nested object, version-dependent
            // fields, then an end-of-record marker.
            base.Write(writer);

            BinaryFileUtility.WriteDateTime(writer, _actualRuntimeUtc);
            _hostCollectionDictionary.Write(writer);
            BinaryFileUtility.WriteObject(writer, _nextStepRawData);

            byte version = Version;

            // Version 1 records stop after the next step, version 2 adds document-complete time,
            // and version 3 and later add the nullable step index.
            if (version > 1)
            {
                writer.Write(_documentCompleteTimeMSec);

                if (version > 2)
                    BinaryFileUtility.WriteNullable(writer, _stepNameIndex);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Mirrors Write field for field; the next step is read recursively as another instance
            // of this class.
            BinaryFileUtility.ReadDateTime(reader, ref _actualRuntimeUtc);
            ((BaseVersionedData)_hostCollectionDictionary).Read(reader);
            BinaryFileUtility.ReadObject(reader, ref _nextStepRawData, false);

            byte version = Version;

            // Fields that older versions lack are reset first, so a version 1 record leaves
            // document-complete time 0 and step index null instead of stale values; the merged
            // cache is dropped because the chain may have changed.
            _documentCompleteTimeMSec = 0;
            _stepNameIndex = null;
            _rawDataAllSteps = null;

            if (version > 1)
            {
                _documentCompleteTimeMSec = reader.ReadInt32();

                if (version > 2)
                    BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public bool Equals(SyntheticNodeHostCollectionRawData other)
        {
            // A null and a 0 step index compare equal because both sides go through
            // GetValueOrDefault; the merged cache takes no part.
            bool result = base.Equals(other) &&
                          _actualRuntimeUtc.Equals(other._actualRuntimeUtc) &&
                          _documentCompleteTimeMSec.Equals(other._documentCompleteTimeMSec) &&
                          ObjectUtility.Equals(_hostCollectionDictionary, other._hostCollectionDictionary) &&
                          ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData) &&
                          _stepNameIndex.GetValueOrDefault().Equals(other._stepNameIndex.GetValueOrDefault());
            return result;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clearing first means fields that a low drawn version does not carry keep their
            // defaults.
            Clear();

            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _actualRuntimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeUtc);

            _hostCollectionDictionary.Randomize(parameters);

            // A drawn next step is a separately randomized instance that can draw its own next
            // step, so longer chains may appear.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep))
                _nextStepRawData = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionRawData>(parameters);

            // The version drawn above is read back here, so only the fields that version's record
            // carries get random values.
            byte version = Version;

            if (version > 1)
            {
                _documentCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDocumentCompleteTimeMSec);

                if (version > 2)
                {
                    _stepNameIndex = RandomizeUtility.RandomUShort(parameters, RandomizeStepNameIndex);

                    // A drawn 0 becomes null, so randomized data covers both a missing and a
                    // present step index.
                    if (_stepNameIndex.Value == 0)
                        _stepNameIndex = null;
                }
            }
        }

        public void Clear()
        {
            // Returns to the state of a fresh instance, except that the dictionary is emptied in
            // place rather than replaced, so any holder sharing it sees it emptied too.
            _actualRuntimeUtc = DateTime.MinValue;
            _documentCompleteTimeMSec = 0;
            _hostCollectionDictionary.Clear();
            _nextStepRawData = null;
            _rawDataAllSteps = null;
            _stepNameIndex = null;
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // The step-index and next-step rows are added only when set, and the next step renders
            // recursively with its own rows.
            writer.TableKeyValueRecord("Actual-Runtime (UTC)", DateTimeUtility.GetString(_actualRuntimeUtc, DateTimeUtility.Format.YMD_HMS));
            writer.TableKeyValueRecord("Document-Complete-Time (msec)", _documentCompleteTimeMSec);
            writer.TableKeyValueRecord("Host-Collections", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hostCollectionDictionary));

            if (_stepNameIndex != null)
                writer.TableKeyValueRecord("Step-Name-Index", _stepNameIndex.Value);

            if (_nextStepRawData != null)
                writer.TableKeyValueRecord("Next-Step", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextStepRawData));

            return writer.ToString();
        }

        public SyntheticNodeHostCollectionRawData GetTransactionStepRawData(ushort transactionStepIndex)
        {
            // Index n of 1 or more walks n-1 links. For example, with 3 the loop moves to the next
            // step leaving 2, then again leaving 1, and stops, returning the third step; with only
            // two steps it returns null. Index 1 returns this.
            SyntheticNodeHostCollectionRawData result = this;

            if (0 < transactionStepIndex)
            {
                // Returning the specific data for the transaction step...

                for (; 1 < transactionStepIndex && result != null; result = result._nextStepRawData, --transactionStepIndex)
                {
                }
            }
            else
            {
                // Returning all data for the transaction step...

                if (_nextStepRawData != null)
                {
                    // With a single step there is nothing to merge and this is returned. The cache
                    // starts as a single-step copy of this step and folds each later step's
                    // dictionary into it, so its timing values are the first step's.
                    if (_rawDataAllSteps == null)
                    {
                        _rawDataAllSteps = new SyntheticNodeHostCollectionRawData(this, false);

                        for (SyntheticNodeHostCollectionRawData child = _nextStepRawData;
                             child != null;
                             child = child._nextStepRawData)
                        {
                            _rawDataAllSteps._hostCollectionDictionary.Aggregate(child._hostCollectionDictionary, false);
                        }
                    }

                    result = _rawDataAllSteps;
                }
            }

            return result;
        }

        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData, string name)
        {
            bool result = false;

            // An index past the end of the chain yields null, and the method returns false without
            // touching helperData.
            SyntheticNodeHostCollectionRawData stepData = GetTransactionStepRawData(helperData.TransactionStepIndex);

            if (stepData != null)
            {
                // The document-complete time comes from this object, the first step, even when a
                // later step's dictionary is aggregated.
                helperData.DocumentCompleteTimeMSec = _documentCompleteTimeMSec;
                result = stepData.HostCollectionDictionary.AggregateMeasurement(measurement, metricType, helperData, name);
            }

            return result;
        }

        #endregion

        #region Randomize keywords

        /// <summary>
        /// Default randomize parameters, each paired with its public key constant; the version
        /// parameter is built on CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeActualRuntimeUtc = new RandomizeParameter(
            RandomizeActualRuntimeUtcKey, 1, 100);

        private static readonly RandomizeParameter RandomizeDocumentCompleteTimeMSec = new RandomizeParameter(
            RandomizeDocumentCompleteTimeMSecKey, 1000, 9999);

        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(
            RandomizeHasNextStepKey, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(
            RandomizeStepNameIndexKey, 0, 0, 0, 1, 2, 3);

        #endregion
    }
}
