/*
 * Holds one WebPageTest run result and, through NextStep, the later steps of the same transaction.
 * ResultsRecordType decides which nested object carries the data: a details Record (default, step
 * or Lighthouse form) or a JsonObjectWaterfallRecord, and CreateNestedRecordByResultsRecordType
 * allocates the matching one. Most properties forward to Record, fall back to the JSON record
 * where it also has the field, and otherwise return a default, while their setters silently do
 * nothing when no target exists. Write and Read use the version byte and the record type to choose
 * the binary layout, and Read must rebuild the nested object from the type before it reads into
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using ProtoBuf;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// Container for a linked list of WebPageTestRunResultsData objects, including siblings for repeat view.
    /// </summary>
    [Serializable]
    [DataContract]
    public class WebPageTestRunResultsData : PrimaryBaseSyntheticNodeTestResultsData, IComparable<WebPageTestRunResultsData>, ITestResultsStepData, IEquatable<WebPageTestRunResultsData>
    {
        #region Data Operations
		#region Navigation

        /// <summary>
        /// Recurses back through _prevStep until it reaches a step with no predecessor, so calling
        /// it on step 3 of a three-step chain visits steps 2 and 1 and returns step 1.
        /// </summary>
        public WebPageTestRunResultsData FirstStep
        {
            get { return (_prevStep != null) ? _prevStep.FirstStep : this; }
        }

        public WebPageTestRunResultsData LastStep
        {
            get
            {
                // Walks forward iteratively instead of recursing, so a long chain does not deepen
                // the call stack.
                WebPageTestRunResultsData step = this;
                while (step._nextStep != null)
                {
                    step = step._nextStep;
                }
                return step;
            }
        }
		#endregion
        #region Capture

        /// <summary> /// True for the (default) first view run, false for a repeat view run. Always false for HttpArchive records.</summary>
        public bool IsFirstView
        {
            // Without a Record this is false, so JSON waterfall results never report a first view,
            // and the setter drops the value.
            get { return Record != null && Record.RunType == AvailableWptRunType.FirstView; }
            set
            {
                if (Record != null)
                {
                    // Assigning false always stores RepeatView, replacing whatever other run type
                    // was there before.
                    Record.RunType = value ? AvailableWptRunType.FirstView : AvailableWptRunType.RepeatView;
                }
            }
        }
        public byte RunNumber
        {
            // Returns 0 when there is no Record, and the setter then discards the assignment.
            get { return Record != null ? Record.RunNumber : (byte) 0; }
            set
            {
                if (Record != null)
                {
                    Record.RunNumber = value;
                }
            }
        }
        public AvailableWptRunType RunType
        {
            // Reports None, not FirstView or RepeatView, when there is no Record.
            get { return Record?.RunType ?? AvailableWptRunType.None; }
            set
            {
                if (Record != null)
                {
                    Record.RunType = value;
                }
            }
        }
        public long InstantTestId
        {
            get { return Record?.InstantTestId ?? 0; }
            set
            {
                if (Record != null)
                {
                    Record.InstantTestId = value;
                }
            }
        }
        #endregion
        #region Test Step Data

        public string StepName
        {
            get
            {
                // The name is the step name index turned into text, or null when Record or the
                // index is missing.
                return Record?.StepNameIndex?.ToString();
            }
            // Assignments are ignored; the name can only change through the Record's index.
            set { }
        }

        public ITestResultsStepData NextStepData
        {
            // Exposes the same next step as NextStep, typed through the step interface.
            get { return _nextStep; }
        }

        #endregion
		#region IComparable<T>

		/// <inheritdoc />
		public int CompareTo(WebPageTestRunResultsData other)
		{
			// Only the base comparison applies here; record type, run type and run number are
			// compared only in CompareToBeyondReportWindowTime.
			return base.CompareTo(other);
		}

		#endregion
		#region Service Data
		public override AvailableSyntheticErrorType GetErrorType(int errorCode)
        {
            // Any nonzero code maps to WarningOther, so both 404 and -1 give WarningOther while 0
            // gives OK.
            return errorCode == 0 ? AvailableSyntheticErrorType.OK :
                AvailableSyntheticErrorType.WarningOther;
        }
		#endregion
        #endregion // Data Operations
        // Only for serialization
        public WebPageTestRunResultsData()
        {
        }

		#region Dynamic Configuration

		// Randomize Parameter conventions are referenced from here
		private static readonly RandomizeParameter RandomizeVersionWpt = new RandomizeParameter(RandomizeVersionWptKey,
																		 CurrentVersionValueWpt);
		/// <summary>
		/// Randomize uses this parameter to draw the record type byte, which is then cast to
		/// AvailableWptRecordType.
		/// </summary>
		private static readonly RandomizeParameter RandomizeResultsRecordType = new RandomizeParameter(RandomizeResultsRecordTypeKey,
																		1, 4);
		public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
		{
			// The base class parameters are resolved for a fixed base version first, and the WPT
			// version key is then layered on top of that result.
			IDictionary<string, RandomizeParameter> parametersLocal = PrimaryBaseSyntheticNodeTestResultsData.GetVersionParameters(17, parameters); 
			return RandomizeUtility.GetVersionParameters(version, parametersLocal, CurrentVersionValueWpt, RandomizeVersionWptKey);
		}
		#endregion // Dynamic Configuration
		#region Data Model

		public const byte CurrentVersionValueWpt = 2;
		public const string ClassName = "WebPageTestRunResultsData";

		// Randomize Parameter conventions are referenced from here
		public const string RandomizeVersionWptKey = "WebPageTestRunResultsData.VersionWpt";
		public const string RandomizeResultsRecordTypeKey = "WebPageTestRunResultsData.ResultsRecordType";


		private byte _versionWPT = CurrentVersionValueWpt;
		public byte VersionWpt
        {
            get { return _versionWPT; }
            // The setter validates the version, but Read assigns the backing field directly and so
            // bypasses this check.
            set { _versionWPT = ValidateVersionForReading(value, CurrentVersionValueWpt); }
        }
        [DataMember]
        public WebPageTestRunDetailsRecord Record { get; set; }

        /// <summary>
        /// Protobuf does not support nested objects as the "key" of a Dictionary<> or SortedDictionary<>. In such cases we provide these
        /// convenience readback properties. using.
        /// </summary>
		public int DeviceTypeId {
            get
            {
                // Prefers the Record, then the JSON record, and returns 0 when neither exists.
                return Record?.DeviceTypeId ?? JsonObjectWaterfallRecord?.DeviceTypeId ?? 0;
            }
            set
            {
                // Only the first nested object present is updated, so a result that has both never
                // writes to the JSON record.
                if (Record != null)
                {
                    Record.DeviceTypeId = value;
                    return;
                }
                
                if (JsonObjectWaterfallRecord != null)
                {
                    JsonObjectWaterfallRecord.DeviceTypeId = value;
                }
            }
		}

		/// <summary>
		/// Protobuf does not support nested objects as the "key" of a Dictionary<> or SortedDictionary<>. In such cases we provide these
		/// convenience readback properties. using.
		/// </summary>
		public int DevicePlatformTypeId {
			get
			{
				// Same precedence as DeviceTypeId: Record first, then the JSON record, then 0.
				return (Record?.DevicePlatformTypeId) ?? (JsonObjectWaterfallRecord?.DevicePlatformTypeId) ?? 0;
			}
            set
            {
                if (Record != null)
                {
                    Record.DevicePlatformTypeId = value;
                    return;
                }

                if (JsonObjectWaterfallRecord != null)
                {
                    JsonObjectWaterfallRecord.DevicePlatformTypeId = value;
                }
            }
		}

		/// <summary>
		/// Second and subsequent step in doing a transaction using an inferencing browser that remembers cookies
		/// </summary>
		private WebPageTestRunResultsData _nextStep;
        [DataMember]
        public WebPageTestRunResultsData NextStep
        {
            get { return _nextStep; }
            set
            {
                // Self-assignment is ignored so that a step cannot become its own successor and
                // predecessor.
                if (value != this)
                {
                    if (_nextStep != null)
                    {
                        // The old successor is detached first so that its back link no longer
                        // points here.
                        _nextStep._prevStep = null;
                    }
                    _nextStep = value;
                    if (_nextStep != null)
                    {
                        // The new successor gets a back link to this step, which FirstStep and
                        // PrevStep depend on.
                        _nextStep._prevStep = this;
                    }
                }
            }
        }
        /// <summary>
        /// Set only by the NextStep setter and not marked as a data member, so it is rebuilt
        /// whenever NextStep is assigned.
        /// </summary>
        private WebPageTestRunResultsData _prevStep;
        public WebPageTestRunResultsData PrevStep
        {
            get { return _prevStep; }
        }
		public long TestId
		{
			// TestId lives only in the Record; JSON results return 0 and ignore the setter.
			get { return Record?.TestId ?? 0L; }
			set
			{
				if (Record != null)
				{
					Record.TestId = value;
				}
			}
		}
		public bool IsRepeatView {
            // Any Record whose run type is not FirstView counts as a repeat view, including a run
            // type of None.
            get { return Record != null && !IsFirstView; }
        }
        public bool IsMedianRun {
            get { return Record?.IsMedianRun ?? false; }
            set
            {
                if (Record != null)
                {
                    Record.IsMedianRun = value;
                }
            }
        }
        #region Waterfall Setting

        public string WaterfallId
        {
            // Falls back to the JSON record's id and yields null when neither nested object
            // exists.
            get { return Record?.WaterfallId ?? JsonObjectWaterfallRecord?.WaterfallId; }
            set
            {
                if (Record != null)
                {
                    Record.WaterfallId = value;
                    return;
                }
                
                if (JsonObjectWaterfallRecord != null)
                {
                    JsonObjectWaterfallRecord.WaterfallId = value;
                }
            }
        }

		[DataMember]
		public AvailableWptRecordType ResultsRecordType { get; set; }

        public bool IsJsonObjectWaterfallRecord
        {
            // Decided by the type alone, not by whether a JsonObjectWaterfallRecord object has
            // actually been assigned.
            get { return ResultsRecordType == AvailableWptRecordType.JsonObjectWaterfallRecord; }
        }
        [DataMember]
        public WebPageTestRunDetailsJsonObjectWaterfallRecord JsonObjectWaterfallRecord { get; set; }
        #endregion
        #endregion
        #region Implementation of IBase...

        public override IPAddress Address
        {
            // Converts the Record's stored address on each read and yields null without a Record.
            get { return Record?.Address?.ToIPAddressObject(); }
        }
        /// <summary> /// The number of steps in a transaction, not counting Repeat View runs</summary>
        public byte CountTransactionSteps
        {
            get
            {
                // Counts from this step forward, not from FirstStep, so on the second step of a
                // three-step chain it returns 2.
                byte count = 1;
                if (_nextStep != null)
                {
                    count += _nextStep.CountTransactionSteps;
                }
                return count;
            }
        }
        public override int ErrorCode
        {
            get { return Record?.ErrorCode ?? 0; }
        }
        public override bool HasError
        {
            // Uses the Record's HasErrorAny flag, so JSON results never report an error here.
            get { return Record?.HasErrorAny ?? false; }
        }
        public override string Host
        {
            get { return UrlUtility.GetAuthorityFromUrl(Record?.Url); }
        }
        public override bool IsSsl
        {
            get { return !string.IsNullOrEmpty(Record?.Url) && Record.Url.StartsWith("https", StringComparison.InvariantCultureIgnoreCase); }
        }
        public override string KeyString
        {
            get
            {
                // For run number 3, a repeat view and device 5 this gives "<record type
                // byte>,3,1,5,<base key>", so repeat and first views of one run get different
                // keys.
                return
                    $"{(byte)ResultsRecordType}," +
                    $"{RunNumber}," +
                    $"{(IsRepeatView ? 1 : 0)}," +
                    $"{DeviceTypeId}," +
                    $"{base.KeyString}";
            }
        }
        public override string Name
        {
            get { return Record?.Url; }
        }

        public override int SyntheticLocationIdSecondary
        {
            // Takes the larger of the base value and DeviceTypeId, so a base of 0 with device 7
            // reads as 7.
            get { return Math.Max(base.SyntheticLocationIdSecondary, DeviceTypeId); }
            // Only the base value is stored, so the getter can still return DeviceTypeId after a
            // smaller value is assigned.
            set { base.SyntheticLocationIdSecondary = value; }
        }

        public override int SyntheticLocationIdSecondaryForMerging
        {
            get { return Math.Max(base.SyntheticLocationIdSecondaryForMerging, DeviceTypeId); }
        }

        /// <remarks>Not sure if this is a plausible setter</remarks>
        public override int TotalTimeMSec
        {
            get { return Record?.TotalTimeMSec ?? 0; }
            // Assignments are discarded; the value always comes from the Record, or is 0 without
            // one.
            set { }
        }

        #endregion
        #region ISyntheticNodeTestCompleteData

        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            // Both lists come from static methods on the details record, so every instance reports
            // the same metrics and dimensions.
            get { return WebPageTestRunDetailsRecord.GetRegisteredMetrics(); }
        }

		public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
		{
			get { return WebPageTestRunDetailsRecord.GetRegisteredDimensions(); }
		}

		#endregion
		#region Reading and Writing

		/// <inheritdoc />
		public override object Clone()
        {
            // Goes through the copy constructor, which clones the nested record and the rest of
            // the step chain.
            return new WebPageTestRunResultsData(this);
        }

        /// <summary>
        /// Reset to preserve capacity
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            // The nested records are cleared in place rather than released, which keeps their
            // capacity for reuse.
            JsonObjectWaterfallRecord?.Clear();
            Record?.Clear();
            // Resetting the type to None means CreateNestedRecordByResultsRecordType would now
            // allocate a Default record.
            ResultsRecordType = AvailableWptRecordType.None;
        }

        /// <inheritdoc />
        public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
        {
            // Results of any other subtype compare unequal without reaching the typed overload.
            WebPageTestRunResultsData otherWptTWR = other as WebPageTestRunResultsData;
		    return otherWptTWR != null && Equals(otherWptTWR);
        }

		/// <inheritdoc />
		public override int CompareToBeyondReportWindowTime(PrimaryBaseSyntheticNodeTestResultsData other)
		{
			// The base ordering wins; the WPT fields only break ties.
			int result = base.CompareToBeyondReportWindowTime(other);

			if (result != 0)
			{
				return result;
			}
			
			WebPageTestRunResultsData wptTest = other as WebPageTestRunResultsData;

			if (wptTest == null)
			{
				// A non-WPT result that ties on the base fields sorts after this one.
				return -1;
			}
	
			// Ties are broken by record type, then run type, then run number, so run 1 sorts
			// before run 2 of the same type.
			result = ResultsRecordType.CompareTo(wptTest.ResultsRecordType);

			if (result != 0)
			{
				return result;
			}

			result = RunType.CompareTo(wptTest.RunType);

			return result != 0 ? result : RunNumber.CompareTo(wptTest.RunNumber);
		}

		/// <inheritdoc />
        public bool Equals(WebPageTestRunResultsData other)
        {
            // TestId is compared only for JSON results; for Record results the whole Record is
            // compared, and the next step comparison recurses down the rest of the chain.
            return base.Equals(other)
                        && _versionWPT.Equals(other._versionWPT)
                        && ResultsRecordType.Equals(other.ResultsRecordType)
                        && string.Equals(WaterfallId, other.WaterfallId)
                        && (!IsJsonObjectWaterfallRecord
                                || 
                            TestId.Equals(other.TestId))
                        && DeviceTypeId.Equals(other.DeviceTypeId)
                        && (IsJsonObjectWaterfallRecord
                                ? ObjectUtility.Equals(JsonObjectWaterfallRecord, other.JsonObjectWaterfallRecord)
                                : ObjectUtility.Equals(Record, other.Record)
                                        && ObjectUtility.Equals(_nextStep, other._nextStep));
        }

        /// <inheritdoc />
        protected override void GetMonitorContent(HtmlWriter w)
        {
            // JSON results show only their JSON record; other results show the details record and
            // then the next step, which shows its own next step in turn.
            const MonitorFormat format = MonitorFormat.Inline;
            
            // Base class contents
            base.GetMonitorContent(w);

            w.TableKeyValueRecord($"Version-WPT", _versionWPT)
             .TableKeyValueRecord($"Results-Record-Type", ResultsRecordType);
            if (IsJsonObjectWaterfallRecord)
            {
                w.TableKeyValueRecord($"Json-Object-Waterfall-Record", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, JsonObjectWaterfallRecord));
                return;
            }
            
            w.TableKeyValueRecord($"Details-Record", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, Record));
            if (_nextStep != null)
            {
                w.TableKeyValueRecord($"Next-Step", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _nextStep));
            }
        }


		///<inheritdoc />
		public override void Write(BinaryWriter w)
        {
            // Layout: base fields, version, type byte, then either the JSON record or the Record
            // fields, each ending with an end-of-record marker.
            base.Write(w);
            // The version is passed by reference and may be adjusted, and the branches below read
            // the adjusted value.
            w.Write(ValidateVersionForWriting(ref _versionWPT, CurrentVersionValueWpt));
            w.Write((byte)ResultsRecordType);
            // Write in fixed order for binary identical read and write
            if (_versionWPT > 1 && IsJsonObjectWaterfallRecord)
            {
                // Only versions above 1 carry a JSON record; such results write no TestId,
                // DeviceTypeId or next step.
                JsonObjectWaterfallRecord.Write(w);
                BinaryFileUtility.WriteEndOfRecord(w);
                return;
            };
            if (_versionWPT < 2)
            {
                // Version 1 stores the waterfall id separately, while version 2 leaves it to the
                // Record's own data.
                BinaryFileUtility.WriteVarString1(w, WaterfallId);
            }
            // Eight bytes for TestId, then four for DeviceTypeId, which Read takes back in the
            // same order.
            w.Write(TestId);
            w.Write(DeviceTypeId);
            if (_versionWPT > 1)
            {
	            // Version 2 writes the Record directly, with no object marker, because Read
	            // rebuilds it from ResultsRecordType; a null Record would throw here.
	            Record.Write(w);
            }
            else
            {
	            BinaryFileUtility.WriteObject(w, Record);
            }
			// The next step is written as an object, which recursively writes the rest of the
			// chain or marks its absence.
			BinaryFileUtility.WriteObject(w, _nextStep);
			BinaryFileUtility.WriteEndOfRecord(w);
            return;
        }
        
        /// <inheritdoc />
        public override void Read(BinaryReader r)
        {
            base.Read(r);
            // Stored unvalidated, so the branches below follow exactly the layout version that was
            // written.
            _versionWPT = r.ReadByte();
            ResultsRecordType = (AvailableWptRecordType) r.ReadByte();
            // Must run before any nested read so that the matching Record or JSON object exists;
            // unknown type bytes are turned into Default.
            CreateNestedRecordByResultsRecordType();
            if (_versionWPT > 1 && IsJsonObjectWaterfallRecord)
            {
                JsonObjectWaterfallRecord.Read(r);
                BinaryFileUtility.ReadEndOfRecord(r);
                return;
            };
            // Read in fixed order for binary identical read and write
            if (_versionWPT < 2)
            {
                string string2header = null;
                BinaryFileUtility.ReadVarString1(r, ref string2header);
                // The setter writes to the Record created above when there is one.
                WaterfallId = string2header;
            }

            TestId = r.ReadInt64();
            DeviceTypeId = r.ReadInt32();
            // Copied into a local because the version 1 object read needs a ref variable.
            WebPageTestRunDetailsRecord record = Record;
            if(_versionWPT > 1)
            {
	            // Version 2 reads into the Record that CreateNestedRecordByResultsRecordType just
	            // created.
	            record.Read(r);
            }
            else
            {
	            BinaryFileUtility.ReadObject(r, ref record, true);
            }
            WebPageTestRunResultsData data = null;
            // The final argument is false here, unlike the Record read above, and the step read
            // may come back null at the end of a chain.
            BinaryFileUtility.ReadObject(r, ref data, false);
            // Assigned through NextStep, so the new step's _prevStep points back here.
            NextStep = data;
            BinaryFileUtility.ReadEndOfRecord(r);
            return;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            base.Randomize(parameters);
            // Version and type are drawn independently, which is why the check below can be
            // needed.
            _versionWPT = RandomizeUtility.RandomByte(parameters, RandomizeVersionWpt);
			ResultsRecordType = (AvailableWptRecordType) RandomizeUtility.RandomByte(parameters, RandomizeResultsRecordType);
			// Due to a problem in randomize, but legacy records can end up with AvailableWptRecordType.JsonObjectWaterfallRecord here, drop through to AvailableWptRecordType.Default
			if (IsJsonObjectWaterfallRecord && _versionWPT < 2)
			{
				// Writing a JSON record is only done for versions above 1, so a version 1 result
				// cannot carry one and falls back to Default.
				ResultsRecordType = AvailableWptRecordType.Default;
			}
            // Allocates a fresh nested object for the chosen type and then randomizes whichever
            // one was created.
            CreateNestedRecordByResultsRecordType();
            if (JsonObjectWaterfallRecord != null)
            {
                JsonObjectWaterfallRecord.Randomize(parameters);
            }
            else
            {
                Record.Randomize(parameters);
            }
        }

        /// <summary>
        /// Copy-Constructor provided for convenience and optimization. Avoid using this method. This is a Deep Copy.
        /// </summary>
        /// <param name="copyFrom"></param>
        public WebPageTestRunResultsData(WebPageTestRunResultsData copyFrom)
            : base(copyFrom)
        {
            // Neither nested record has been assigned in this constructor yet, so the forwarding
            // setters for DeviceTypeId, TestId and WaterfallId find no target; those values arrive
            // with the cloned record.
            _versionWPT = copyFrom._versionWPT;
            DeviceTypeId = copyFrom.DeviceTypeId;
            ResultsRecordType = copyFrom.ResultsRecordType;
            TestId = copyFrom.TestId;
            WaterfallId = copyFrom.WaterfallId;
            if (copyFrom.Record != null)
            {
                // Cloning the next step clones the whole rest of the chain, and assigning it
                // through NextStep links it back to this copy.
                Record = copyFrom.Record.Clone() as WebPageTestRunDetailsRecord;
                if (copyFrom.NextStep != null)
                {
                    NextStep = copyFrom.NextStep.Clone() as WebPageTestRunResultsData;
                }
                return;
            }

            // Only reached when there is no Record, so a result holding both copies just the
            // Record.
            if (copyFrom.JsonObjectWaterfallRecord != null)
            {
                JsonObjectWaterfallRecord = copyFrom.JsonObjectWaterfallRecord.Clone() as WebPageTestRunDetailsJsonObjectWaterfallRecord;
            }
        }

        #endregion
                    
        /// <inheritdoc />
        public override BaseSyntheticNodeRawData CreateRawData()
        {
            // JSON results produce no raw data.
            if(IsJsonObjectWaterfallRecord)
            {
                return null;
            }
			var wptData = new WebPageTestRawData();
            // The record is taken from ResultsObject's results data, not from this instance, and
            // the cast throws if that data is of another type.
            WebPageTestRunResultsData waterfallTransactionResultsOld = (WebPageTestRunResultsData)ResultsObject.ResultsData;
            wptData.WptData = waterfallTransactionResultsOld.Record;
            // Sets a back reference from the record to the raw data object that now holds it.
            wptData.WptData.RawData = wptData;

            return wptData;

		}

        public void CreateNestedRecordByResultsRecordType()
        {
                // Both nested objects are discarded first, so any data they held is lost and at
                // most one of them is set afterwards.
                Record = null;
                JsonObjectWaterfallRecord = null;
                switch(ResultsRecordType)
                {
                    case AvailableWptRecordType.Default:
                    default:
                        // None and any unrecognised value are normalised to Default, so the type
                        // always matches the allocated record.
                        ResultsRecordType = AvailableWptRecordType.Default;
	                    Record = new WebPageTestRunDetailsRecord();
						break;
					case AvailableWptRecordType.Step:
                        Record = new WebPageTestRunDetailsStepRecord();
                        break;
					case AvailableWptRecordType.Lighthouse:
						Record = new WebPageTestRunDetailsLighthouseRecord();
						break;
					case AvailableWptRecordType.JsonObjectWaterfallRecord:
						// JSON results leave Record null, which the Record-based properties above
						// treat as absent.
						JsonObjectWaterfallRecord = new WebPageTestRunDetailsJsonObjectWaterfallRecord();
                        break;
                }

        }
    }
}
