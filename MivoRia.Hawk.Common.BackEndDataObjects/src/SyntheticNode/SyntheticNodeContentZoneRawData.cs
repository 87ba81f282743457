/*
 * Holds the content-zone measurements of one synthetic test step, together with a singly linked
 * chain of the steps that follow it, and moves that chain in and out of a versioned binary record.
 * Each node carries its own run time, document-complete time, optional step name index and
 * dictionary, and the next step is written as a nested object. GetTransactionStepRawData picks one
 * step by a 1-based index. For index 0 it builds and caches a copy of this step whose dictionary
 * is the sum of all steps. AggregateMeasurement feeds the chosen step's dictionary into a report.
 * Clear and Read drop that cached sum.
 */
using System;
using System.Collections;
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
    public class SyntheticNodeContentZoneRawData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeContentZoneRawData>, IRandomize
    {
        public SyntheticNodeContentZoneRawData()
        {
        }

        /// <summary>
        /// Deep-copies the whole chain, because each following step is copied through this same
        /// constructor, so every later node is cloned too. The cached all-steps sum is not copied
        /// and is rebuilt on demand.
        /// </summary>
        public SyntheticNodeContentZoneRawData(SyntheticNodeContentZoneRawData copyFrom)
            : this(copyFrom, true)
        {
        }

        /// <summary>
        /// With includeNextStepData false the copy stands alone with no next step, which is how
        /// GetTransactionStepRawData starts the all-steps sum from this step only. The dictionary
        /// is always copied, never shared.
        /// </summary>
        public SyntheticNodeContentZoneRawData(SyntheticNodeContentZoneRawData copyFrom, bool includeNextStepData)
            : base(copyFrom)
        {
            // Copy it
            _actualRuntimeUtc = copyFrom._actualRuntimeUtc;
            _documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
            _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(copyFrom._contentZoneDictionary);
            if (includeNextStepData && null != copyFrom._nextStepRawData)
            {
                _nextStepRawData = new SyntheticNodeContentZoneRawData(copyFrom._nextStepRawData);
            }
            _stepNameIndex = copyFrom._stepNameIndex;
        }

        /// <summary>
        /// Builds a single step from test results, with no next step and no step name index; the
        /// caller does any linking. When the results are not logable or carry no dictionary, the
        /// default empty dictionary is kept. With doDictionaryClone false the results' dictionary
        /// instance is shared, so later changes to either side show in both.
        /// </summary>
        public SyntheticNodeContentZoneRawData(SyntheticNodeSingleObjectTestResultsData resultsData, bool doDictionaryClone)
        {
            _actualRuntimeUtc = resultsData.ActualRuntime;
            _documentCompleteTimeMSec = resultsData.DocumentCompleteOrTotalTimeMSec;
            if (resultsData.IsLogable)
            {
                // Generate this one
                SyntheticNodeContentZoneDictionary contentZoneDictionary = resultsData.ContentZoneDictionary;
                if (null != contentZoneDictionary)
                {
                    if (false == doDictionaryClone)
                    {
                        _contentZoneDictionary = contentZoneDictionary;
                    }
                    else
                    {
                        _contentZoneDictionary = new SyntheticNodeContentZoneDictionary(contentZoneDictionary);
                    }
                }
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public object Clone()
        {
            return new SyntheticNodeContentZoneRawData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // Base
            base.Write(writer);

            // Actual-Runtime
            BinaryFileUtility.WriteDateTime(writer, _actualRuntimeUtc);

            // Name zones
            _contentZoneDictionary.Write(writer);

            // Next step
            BinaryFileUtility.WriteObject(writer, _nextStepRawData);

            // Optional fields depend on the instance Version, not on CurrentVersion. A version 1
            // record stops after the next-step object, version 2 adds the 32-bit document-complete
            // time, and version 3 and up add the step name index. Read must consume them in the
            // same order.
            byte version = Version;
            if(version>1)
            {
                // Added in v2
                writer.Write(_documentCompleteTimeMSec);
                if (version > 2)
                {
                    // Added in v3
                    // Step name index
                    BinaryFileUtility.WriteNullable(writer, _stepNameIndex);
                }
            }
            
            // End of record
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            // Version
            base.Read(reader);

            // Actual-Runtime
            BinaryFileUtility.ReadDateTime(reader, ref _actualRuntimeUtc);

            // Name zones
            ((BaseVersionedData)_contentZoneDictionary).Read(reader);

            // Next step
            BinaryFileUtility.ReadObject<SyntheticNodeContentZoneRawData>(reader, ref _nextStepRawData, false);

            byte version = Version;
            // Fields absent from older versions are reset before the version checks. Reading a
            // version 1 record into a used instance therefore leaves document-complete time 0 and
            // step name index null rather than stale values.
            _documentCompleteTimeMSec = 0;
            _stepNameIndex = null;
            // The cached all-steps sum is dropped because the chain it was built from has just
            // been replaced.
            _rawDataAllSteps = null;

            if (version > 1)
            {
                // Added in v2
                _documentCompleteTimeMSec = reader.ReadInt32();
                if (version > 2)
                {
                    BinaryFileUtility.ReadNullable(reader, out _stepNameIndex);
                }
            }

            // End of record
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// The step name index compares null and 0 as equal: null on one side and 0 on the other
        /// both become 0, so the result is true. The cached all-steps sum takes no part in
        /// equality, and the next-step chains are compared through ObjectUtility.
        /// </summary>
        public bool Equals(SyntheticNodeContentZoneRawData other)
        {
            bool ret = base.Equals(other)
                && _actualRuntimeUtc.Equals(other._actualRuntimeUtc)
                && _documentCompleteTimeMSec.Equals(other._documentCompleteTimeMSec)
                && ObjectUtility.Equals(_contentZoneDictionary, other._contentZoneDictionary)
                && ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData)
                && (_stepNameIndex??0).Equals(other._stepNameIndex??0);

            return ret;
        }

        /// <summary>
        /// Clear runs first, so fields the chosen version lacks stay at their defaults; with
        /// Version 1 the document-complete time stays 0 and the step name index stays null. A next
        /// step, when chosen, is randomized as a whole new object, and that object may add a
        /// further step of its own.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear first
            Clear();

            // Version
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // Actual-Runtime
            _actualRuntimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeUtc);

            // Name zone -- always randomize
            _contentZoneDictionary.Randomize(parameters);

            // Next Step
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep))
            {
                // recursive
                _nextStepRawData = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneRawData>(parameters);
            }

            // Now that we have the version, adjust
            byte version = Version;
            if (version > 1)
            {
                _documentCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDocumentCompleteTimeMSec);
                if (version > 2)
                {
                    _stepNameIndex = RandomizeUtility.RandomUShort(parameters, RandomizeStepNameIndex);
                    if (_stepNameIndex.Value == 0)
                    {
                        // Don't want to store zero
                        _stepNameIndex = null;
                    }
                }
            }
        }

        /// <summary>
        /// The dictionary is cleared in place, not replaced, so a dictionary shared through
        /// doDictionaryClone false is emptied for its other holder too.
        /// </summary>
        public void Clear()
        {
            _actualRuntimeUtc = DateTime.MinValue;
            _contentZoneDictionary.Clear();
            _documentCompleteTimeMSec = 0;
            _nextStepRawData = null;
            // The cached all-steps sum is reset here as well.
            _rawDataAllSteps = null;
            _stepNameIndex = null;
        }

        /// <summary>
        /// Nests the next step's monitor output inside this one, so the display walks the whole
        /// chain. The step name index row appears only when it is set.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter builder = new HtmlWriter();

            builder.TableKeyValueRecord("Actual-Runtime (UTC)", DateTimeUtility.GetString(_actualRuntimeUtc));
            builder.TableKeyValueRecord("Document-Complete-Time (msec)", _documentCompleteTimeMSec);
            builder.TableKeyValueRecord("Content-Zones", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _contentZoneDictionary));
            if (_stepNameIndex.HasValue)
            {
                builder.TableKeyValueRecord("Step-Name-Index", _stepNameIndex.Value);
            }

            if (null != _nextStepRawData)
            {
                builder.TableKeyValueRecord("Next-Step", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextStepRawData));
            }
            return builder.ToString();
        }

        /// <summary>
        /// transactionStepIndex is 1-based: 1 returns this step, and n walks n-1 links, so 3 moves
        /// twice to reach the third step. An index past the end yields null; for a two-step chain,
        /// 4 reaches null after two moves. Index 0 means all steps. It returns this step itself
        /// when there is no next step. Otherwise it returns a cached copy of this step with every
        /// later step's dictionary aggregated into it.
        /// </summary>
        public SyntheticNodeContentZoneRawData GetTransactionStepRawData(ushort transactionStepIndex)
        {
            SyntheticNodeContentZoneRawData nextStepRawData = this;

            if (0 < transactionStepIndex)
            {
                // Count down to get to the current step
                while (1 < transactionStepIndex && null != nextStepRawData)
                {
                    nextStepRawData = nextStepRawData._nextStepRawData;
                    transactionStepIndex--;
                }
            }
            else if (null != _nextStepRawData)
            {
                // The sum is built once and cached. Changes made to the chain later are not
                // reflected until Clear, Read or a new instance is used.
                if (null == _rawDataAllSteps)
                {
                    // Copied without the next step so the sum carries no chain of its own. The
                    // loop then folds in every following step, starting from the second.
                    _rawDataAllSteps = new SyntheticNodeContentZoneRawData(this, false);
                    SyntheticNodeContentZoneRawData iterator = _nextStepRawData;
                    while (null != iterator)
                    {
                        _rawDataAllSteps._contentZoneDictionary.Aggregate(iterator._contentZoneDictionary);
                        iterator = iterator._nextStepRawData;
                    }
                }
                nextStepRawData = _rawDataAllSteps;
            }
            return nextStepRawData;
        }

        /// <summary>
        /// Returns false when the requested step does not exist. The document-complete time handed
        /// to helperData is always this node's value, even when a later step or the all-steps sum
        /// is aggregated.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData, int contentZoneId)
        {
            bool ret = false;
            SyntheticNodeContentZoneRawData stepData = GetTransactionStepRawData(helperData.TransactionStepIndex);
            if (null != stepData)
            {
                helperData.DocumentCompleteTimeMSec = _documentCompleteTimeMSec;
                ret = stepData.ContentZoneDictionary.AggregateMeasurement(measurement, metricType, helperData, contentZoneId);
            }
            return ret;
        }

        public SyntheticNodeContentZoneDictionary ContentZoneDictionary
        {
            get
            {
                return _contentZoneDictionary;
            }
            set
            {
                _contentZoneDictionary = value;
            }
        }

        public DateTime ActualRuntimeUtc
        {
            get
            {
                return _actualRuntimeUtc;
            }
            set
            {
                _actualRuntimeUtc = value;
            }
        }

        public int DocumentCompleteTimeMSec
        {
            get
            {
                return _documentCompleteTimeMSec;
            }
            set
            {
                _documentCompleteTimeMSec = value;
            }
        }

        /// <summary>
        /// Replacing the next step here, or the dictionary above, does not drop an all-steps sum
        /// already cached.
        /// </summary>
        public SyntheticNodeContentZoneRawData NextStepRawData
        {
            get
            {
                return _nextStepRawData;
            }
            set
            {
                _nextStepRawData = value;
            }
        }

        public ushort? StepNameIndex
        {
            get
            {
                return _stepNameIndex;
            }
            set
            {
                _stepNameIndex = value;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        /// <summary>
        /// Highest layout Write, Read and Randomize know; version 3 and above include the step name
        /// index.
        /// </summary>
        public const byte CurrentVersionValue = 3;


        // Randomize stuff
        public const string RandomizeVersionKey = "SyntheticNodeContentZoneData.Version";
        public const string RandomizeActualRuntimeUtcKey = "SyntheticNodeContentZoneData.ActualRuntimeUtc";
        public const string RandomizeDocumentCompleteTimeMSecKey = "SyntheticNodeContentZoneData.DocumentCompleteTimeMSec";
        public const string RandomizeHasNextStepKey = "SyntheticNodeContentZoneData.HasNextStep";
        public const string RandomizeStepNameIndexKey = "SyntheticNodeContentZoneData.StepNameIndex";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeActualRuntimeUtc = new RandomizeParameter(RandomizeActualRuntimeUtcKey, 1, 100);
        private static readonly RandomizeParameter RandomizeDocumentCompleteTimeMSec = new RandomizeParameter(RandomizeDocumentCompleteTimeMSecKey, 1000, 9999);
        private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(RandomizeStepNameIndexKey, 0, 0, 0, 1, 2, 3);


        private const string JsonKeyData = "Data";


        private DateTime _actualRuntimeUtc;
        private SyntheticNodeContentZoneDictionary _contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
        private int _documentCompleteTimeMSec;
        /// <summary>
        /// Null marks the end of the chain.
        /// </summary>
        private SyntheticNodeContentZoneRawData _nextStepRawData;
        /// <summary>
        /// Null means no index. Randomize never leaves it at 0, and Equals treats null as 0.
        /// </summary>
        private ushort? _stepNameIndex;

        // This gets built on demand, caching the results
        private SyntheticNodeContentZoneRawData _rawDataAllSteps;
    }
}
