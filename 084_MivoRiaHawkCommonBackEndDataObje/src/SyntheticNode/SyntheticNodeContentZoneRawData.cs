/*
 * Holds the content-zone measurements of one synthetic test run as a versioned record. It can link
 * to a chain of following transaction steps through NextStepRawData. Instances are built from test
 * results or by copying. Write and Read stream them, with later fields present only for higher
 * versions, and Randomize fills them within RandomizeParameter bounds. GetTransactionStepRawData
 * selects one step of the chain, or for index 0 builds and caches an aggregate of all steps.
 * AggregateMeasurement then feeds a measurement from the selected step's dictionary. Read and
 * Clear drop that cached aggregate.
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// this object the aggregated backend response
    /// </summary>
    public class SyntheticNodeContentZoneRawData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeContentZoneRawData>, IRandomize
    {
        #region constants
         /// <summary>
         /// Version 2 adds DocumentCompleteTimeMSec and version 3 adds StepNameIndex; Write, Read
         /// and Randomize gate those fields on Version &gt; 1 and Version &gt; 2.
         /// </summary>
         public const byte CurrentVersionValue = 3;
             #endregion constants
        #region database constants

        #endregion database constants
        #region randomize
        public const string RandomizeVersionKey = "SyntheticNodeContentZoneData.Version";
        /// <summary>
        /// Defaults to CurrentVersionValue, so random instances carry every field unless the
        /// parameters dictionary overrides this key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        public const string RandomizeActualRuntimeUtcKey = "SyntheticNodeContentZoneData.ActualRuntimeUtc";
        private static readonly RandomizeParameter RandomizeActualRuntimeUtc =
            new RandomizeParameter(RandomizeActualRuntimeUtcKey, 1, 1 * 100);

        public const string RandomizeDocumentCompleteTimeMSecKey = "SyntheticNodeContentZoneData.DocumentCompleteTimeMSec";
        private static readonly RandomizeParameter RandomizeDocumentCompleteTimeMSec =
            new RandomizeParameter(RandomizeDocumentCompleteTimeMSecKey, 1000, 9999);

        public const string RandomizeHasNextStepKey = "SyntheticNodeContentZoneData.HasNextStep";
        /// <summary>
        /// Consumed by RandomBoolean in Randomize; when it yields true, a nested next step is
        /// randomized, and that step can chain further by the same rule.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasNextStep =
            new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 1);

        public const string RandomizeStepNameIndexKey = "SyntheticNodeContentZoneData.StepNameIndex";

        // 0 is the no step or one step got root version
        // 1,2,3 are transaction and expected stay as is
        private static readonly RandomizeParameter RandomizeStepNameIndex =
            new RandomizeParameter(RandomizeStepNameIndexKey, 0, 0, 0, 1, 2, 3);

        #endregion randomize
        #region logging constants
        
        #endregion logging constants
        #region json constants
        private const string JsonKeyData = "Data";                                  
             #endregion constants
        #region variables
        public DateTime ActualRuntimeUtc
        {
            get { return _actualRuntimeUtc; }
            set { _actualRuntimeUtc = value; }
        }
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, the same value Clear assigns.
        /// </summary>
        private DateTime _actualRuntimeUtc = new DateTime();


        public SyntheticNodeContentZoneDictionary ContentZoneDictionary
        {
            get { return _contentZoneDictionary;}
            set { _contentZoneDictionary = value;}
        }
        /// <summary>
        /// Starts non-null so Write, Read, Clear and Randomize can call it directly. The
        /// results-data constructor keeps this empty dictionary when the results are not logable or
        /// carry no dictionary.
        /// </summary>
        private SyntheticNodeContentZoneDictionary _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();

        public int DocumentCompleteTimeMSec
        {
            get { return _documentCompleteTimeMSec; }
            set { _documentCompleteTimeMSec = value; }
        }
        private int _documentCompleteTimeMSec;

        public SyntheticNodeContentZoneRawData NextStepRawData
        {
            get { return _nextStepRawData; }
            set { _nextStepRawData = value; }
        }
        /// <summary>
        /// The following transaction step; null ends the chain.
        /// </summary>
        private SyntheticNodeContentZoneRawData _nextStepRawData;

        public ushort? StepNameIndex
        {
            get { return _stepNameIndex; }
            set { _stepNameIndex = value; }
        }
        /// <summary>
        /// Null means no step index. Randomize turns a drawn 0 into null, and Equals treats null
        /// and 0 as equal through GetValueOrDefault.
        /// </summary>
        private ushort? _stepNameIndex;

        /// <summary>
        /// Cache for the index-0 aggregate built by GetTransactionStepRawData. It is not written,
        /// copied or compared, and Read and Clear reset it.
        /// </summary>
        private SyntheticNodeContentZoneRawData _rawDataAllSteps;

        #endregion variables
        #region loading
        #endregion loading
        #region sql
        #endregion sql
        #region constructor

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public SyntheticNodeContentZoneRawData()
        {
        }

        /// <summary>
        /// Passes true, and each nested copy calls this same constructor, so the whole chain of
        /// next steps is copied step by step.
        /// </summary>
        public SyntheticNodeContentZoneRawData(SyntheticNodeContentZoneRawData copyFrom) 
            : this(copyFrom, true)
        {
        }

        /// <summary>
        /// With includeNextStepData false the copy holds only this step. GetTransactionStepRawData
        /// uses that form to seed its aggregate, so later Aggregate calls work on a separate
        /// dictionary object.
        /// </summary>
        public SyntheticNodeContentZoneRawData(SyntheticNodeContentZoneRawData copyFrom, bool includeNextStepData)
            : base(copyFrom)
        {
            _actualRuntimeUtc = copyFrom._actualRuntimeUtc;
            _documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
            _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(copyFrom._contentZoneDictionary);
            if (includeNextStepData && copyFrom._nextStepRawData != null)
                _nextStepRawData = new SyntheticNodeContentZoneRawData(copyFrom._nextStepRawData);
            _stepNameIndex = copyFrom._stepNameIndex;
        }

        /// <summary>
        /// Takes runtime and timing from the results. When doDictionaryClone is false, the results'
        /// dictionary object is shared, so changes through either side show in both.
        /// NextStepRawData and StepNameIndex stay null.
        /// </summary>
        public SyntheticNodeContentZoneRawData(SyntheticNodeSingleObjectTestResultsData resultsData, bool doDictionaryClone)
        {
            _actualRuntimeUtc = resultsData.ActualRuntime;
            _documentCompleteTimeMSec = resultsData.DocumentCompleteOrTotalTimeMSec;
            if (resultsData.IsLogable)
            {
                SyntheticNodeContentZoneDictionary dictionart = resultsData.ContentZoneDictionary;
                if (dictionart != null)
                {
                    if (!doDictionaryClone)
                        _contentZoneDictionary = dictionart;
                    else
                        _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(dictionart);
                }
            }
        }
        #endregion constructor
        #region randomize

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion randomize
        public object Clone()
        {
            return new SyntheticNodeContentZoneRawData(this);
        }
        /// <summary>
        /// The field order here must match Read: base fields, date, dictionary, then the next step
        /// as a nested record, then the version-gated fields and an end marker. For example, a
        /// version-2 record writes the int time but no step index.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteDateTime(writer, _actualRuntimeUtc);
            _contentZoneDictionary.Write(writer);
            BinaryFileUtility.WriteObject(writer, _nextStepRawData);
            byte version = this.Version;
            if (version > 1)
            {
                writer.Write(_documentCompleteTimeMSec);
                if (version > 2)
                {
                    BinaryFileUtility.WriteNullable(writer, _stepNameIndex);
                }
            }
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        /// <summary>
        /// The gated fields and the cache are reset before the version checks. A stored record of
        /// an older version therefore leaves defaults rather than stale values in a reused
        /// instance. Version is checked after base.Read, so the gates follow the stored record.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadDateTime(reader, ref _actualRuntimeUtc);
            _contentZoneDictionary.Read(reader);
            BinaryFileUtility.ReadObject(reader, ref _nextStepRawData, false);

            byte version = Version;
            _documentCompleteTimeMSec = 0;
            _stepNameIndex = null;
            _rawDataAllSteps = null;

            if (version > 1)
            {
                _documentCompleteTimeMSec = reader.ReadInt32();
                if (version > 2)
                {
                    BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);
                }
            }
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        /// <summary>
        /// Compares the next-step chain recursively through ObjectUtility.Equals and ignores the
        /// cached aggregate.
        /// </summary>
        public bool Equals(SyntheticNodeContentZoneRawData other)
        {
            bool retVal = base.Equals(other)
                          && _actualRuntimeUtc.Equals(other._actualRuntimeUtc)
                          && _documentCompleteTimeMSec.Equals(other._documentCompleteTimeMSec)
                          && ObjectUtility.Equals(_contentZoneDictionary, other._contentZoneDictionary)
                          && ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData)
                          && _stepNameIndex.GetValueOrDefault().Equals(other._stepNameIndex.GetValueOrDefault())
                          ;
            return retVal;
        }

        /// <summary>
        /// Clear runs first so that fields above the chosen version keep their defaults. Version is
        /// set before the gated fields are drawn.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _actualRuntimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeUtc);
            _contentZoneDictionary.Randomize(parameters);
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep))
                _nextStepRawData = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneRawData>(parameters);
            var version = this.Version;
            if (version > 1)
            {
                _documentCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDocumentCompleteTimeMSec);
                if (version > 2)
                {
                    _stepNameIndex = RandomizeUtility.RandomUShort(parameters, RandomizeStepNameIndex);
                    // A drawn 0 stands for no step, matching the comment above
                    // RandomizeStepNameIndex, and is stored as null.
                    if (_stepNameIndex.Value == 0)
                        _stepNameIndex = null;
                }
            }
        }

        /// <summary>
        /// Version is left unchanged.
        /// </summary>
        public void Clear()
        {
            _actualRuntimeUtc = DateTime.MinValue;
            _contentZoneDictionary.Clear();
            _documentCompleteTimeMSec = 0;
            _nextStepRawData = null;
            _rawDataAllSteps = null;
            _stepNameIndex = null;
        }

        
        #region monitor
        /// <summary>
        /// Returns the content of the Monitor for this mode.
        /// </summary>
        /// <param name="format">The format of the wanted text</param> 
        /// <returns>The monitor content</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            // Renders key/value rows; the step index appears only when set, and the next step is
            // rendered recursively through MonitorQuerySingleton.
            var output = new HtmlWriter();

            output.TableKeyValueRecord("Actual-Runtime (UTC)", DateTimeUtility.GetString(
                            _actualRuntimeUtc, DateTimeUtility.Format.DateTime24NoTimeZone));

            output.TableKeyValueRecord("Document-Complete-Time (msec)", _documentCompleteTimeMSec);

            output.TableKeyValueRecord("Content-Zones", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _contentZoneDictionary));
            if (_stepNameIndex != null)
                output.TableKeyValueRecord("Step-Name-Index", _stepNameIndex.Value);

            if (_nextStepRawData != null)
            {
                output.TableKeyValueRecord("Next-Step", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextStepRawData));
            }

            return output.ToString();
        }
        #endregion monitor
        #region search
        #endregion search
        #region validations
        #endregion validations
        
        /// <summary>
        /// Walks the chain for index 2 and above. With index 3 the loop runs twice, root to step 1
        /// to step 2, and returns the third element. It returns null when the chain is shorter.
        /// Index 1 returns this. Index 0 returns this when there is no next step, and otherwise the
        /// cached aggregate.
        /// </summary>
        public SyntheticNodeContentZoneRawData GetTransactionStepRawData(ushort transactionStepIndex)
        {
            // 0 means all steps
            // 1 means root only
            // 2 means first step
            SyntheticNodeContentZoneRawData retVal = this;

            if (0 < transactionStepIndex)
            {
                while (transactionStepIndex > 1 && retVal != null)
                {
                    retVal = retVal._nextStepRawData;
                    transactionStepIndex--;
                }
            }
            else
            {
                if (_nextStepRawData != null)
                {
                    if (_rawDataAllSteps == null)
                    {
                        // The seed is a copy of the root without its chain, and each following
                        // step's dictionary is aggregated into it in chain order.
                        _rawDataAllSteps = new SyntheticNodeContentZoneRawData(this, false);
                        for (SyntheticNodeContentZoneRawData step = _nextStepRawData;
                            step != null;
                            step = step._nextStepRawData)
                        {
                            _rawDataAllSteps._contentZoneDictionary.Aggregate(
                                step._contentZoneDictionary);
                        }

                    }
                    // Later calls return the cached object, so changes made to the chain after the
                    // first build do not show until Read or Clear resets the cache.
                    retVal = _rawDataAllSteps;
                }
            }

            return retVal;
        }

        public bool AggregateMeasurement(
            IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData, int contentZoneId)
        {
            bool retVal = false;

            // The step is chosen by helperData.TransactionStepIndex, using the same index rules as
            // GetTransactionStepRawData.
            SyntheticNodeContentZoneRawData step = GetTransactionStepRawData(helperData.TransactionStepIndex);
            if (step != null)
            {
                // The document-complete time always comes from the root record, even when a later
                // step is selected.
                helperData.DocumentCompleteTimeMSec = _documentCompleteTimeMSec;
                // Returns false without touching helperData when the index points past the end of
                // the chain.
                retVal = step.ContentZoneDictionary.AggregateMeasurement(
                    measurement, metricType, helperData, contentZoneId);
            }
            return retVal;

        }
    }
}
