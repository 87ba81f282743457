/*
 * Holds one synthetic-node sample (actual runtime, document-complete time and a host collection
 * dictionary) that can link to further samples, one per transaction step, through NextStepRawData.
 * Write and Read stream the fields in a fixed order, and the Version from the base class decides
 * whether the later fields are present. GetTransactionStepRawData returns one step of the chain,
 * or a cached object that merges every step. AggregateMeasurement uses that result to feed a
 * measurement into the selected step's dictionary. Randomize fills the fields from keyed
 * RandomizeParameter entries and follows the same version gates.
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
  public class SyntheticNodeHostCollectionRawData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeHostCollectionRawData>, IRandomize
    {
    /// <summary>
    /// Version 2 adds the document-complete time and version 3 adds the step-name index; Write,
    /// Read and Randomize all compare against these numbers.
    /// </summary>
    public const byte     CurrentVersionValue       = 3;
    public const string   RandomizeVersionKey       = "SyntheticNodeHostCollectionData.Version";

    #region Randomize Monitor Parameters
    public const string RandomizeActualRuntimeUtcKey       = "SyntheticNodeHostCollectionData.ActualRuntimeUtc";
    public const string RandomizeDocumentCompleteTimeMSecKey = "SyntheticNodeHostCollectionData.DocumentCompleteTimeMSec";
    public const string RandomizeHasNextStepKey            = "SyntheticNodeHostCollectionData.HasNextStep";
    public const string RandomizeStepNameIndexKey          = "SyntheticNodeHostCollectionData.StepNameIndex";
    #endregion

    private static readonly RandomizeParameter RandomizeVersion                   = new RandomizeParameter(RandomizeVersionKey                     , CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeActualRuntimeUtc          = new RandomizeParameter(RandomizeActualRuntimeUtcKey            , 1L, 100L);
    private static readonly RandomizeParameter RandomizeDocumentCompleteTimeMSec  = new RandomizeParameter(RandomizeDocumentCompleteTimeMSecKey     , 1000L, 9999L);
    private static readonly RandomizeParameter RandomizeHasNextStep               = new RandomizeParameter(RandomizeHasNextStepKey                 , 0L, 0L, 0L, 1L);
    private static readonly RandomizeParameter RandomizeStepNameIndex             = new RandomizeParameter(RandomizeStepNameIndexKey               , 0L, 0L, 0L, 1L, 2L, 3L);

    private const string JsonKeyData = "Data";

    private DateTime _actualRuntimeUtc;
    private int      _documentCompleteTimeMSec;

    /// <summary>
    /// Link to the following transaction step; null ends the chain.
    /// </summary>
    private SyntheticNodeHostCollectionRawData _nextStepRawData;
    private ushort?  _stepNameIndex;

    public SyntheticNodeHostCollectionRawData() { }

    public SyntheticNodeHostCollectionRawData(SyntheticNodeHostCollectionRawData copyFrom) : this(copyFrom, true) { }
    /// <summary>
    /// The dictionary is deep-copied, and the next step goes through the one-argument constructor,
    /// so the whole remaining chain is copied. With includeNextStepData false the copy stands
    /// alone, which the all-steps merge relies on. The cached merge is not carried over.
    /// </summary>
    public SyntheticNodeHostCollectionRawData(SyntheticNodeHostCollectionRawData copyFrom, bool includeNextStepData) : base(copyFrom)
      {
      _actualRuntimeUtc         = copyFrom._actualRuntimeUtc;
      _documentCompleteTimeMSec = copyFrom._documentCompleteTimeMSec;
      _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(copyFrom._hostCollectionDictionary);
      if (includeNextStepData && copyFrom._nextStepRawData != null) _nextStepRawData = new SyntheticNodeHostCollectionRawData(copyFrom._nextStepRawData);
      _stepNameIndex            = copyFrom._stepNameIndex;
      }

    /// <summary>
    /// If the results are not logable or carry no dictionary, the empty dictionary from the field
    /// initializer stays in place. With doDictionaryClone false the instance is shared, so later
    /// changes to it show up in both objects.
    /// </summary>
    public SyntheticNodeHostCollectionRawData(SyntheticNodeSingleObjectTestResultsData resultsData, bool doDictionaryClone)
      {
      _actualRuntimeUtc = resultsData.ActualRuntime;
      _documentCompleteTimeMSec = resultsData.DocumentCompleteOrTotalTimeMSec;
      if (resultsData.IsLogable)
        {
        SyntheticNodeHostCollectionDictionary hostCollectionDictionary = resultsData.HostCollectionDictionary;
        if (hostCollectionDictionary != null)
          {
          if (!doDictionaryClone) _hostCollectionDictionary = hostCollectionDictionary;
          else _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary(hostCollectionDictionary);
          }
        }
      }

    public DateTime ActualRuntimeUtc
      {
      get => _actualRuntimeUtc;
      set => _actualRuntimeUtc = value;
      }

    public int DocumentCompleteTimeMSec
      {
      get => _documentCompleteTimeMSec;
      set => _documentCompleteTimeMSec = value;
      }

    public SyntheticNodeHostCollectionDictionary HostCollectionDictionary
      {
      get => _hostCollectionDictionary;
      set => _hostCollectionDictionary = value;
      }

    /// <summary>Provides the ability to string together sets of data representing a transaction step.</summary>
    public SyntheticNodeHostCollectionRawData NextStepRawData
      {
      get => _nextStepRawData;
      set => _nextStepRawData = value;
      }

    public ushort? StepNameIndex
      {
      get => _stepNameIndex;
      set => _stepNameIndex = value;
      }

    public override byte CurrentVersion => CurrentVersionValue;

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) =>
      RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

    /// <summary>
    /// Deep copy that includes the whole next-step chain.
    /// </summary>
    public object Clone() => new SyntheticNodeHostCollectionRawData(this);

    /// <summary>
    /// The order here must match Read exactly: base, runtime, dictionary, next step, then the
    /// version-gated fields, then the end marker. For example, version 2 writes the
    /// document-complete time but no step index.
    /// </summary>
    public override void Write(BinaryWriter writer)
      {
      base.Write(writer);
      BinaryFileUtility.WriteDateTime(writer, _actualRuntimeUtc);

      // The dictionary is written with no null check, so the HostCollectionDictionary property
      // must not hold null at this point.
      _hostCollectionDictionary.Write(writer);
      BinaryFileUtility.WriteObject(writer, _nextStepRawData);

      byte version = Version;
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

    public override void Read(BinaryReader reader)
      {
      base.Read(reader);
      BinaryFileUtility.ReadDateTime(reader, ref _actualRuntimeUtc);

      _hostCollectionDictionary.Read(reader);
      BinaryFileUtility.ReadObject(reader, ref _nextStepRawData, false);

      byte version = Version;

      // Reset before the version-gated reads so an older record does not keep values from a
      // previous object. The cached merge is dropped because the chain may have changed.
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

    public bool Equals(SyntheticNodeHostCollectionRawData other)
      {
      // GetValueOrDefault makes a null step index and 0 compare equal. Next steps are compared
      // through ObjectUtility, so whole chains are compared.
      bool isEqual = base.Equals(other) && _actualRuntimeUtc.Equals(other._actualRuntimeUtc) && _documentCompleteTimeMSec.Equals(other._documentCompleteTimeMSec) && ObjectUtility.Equals(_hostCollectionDictionary, other._hostCollectionDictionary) && ObjectUtility.Equals(_nextStepRawData, other._nextStepRawData) && _stepNameIndex.GetValueOrDefault().Equals(other._stepNameIndex.GetValueOrDefault());
      return isEqual;
      }

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
      // Clearing first leaves any field that the chosen version lacks at its default.
      Clear();

      // The version is picked first because the later fields depend on it.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _actualRuntimeUtc = RandomizeUtility.RandomDateTime(parameters, RandomizeActualRuntimeUtc);

      _hostCollectionDictionary.Randomize(parameters);
      // The next step is built from the same parameters, so the chain can grow several steps long.
      if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep)) _nextStepRawData = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionRawData>(parameters);

      byte version = Version;
      if (version > 1)
        {
        _documentCompleteTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeDocumentCompleteTimeMSec);
        if (version > 2)
          {
          _stepNameIndex = RandomizeUtility.RandomUShort(parameters, RandomizeStepNameIndex);
          // A random 0 is stored as null, which Equals treats the same way.
          if (_stepNameIndex.Value == 0) _stepNameIndex = null;
          }
        }
      }

    /// <summary>
    /// The dictionary is emptied in place rather than replaced, and Version is left unchanged.
    /// </summary>
    public void Clear()
      {
      _actualRuntimeUtc     = DateTime.MinValue;
      _documentCompleteTimeMSec = 0;
      _hostCollectionDictionary.Clear();
      _nextStepRawData      = null;
      _rawDataAllSteps      = null;
      _stepNameIndex         = null;
      }

    /// <summary>
    /// Builds an HTML key/value table. The step index and next-step rows appear only when set, and
    /// the next step is rendered through the monitor query, so the chain nests.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
      {
      HtmlWriter hw = new HtmlWriter();

      // Add static data
      hw.TableKeyValueRecord("Actual-Runtime (UTC)", DateTimeUtility.GetString(_actualRuntimeUtc, DateTimeUtility.Format.iso8601Sortable));
      hw.TableKeyValueRecord("Document-Complete-Time (msec)", _documentCompleteTimeMSec);

      hw.TableKeyValueRecord("Host-Collections", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _hostCollectionDictionary));

      if (_stepNameIndex != null) hw.TableKeyValueRecord("Step-Name-Index", _stepNameIndex.Value);

      if (_nextStepRawData != null)
        {
        hw.TableKeyValueRecord("Next-Step", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextStepRawData));
        }
      return hw.ToString();
      }

    // Transaction Scripts
    // ---------------------------------------------
    public SyntheticNodeHostCollectionRawData GetTransactionStepRawData(ushort transactionStepIndex)
      {
      // Index 1 returns this object. Index 3 moves along the chain twice, to
      // this._nextStepRawData._nextStepRawData. An index past the end of the chain returns null.
      SyntheticNodeHostCollectionRawData syntheticNodeHostCollectionData = this;

      // Gets specific step
      if (0 < transactionStepIndex)
        {
        // 0 is inclusive of all steps. 1 is this. After that, we traverse the next steps.
        while (1 < transactionStepIndex && syntheticNodeHostCollectionData != null)
          {
          syntheticNodeHostCollectionData = syntheticNodeHostCollectionData._nextStepRawData;
          transactionStepIndex--;
          }
        }

      // Aggregate all steps into one raw data object
      else
        {
        // A single-step object asked for index 0 returns itself.
        if (_nextStepRawData != null)
          {
          // The combined object is built once and reused on later calls with index 0. It is not
          // copied, written or compared; Clear and Read drop it.
          if (_rawDataAllSteps == null)
            {
            // Starts from a copy of this step without its chain, so the first step's hosts form
            // the base and later steps are merged in. For three steps the result holds step1 +
            // step2 + step3.
            _rawDataAllSteps = new SyntheticNodeHostCollectionRawData(this, false);
            for (SyntheticNodeHostCollectionRawData nextStepRawData = _nextStepRawData; nextStepRawData != null; nextStepRawData = nextStepRawData._nextStepRawData)
              {
              _rawDataAllSteps._hostCollectionDictionary.Aggregate(nextStepRawData._hostCollectionDictionary, false);
              }
            }
          syntheticNodeHostCollectionData = _rawDataAllSteps;
          }
        }
      return syntheticNodeHostCollectionData;
      }

    /// <summary>
    /// Every instance starts with its own empty dictionary; constructors may replace it.
    /// </summary>
    private SyntheticNodeHostCollectionDictionary _hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();

    // Only used when aggregating many steps together
    private SyntheticNodeHostCollectionRawData _rawDataAllSteps = null;

    /// <summary>
    /// Returns false when the requested step lies beyond the chain. Otherwise it returns whatever
    /// the selected step's dictionary reports.
    /// </summary>
    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData, string name)
      {
      bool isAdded = false;
      SyntheticNodeHostCollectionRawData syntheticNodeHostCollectionData = GetTransactionStepRawData(helperData.TransactionStepIndex);
      if (syntheticNodeHostCollectionData != null)
        {
        // The document-complete time always comes from this object, the first step, even when a
        // later step or the merge is selected.
        helperData.DocumentCompleteTimeMSec = _documentCompleteTimeMSec;
        isAdded = syntheticNodeHostCollectionData.HostCollectionDictionary.AggregateMeasurement(measurement, metricType, helperData, name);
        }
      return isAdded;
      }
    }
  }
