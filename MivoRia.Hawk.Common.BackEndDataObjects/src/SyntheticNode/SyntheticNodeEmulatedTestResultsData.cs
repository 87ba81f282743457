using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
   [Serializable]
   [DataContract]
   public class SyntheticNodeEmulatedTestResultsData : SyntheticNodeSingleObjectTestResultsData, ITestResultsStepData, IEquatable<SyntheticNodeEmulatedTestResultsData>
   {
      #region primitive constants

      /// <summary>
      /// Newest version of this class's own section of the binary record. Write, Read and Randomize
      /// each branch on versions below it, so a field added for a new version needs the same new
      /// check in all three. The global-variables block sits inside the window from 11 to 12, so
      /// records at this version no longer carry it here.
      /// </summary>
      public const byte CurrentVersionValueSNE = 13;

      public const string ParameterWaterfallData = "waterfall";
      public const string ClassName = nameof(SyntheticNodeEmulatedTestResultsData);

      // randomize parameters

      public const string RandomizeVersionSNEKey = "SyntheticNodeEmulatedTestResultsData.Version";
      /// <summary>
      /// Each of these keys names one value that Randomize draws. The matching RandomizeParameter
      /// objects are built from them in the static fields at the end of the class, and those
      /// objects are passed to RandomizeUtility together with the caller's parameters.
      /// </summary>
      public const string RandomizeCountDomainWaterfallsKey = "SyntheticNodeEmulatedTestResultsData.CountDomainWaterfalls";
      public const string RandomizeCountTransactionVerifyFailuresKey = "SyntheticNodeEmulatedTestResultsData.CountTransactionVerifyFailures";
      public const string RandomizeDoConvertToWaterfallKey = "SyntheticNodeEmulatedTestResultsData.DoConvertToWaterfall";
      public const string RandomizeEmulatedPlusUserAgentTypeIdKey = "SyntheticNodeEmulatedTestResultsData.EmulatedPlusUserAgentTypeId";
      public const string RandomizeHasNextStepKey = "SyntheticNodeEmulatedTestResultsData.HasNextStep";
      public const string RandomizeHasPageSpeedKey = "SyntheticNodeEmulatedTestResultsData.HasPageSpeed";
      public const string RandomizePingDataDebugOnErrorFirstChildKey = "SyntheticNodeEmulatedTestResultsData.PingDataDebugOnErrorFirstChild";
      public const string RandomizeIsLogableKey = "SyntheticNodeEmulatedTestResultsData.IsLogable";
      public const string RandomizeHasStepNameKey = "SyntheticNodeEmulatedTestResultsData.HasStepName";
      /// <summary>
      /// Besides naming the step-name index draw, this key is also handed to
      /// ConfigParameter.SetMember by the StepName setter.
      /// </summary>
      public const string RandomizeStepNameIndexKey = "SyntheticNodeEmulatedTestResultsData.StepName";
      /// <summary>
      /// Also handed to ConfigParameter.SetMember by the TransactionCommandFailure setter,
      /// alongside its use for the random command-failure text.
      /// </summary>
      public const string RandomizeTransactionCommandFailureKey = "SyntheticNodeEmulatedTestResultsData.TransactionCommandFailure";
      public const string RandomizeTransactionVerifyFailureKey = "SyntheticNodeEmulatedTestResultsData.TransactionVerifyFailure";

      /// <summary>
      /// Cap on domain waterfalls per step. Add refuses a new domain and reports error 50007 once
      /// the dictionary already holds this many. The DictionaryDomainWaterfalls setter passes the
      /// cap to ObjectUtility.ReduceDictionaryContents when a dictionary is assigned whole.
      /// </summary>
      public const int MaxDomains = 1000;

      // max number of transaction verify failures per test
      public const int MaxTransactionVerifyFailuresPerTest = 5;

      // max number of transaction verify failures per step
      public const int MaxTransactionVerifyFailuresPerStep = 3;

      /// <summary>
      /// Passed to GetWaterfallMetricUrl when GetWorstPerformingObject turns the slowest request
      /// into its error key.
      /// </summary>
      private const int WorstPerformanceObjectUrlLength = 512;

      #endregion

      #region constructors

      /// <summary>
      /// The field initializers give a new object the current version and a logable flag of true.
      /// The domain dictionary, both step links and every optional member start out null.
      /// </summary>
      public SyntheticNodeEmulatedTestResultsData()
         : base()
      {
      }

      /// <summary>
      /// Same starting state as the default constructor; the flag is only handed on to the base
      /// constructor.
      /// </summary>
      public SyntheticNodeEmulatedTestResultsData(bool applySyntheticNodeMachineName)
         : base(applySyntheticNodeMachineName)
      {
      }

      /// <summary>
      /// Copies a step together with every step after it, because each next step is copied in turn.
      /// The copy heads a new chain: its _prevStep stays null even when copyFrom sits in the middle
      /// of a chain, and the NextStep setter links each copied successor back to its new
      /// predecessor. The cached flat waterfall, the running waterfall index and the
      /// command-failure override are not carried over, so the copy builds its own flat waterfall
      /// when first asked.
      /// </summary>
      public SyntheticNodeEmulatedTestResultsData(SyntheticNodeEmulatedTestResultsData copyFrom)
         : base(copyFrom)
      {
         // The version is taken over as stored, without validation, so the copy writes the same
         // layout and compares equal to the source.
         this._versionSNE = copyFrom._versionSNE;

         this._isLogable = copyFrom._isLogable;
         this._emulatedPlusUserAgentTypeId = copyFrom._emulatedPlusUserAgentTypeId;

         // Only the dictionary itself is new. It is filled with the same UrlCompact keys and
         // TestWaterfall values, so the copy and the source share their waterfall items and
         // metrics. A source with a null or empty dictionary leaves the copy's dictionary null.
         if (copyFrom.HasWaterfallData)
         {
            this._dictionaryDomainWaterfalls = new Dictionary<UrlCompact, TestWaterfall>(copyFrom._dictionaryDomainWaterfalls.Count);
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in copyFrom._dictionaryDomainWaterfalls)
               this._dictionaryDomainWaterfalls.Add(kvp.Key, kvp.Value);
         }

         // The ping data, page-speed output and request stats are each duplicated through their
         // own copy constructors when present, and stay null otherwise.
         if (copyFrom._pingDataDebugOnErrorFirstChild != null)
            this._pingDataDebugOnErrorFirstChild = new PingData(copyFrom._pingDataDebugOnErrorFirstChild);

         if (copyFrom._nextStep != null)
         {
            // A next step of the derived SyntheticNodeTestResultsData type is copied with that
            // type's constructor, so its extra members are kept. Any other next step is copied
            // with this constructor, which repeats the whole process one step further down.
            SyntheticNodeTestResultsData copyFromStep = copyFrom._nextStep as SyntheticNodeTestResultsData;
            if (copyFromStep != null)
               this.NextStep = new SyntheticNodeTestResultsData(copyFromStep);
            else
               this.NextStep = new SyntheticNodeEmulatedTestResultsData(copyFrom._nextStep);
         }

         if (copyFrom._pageSpeed != null)
            this._pageSpeed = new PageSpeedOutput(copyFrom._pageSpeed);

         if (copyFrom._requestStatsData != null)
            this._requestStatsData = new HttpRequestStatsData(copyFrom._requestStatsData);

         this._stepName = copyFrom._stepName;
         this._transactionCommandFailure = copyFrom._transactionCommandFailure;

         // Failures are copied by count, so a source list that is null or empty leaves the copy's
         // list null rather than empty. Equals and Write only look at the count, so both forms
         // behave alike there.
         byte countTransactionVerifyFailures = copyFrom.CountTransactionVerifyFailures;
         if (0 < countTransactionVerifyFailures)
         {
            this._listTransactionVerifyFailures = new List<string>(countTransactionVerifyFailures);
            for (byte loop = 0; loop < countTransactionVerifyFailures; ++loop)
               this._listTransactionVerifyFailures.Add(copyFrom._listTransactionVerifyFailures[loop]);
         }
      }

      #endregion

      #region responses data

      #region properties

      /// <summary>
      /// Number of domain waterfalls, 0 when the dictionary is null. The short result matches the
      /// Int16 count that Write emits from version 10, and MaxDomains keeps it far inside that
      /// range.
      /// </summary>
      public short CountDomains
      {
         get
         {
            if (this._dictionaryDomainWaterfalls == null)
               return 0;

            return (short)(this._dictionaryDomainWaterfalls.Count);
         }
      }

      /// <summary>
      /// Counts this step plus every later one, recursing through _nextStep: with three linked
      /// steps it gives 3 from the first step and 1 from the last. It never looks back, so
      /// ReadNextStep and Randomize ask FirstStep for the full length, and their cap of 64 steps
      /// keeps the byte result small.
      /// </summary>
      public byte CountTransactionSteps
      {
         get
         {
            byte countTransactionSteps = 1;
            if (this._nextStep != null)
               countTransactionSteps = (byte)(countTransactionSteps + this._nextStep.CountTransactionSteps);
            return countTransactionSteps;
         }
      }

      /// <summary>
      /// Exposed to data-contract serialization. The setter keeps the given dictionary itself, not
      /// a copy, and then passes it with MaxDomains to ObjectUtility.ReduceDictionaryContents.
      /// Assigning does not drop the cached flat waterfall, so ClearWaterfall must run before
      /// ConvertToTestWaterfall can reflect the new domains.
      /// </summary>
      [DataMember]
      public Dictionary<UrlCompact, TestWaterfall> DictionaryDomainWaterfalls
      {
         get { return this._dictionaryDomainWaterfalls; }

         set
         {
            this._dictionaryDomainWaterfalls = value;

            ObjectUtility.ReduceDictionaryContents<UrlCompact, TestWaterfall>(MaxDomains, this._dictionaryDomainWaterfalls);
         }
      }

      /// <summary>
      /// Stored in the binary record from version 7. GetMonitorContent shows it as an
      /// AvailableUserAgentType and leaves it out when it is 0, the value Clear restores.
      /// </summary>
      [DataMember]
      public byte EmulatedPlusUserAgentTypeId
      {
         get { return this._emulatedPlusUserAgentTypeId; }
         set { this._emulatedPlusUserAgentTypeId = value; }
      }

      /// <summary>
      /// Follows _prevStep links back recursively until a step with no predecessor. A step that was
      /// never assigned as another step's NextStep is its own first step.
      /// </summary>
      public SyntheticNodeEmulatedTestResultsData FirstStep
      {
         get
         {
            if (this._prevStep != null)
               return (this._prevStep.FirstStep);
            return (this);
         }
      }

      /// <summary>
      /// True only for a non-null dictionary with at least one domain. Several getters test the
      /// dictionary for null instead, so with an empty dictionary they enter their loops and add
      /// nothing.
      /// </summary>
      public bool HasWaterfallData
      {
         get
         {
            return (this._dictionaryDomainWaterfalls != null && 0 < this._dictionaryDomainWaterfalls.Count);
         }
      }

      /// <summary>
      /// Walks forward through _nextStep without recursion and returns the step that has no
      /// successor, which is this step when it is already the last.
      /// </summary>
      public SyntheticNodeEmulatedTestResultsData LastStep
      {
         get
         {
            SyntheticNodeEmulatedTestResultsData lastStep = this;
            while (lastStep._nextStep != null)
               lastStep = lastStep._nextStep;

            return (lastStep);
         }
      }

      /// <summary>
      /// The setter stores the list as given. The per-step and per-test limits and the
      /// 255-character cut are applied only by AddTransactionVerifyFailure.
      /// </summary>
      [DataMember]
      public List<string> ListTransactionVerifyFailures
      {
         get { return (this._listTransactionVerifyFailures); }
         set { this._listTransactionVerifyFailures = value; }
      }

      /// <summary>
      /// Per-step page-speed result, written from version 4 and randomized only for logable steps.
      /// PageSpeedScoreTransaction averages its score over the logable steps.
      /// </summary>
      [DataMember]
      public PageSpeedOutput PageSpeed
      {
         get { return this._pageSpeed; }
         set { this._pageSpeed = value; }
      }

      /// <summary>
      /// Written to the binary record from version 2 and shown by GetMonitorContent when present.
      /// </summary>
      [DataMember]
      public PingData PingDataDebugOnErrorFirstChild
      {
         get { return (this._pingDataDebugOnErrorFirstChild); }
         set { this._pingDataDebugOnErrorFirstChild = value; }
      }

      /// <summary>
      /// Per-step request statistics, written from version 8. ConvertToTestWaterfall rebuilds them
      /// from the page and object metrics and stores null when they come out empty, replacing
      /// anything assigned here.
      /// </summary>
      [DataMember]
      public HttpRequestStatsData RequestStatsData
      {
         get { return (this._requestStatsData); }
         set { this._requestStatsData = value; }
      }

      /// <summary>
      /// Starts from a copy of this step's stats, so applying the later steps never alters the
      /// step's own object, and then applies each later step's stats in chain order. Steps with
      /// null stats are skipped, logable or not, and the result is null only when no step from here
      /// on has stats.
      /// </summary>
      public HttpRequestStatsData RequestStatsDataTransaction
      {
         get
         {
            HttpRequestStatsData ret = (this._requestStatsData != null ? new HttpRequestStatsData(this._requestStatsData) : null);
            SyntheticNodeEmulatedTestResultsData nextStep = this._nextStep;
            while (nextStep != null)
            {
               if (nextStep._requestStatsData != null)
               {
                  if (ret != null)
                     ret.Apply(nextStep._requestStatsData);
                  else
                     ret = new HttpRequestStatsData(nextStep._requestStatsData);
               }

               nextStep = nextStep._nextStep;
            }

            return ret;
         }
      }

      /// <summary>
      /// The value first goes through PrepareStepName and is then stored by
      /// ConfigParameter.SetMember together with 64 and the step-name randomize key. Write stores
      /// it from version 9. CheckAlertPageFailure and GetWorstPerformingObject report it as the
      /// name of the failing step.
      /// </summary>
      public string StepName
      {
         get { return (this._stepName); }
         set { ConfigParameter.SetMember(ref this._stepName, PrepareStepName(value), 64, RandomizeStepNameIndexKey); }
      }

      /// <summary>
      /// Kept out of data-contract serialization; TransactionCommandFailureAny carries the value
      /// there instead. The setter hands 1024 and the randomize key to ConfigParameter.SetMember,
      /// and Write stores the value from version 9.
      /// </summary>
      [IgnoreDataMember]
      public string TransactionCommandFailure
      {
         get { return (this._transactionCommandFailure); }
         set { ConfigParameter.SetMember(ref this._transactionCommandFailure, value, 1024, RandomizeTransactionCommandFailureKey); }
      }

      [DataMember]
      public string TransactionCommandFailureAny
      {
         get
         {
            string ret = null;

            // A non-empty override wins outright. Otherwise this step's own failure is used, and
            // only when that is empty does the search move to the next step, and then only if that
            // step is the derived SyntheticNodeTestResultsData type. A next step of this base type
            // ends the search with the empty value. Example: step one empty and a derived step two
            // holding "timeout" gives "timeout" when asked on step one.
            if (string.IsNullOrEmpty(this._transactionCommandFailureOverride))
            {
               ret = this._transactionCommandFailure;
               if (string.IsNullOrEmpty(ret) && this._nextStep != null)
               {
                  SyntheticNodeTestResultsData nextTestResultsData = this._nextStep as SyntheticNodeTestResultsData;
                  if (nextTestResultsData != null)
                     ret = nextTestResultsData.TransactionCommandFailureAny;
               }
            }
            else
               ret = this._transactionCommandFailureOverride;

            return ret;
         }
         // Values assigned here, including any from data-contract deserialization, are discarded.
         // The getter always computes the result.
         set { }
      }

      /// <summary>
      /// Zero-based position of this step, found by counting _prevStep links: the first step gives
      /// 0 and the third gives 2. CheckAlertPageFailure and GetWorstPerformingObject count the same
      /// way while walking forward.
      /// </summary>
      public byte TransactionStepIndex
      {
         get
         {
            byte index = 0;

            SyntheticNodeEmulatedTestResultsData prevStep = this._prevStep;
            while (prevStep != null)
            {
               ++index;
               prevStep = prevStep._prevStep;
            }

            return (index);
         }
      }

      public byte VersionSNE
      {
         get { return this._versionSNE; }
         // The private setter passes the value through BaseVersionedData.ValidateVersionForReading
         // against CurrentVersionValueSNE. Randomize and SetToLatestVersion assign through it,
         // while Read stores the raw byte straight into the field.
         private set { this._versionSNE = BaseVersionedData.ValidateVersionForReading(value, CurrentVersionValueSNE); }
      }

      /// <summary>
      /// Unlike VersionSNE, this setter stores any byte without validation, so a test can force
      /// whichever version branch it needs in Write, Read and Equals.
      /// </summary>
      public byte VersionSNEForUnitTest
      {
         get { return this._versionSNE; }
         set { this._versionSNE = value; }
      }

      #endregion

      #region IResultsData

      #region read-only properties

      public override DateTime ActualRuntimeLastStep
      {
         // Uses the last step's ActualRuntime, found through LastStep from whichever step is
         // asked, and passes it to the base correction method.
         get { return GetLastStepActualRuntimeCorrection(this.LastStep.ActualRuntime); }
      }

      /// <summary>
      /// Sums this step's content bytes with those of every later step, recursing through
      /// _nextStep. A non-logable step contributes 0 rather than null, while a logable step's own
      /// null counts as 0 only once a later step adds a value.
      /// </summary>
      public override long? ByteLengthContentTransaction
      {
         get
         {
            long? ret = (this._isLogable ? this.ByteLengthContent : Constants.Int64_Zero);
            if (this._nextStep != null)
            {
               // A null total from the later steps makes the whole result null unless the next
               // step's page metric is cached, in which case the current total stands. Example:
               // 1000 here and a null, uncached next step give null; with a cached next step they
               // give 1000.
               long? stepByteLength = this._nextStep.ByteLengthContentTransaction;
               if (stepByteLength != null)
                  ret = ret.GetValueOrDefault() + stepByteLength.Value;
               else if (!this._nextStep.PageMetric.IsCached)
                  ret = null;
            }

            return ret;
         }
      }

      /// <summary>
      /// Same chaining and null rule as ByteLengthContentTransaction, applied to page bytes.
      /// </summary>
      public override long? ByteLengthPageTransaction
      {
         get
         {
            long? ret = (this._isLogable ? this.ByteLengthPage : Constants.Int64_Zero);
            if (this._nextStep != null)
            {
               long? stepByteLength = this._nextStep.ByteLengthPageTransaction;
               if (stepByteLength != null)
                  ret = ret.GetValueOrDefault() + stepByteLength.Value;
               else if (!this._nextStep.PageMetric.IsCached)
                  ret = null;
            }

            return ret;
         }
      }

      /// <summary>
      /// Plain long sum over the chain with no null case. A non-logable step adds 0, and the step's
      /// own part is read from base.ByteLengthPageWithoutLoadCheck.
      /// </summary>
      public override long ByteLengthPageTransactionWithoutLoadCheck
      {
         get
         {
            long ret = (this._isLogable ? base.ByteLengthPageWithoutLoadCheck : 0);
            if (this._nextStep != null)
               ret += this._nextStep.ByteLengthPageTransactionWithoutLoadCheck;

            return ret;
         }
      }

      public override long? ByteLengthTotalContent
      {
         get
         {
            long? byteLength = base.ByteLengthTotalContent;
            // Object bytes are added when the base total is known, when the page metric is cached,
            // or when there are domain waterfalls, with a null base counting as 0 in those cases.
            // The result stays null only when all three conditions fail. Only uncached objects
            // count, and the total is clamped to int.MaxValue. Example: a null base with uncached
            // objects of 2000 and 3000 bytes gives 5000.
            if (byteLength != null || this.PageMetric.IsCached || this.HasWaterfallData)
               byteLength = GetByteLengthTotalContentFromObjectsOnly(byteLength.GetValueOrDefault());

            return byteLength;
         }
      }

      /// <summary>
      /// Same chaining and null rule as ByteLengthContentTransaction, built on
      /// ByteLengthTotalContent.
      /// </summary>
      public override long? ByteLengthTotalContentTransaction
      {
         get
         {
            long? ret = (this._isLogable ? this.ByteLengthTotalContent : Constants.Int64_Zero);
            if (this._nextStep != null)
            {
               long? stepByteLength = this._nextStep.ByteLengthTotalContentTransaction;
               if (stepByteLength != null)
                  ret = ret.GetValueOrDefault() + stepByteLength.Value;
               else if (!this._nextStep.PageMetric.IsCached)
                  ret = null;
            }

            return ret;
         }
      }

      /// <summary>
      /// Same rule as ByteLengthTotalContent, but the object part comes from GetTotalBytes through
      /// GetByteLengthTotalPageFromObjectsOnly instead of content bytes.
      /// </summary>
      public override long? ByteLengthTotalPage
      {
         get
         {
            long? byteLength = base.ByteLengthTotalPage;
            if (byteLength != null || this.PageMetric.IsCached || this.HasWaterfallData)
               byteLength = GetByteLengthTotalPageFromObjectsOnly(byteLength.GetValueOrDefault());

            return byteLength;
         }
      }

      /// <summary>
      /// Chains ByteLengthTotalPage over the steps with the null rule of
      /// ByteLengthContentTransaction.
      /// </summary>
      public override long? ByteLengthTotalPageTransaction
      {
         get
         {
            long? ret = (this._isLogable ? this.ByteLengthTotalPage : Constants.Int64_Zero);
            if (this._nextStep != null)
            {
               long? stepByteLength = this._nextStep.ByteLengthTotalPageTransaction;
               if (stepByteLength != null)
                  ret = ret.GetValueOrDefault() + stepByteLength.Value;
               else if (!this._nextStep.PageMetric.IsCached)
                  ret = null;
            }

            return ret;
         }
      }

      /// <summary>
      /// Object bytes are always added here, whatever the base value or cache state, and the total
      /// is clamped to int.MaxValue.
      /// </summary>
      public override long ByteLengthTotalPageWithoutLoadCheck
      {
         get
         {
            long ret = base.ByteLengthTotalPageWithoutLoadCheck;
            ret = GetByteLengthTotalPageFromObjectsOnly(ret);

            return (ret);
         }
      }

      /// <summary>
      /// Plain sum of ByteLengthTotalPageWithoutLoadCheck over the logable steps from here on, with
      /// no null case.
      /// </summary>
      public override long ByteLengthTotalPageTransactionWithoutLoadCheck
      {
         get
         {
            long ret = (this._isLogable ? this.ByteLengthTotalPageWithoutLoadCheck : 0);
            if (this._nextStep != null)
               ret += this._nextStep.ByteLengthTotalPageTransactionWithoutLoadCheck;

            return ret;
         }
      }

      /// <summary>
      /// Chains ByteLengthPageResponseContent over the steps with the null rule of
      /// ByteLengthContentTransaction.
      /// </summary>
      public override long? ByteLengthPageResponseContentTransaction
      {
         get
         {
            long? ret = (this._isLogable ? this.ByteLengthPageResponseContent : Constants.Int64_Zero);
            if (this._nextStep != null)
            {
               long? stepByteLength = this._nextStep.ByteLengthPageResponseContentTransaction;
               if (stepByteLength != null)
                  ret = ret.GetValueOrDefault() + stepByteLength.Value;
               else if (!this._nextStep.PageMetric.IsCached)
                  ret = null;
            }

            return ret;
         }
      }

      /// <summary>
      /// Plain sum over the logable steps, reading the base member for this step's own value.
      /// </summary>
      public override long ByteLengthPageResponseContentTransactionWithoutLoadCheck
      {
         get
         {
            long ret = (this._isLogable ? base.ByteLengthPageResponseContentWithoutLoadCheck : 0);
            if (this._nextStep != null)
               ret += this._nextStep.ByteLengthPageResponseContentTransactionWithoutLoadCheck;

            return ret;
         }
      }

      /// <summary>
      /// Same null rule as ByteLengthContentTransaction, computed in int for response header bytes.
      /// </summary>
      public override int? ByteLengthPageResponseHeadersTransaction
      {
         get
         {
            int? ret = (this._isLogable ? this.ByteLengthPageResponseHeaders : Constants.Int32_Zero);
            if (this._nextStep != null)
            {
               int? stepByteLength = this._nextStep.ByteLengthPageResponseHeadersTransaction;
               if (stepByteLength != null)
                  ret = ret.GetValueOrDefault() + stepByteLength.Value;
               else if (!this._nextStep.PageMetric.IsCached)
                  ret = null;
            }

            return ret;
         }
      }

      /// <summary>
      /// Plain int sum of response header bytes over the logable steps, reading the base member for
      /// each step's own value.
      /// </summary>
      public override int ByteLengthPageResponseHeadersTransactionWithoutLoadCheck
      {
         get
         {
            int ret = (this._isLogable ? base.ByteLengthPageResponseHeadersWithoutLoadCheck : 0);
            if (this._nextStep != null)
               ret += this._nextStep.ByteLengthPageResponseHeadersTransactionWithoutLoadCheck;

            return ret;
         }
      }

      /// <summary>
      /// Sum of ClientTimeMSec over the logable steps. PopulateHostCollections overwrites each
      /// step's ClientTimeMSec and WireTimeMSec, so once it has run, its figures are what this
      /// total adds up.
      /// </summary>
      public override int ClientTimeMSecTransaction
      {
         get
         {
            int ret = (this._isLogable ? this.ClientTimeMSec : 0);
            if (this._nextStep != null)
               ret += this._nextStep.ClientTimeMSecTransaction;

            return ret;
         }
      }

      public override SyntheticNodeContentZoneDictionary ContentZoneDictionaryTransaction
      {
         get
         {
            SyntheticNodeContentZoneDictionary contentZoneDictionary = null;

            // With no next step, the step's own dictionary is returned as is rather than a merged
            // copy, so changes to the result change this step. With a next step, a new dictionary
            // aggregates every step's zones from here on, logable or not, and stays null when no
            // step has any.
            if (this._nextStep != null)
            {
               for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step.NextStep)
               {
                  if (step.ContentZoneDictionary != null)
                  {
                     if (contentZoneDictionary == null)
                        contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
                     contentZoneDictionary.Aggregate(step.ContentZoneDictionary);
                  }
               }
            }
            else
               contentZoneDictionary = this.ContentZoneDictionary;

            return contentZoneDictionary;
         }
      }

      public override int CountConnections
      {
         // Distinct connection indexes for this step alone; a non-logable step gives 0.
         get { return (GetCountConnections(false, null)); }
      }

      public override int CountConnectionsTransaction
      {
         // Distinct connection indexes across this and every later logable step, collected in one
         // dictionary so that an index seen in two steps counts once.
         get { return (GetCountConnections(true, null)); }
      }

      public int CountContentZonesTransaction
      {
         get
         {
            SyntheticNodeContentZoneDictionary contentZoneDictionary = new SyntheticNodeContentZoneDictionary();

            for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step.NextStep)
            {
               // Zones of the logable steps are merged into one new dictionary and its entry count
               // is returned, so the result is not a sum of per-step counts. With no zones it is
               // 0.
               if (step._isLogable && step.ContentZoneDictionary != null)
                  contentZoneDictionary.Aggregate(step.ContentZoneDictionary);
            }

            return contentZoneDictionary.Count;
         }
      }

      /// <summary>
      /// Sums CountCustomDataElementDimensionsFull over the top-level object metrics only. The page
      /// metric is left out because the list is built without includeRoot.
      /// </summary>
      public int CountCustomDataElementDimensionsChildren
      {
         get
         {
            int ret = 0;

            if (this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
                  ret += listWaterfallMetrics[loop].CountCustomDataElementDimensionsFull;
            }

            return ret;
         }
      }

      /// <summary>
      /// Sums CountCustomDataElementDimensions over the logable steps; the object children are
      /// counted separately by CountCustomDataElementDimensionsChildrenTransaction.
      /// </summary>
      public override int CountCustomDataElementDimensionsTransaction
      {
         get
         {
            int ret = (this._isLogable ? this.CountCustomDataElementDimensions : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountCustomDataElementDimensionsTransaction;

            return ret;
         }
      }

      public int CountCustomDataElementDimensionsChildrenTransaction
      {
         get
         {
            // Sums the object-children dimension counts over the logable steps from here on.
            int ret = (this._isLogable ? this.CountCustomDataElementDimensionsChildren : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountCustomDataElementDimensionsChildrenTransaction;

            return ret;
         }
      }

      /// <summary>
      /// Same as the dimensions count, summing CountCustomDataElementMetricsFull over the object
      /// metrics with the page metric left out.
      /// </summary>
      public int CountCustomDataElementMetricsChildren
      {
         get
         {
            int ret = 0;

            if (this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
                  ret += listWaterfallMetrics[loop].CountCustomDataElementMetricsFull;
            }

            return ret;
         }
      }

      public override int CountCustomDataElementMetricsTransaction
      {
         get
         {
            // Sums CountCustomDataElementMetrics over the logable steps; object children are
            // summed by the next property.
            int ret = (this._isLogable ? this.CountCustomDataElementMetrics : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountCustomDataElementMetricsTransaction;

            return ret;
         }
      }

      public int CountCustomDataElementMetricsChildrenTransaction
      {
         get
         {
            int ret = (this._isLogable ? this.CountCustomDataElementMetricsChildren : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountCustomDataElementMetricsChildrenTransaction;

            return ret;
         }
      }

      public int CountHostCollectionsTransaction
      {
         get
         {
            SyntheticNodeHostCollectionDictionary hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();

            for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step.NextStep)
            {
               // Host collections of the logable steps are merged into one dictionary, with false
               // passed to Aggregate, and the merged entry count is returned rather than a sum of
               // per-step counts.
               if (step._isLogable && step.HostCollectionDictionary != null)
                  hostCollectionDictionary.Aggregate(step.HostCollectionDictionary, false);
            }

            return hostCollectionDictionary.Count;
         }
      }

      public override int CountHosts
      {
         get
         {
            // The host set starts from the page metric, then receives each domain key's full URL
            // and the redirect metric of every object. Objects contribute through their domain
            // key, since Add keeps in each object's name only the part after the host. Logable is
            // not checked here, unlike CountHostsTransaction.
            ExternalHostData externalHostData = new ExternalHostData(this.PageMetric);

            if (this._dictionaryDomainWaterfalls != null)
            {
               foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
               {
                  externalHostData.Add(kvp.Key.FullUrl);

                  IList<TestWaterfallItem> listWaterfallItems = kvp.Value.ListWaterfallItems;
                  int itemCount = (listWaterfallItems != null ? listWaterfallItems.Count : 0);
                  for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
                  {
                     SyntheticNodeWaterfallMetric waterfallMetric = listWaterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                     if (waterfallMetric != null)
                     {
                        waterfallMetric = waterfallMetric.MetricRedirect;
                        if (waterfallMetric != null)
                           externalHostData.Add(waterfallMetric);
                     }
                  }
               }
            }

            return (externalHostData.CountHosts);
         }
      }

      public override int CountHostsTransaction
      {
         get
         {
            // One host set is shared across the logable steps, so the result is the count of the
            // combined set, not a sum of per-step counts. A non-logable step adds nothing, its
            // page metric included.
            ExternalHostData externalHostData = new ExternalHostData();

            for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step.NextStep)
            {
               if (step._isLogable)
               {
                  externalHostData.Add(step.PageMetric);
                  if (step._dictionaryDomainWaterfalls != null)
                  {
                     foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in step._dictionaryDomainWaterfalls)
                     {
                        externalHostData.Add(kvp.Key.FullUrl);

                        IList<TestWaterfallItem> listWaterfallItems = kvp.Value.ListWaterfallItems;
                        int itemCount = (listWaterfallItems != null ? listWaterfallItems.Count : 0);
                        for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
                        {
                           SyntheticNodeWaterfallMetric waterfallMetric = listWaterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                           if (waterfallMetric != null)
                           {
                              waterfallMetric = waterfallMetric.MetricRedirect;
                              if (waterfallMetric != null)
                                 externalHostData.Add(waterfallMetric);
                           }
                        }
                     }
                  }
               }
            }

            return (externalHostData.CountHosts);
         }
      }

      public override int CountItemErrors
      {
         // Page and object errors of this step, counted whether or not the step is logable.
         get { return (GetUrlErrorCount()); }
      }

      public override int CountItemErrorsTransaction
      {
         // Error counts of the logable steps from here on, summed through
         // GetUrlErrorCountTransaction.
         get { return (GetUrlErrorCountTransaction()); }
      }

      public override int CountItems
      {
         get
         {
            int totalCount = 0;
            // A non-logable step counts no items at all, not even its page.
            if (this._isLogable)
            {
               totalCount = base.CountItems;

               if (this.HasWaterfallData)
               {
                  // Each object metric adds its GetTotalItems. When metrics do not carry their own
                  // Domain, the key is attached only for the call; the first metric seen decides
                  // that for the whole step, as in GetObjectErrorCount.
                  bool? isEmulatedMonitorType = null;
                  foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
                  {
                     IList<TestWaterfallItem> listWaterfallItems = kvp.Value.ListWaterfallItems;
                     int count = (listWaterfallItems != null ? listWaterfallItems.Count : 0);
                     for (int loop = 0; loop < count; ++loop)
                     {
                        SyntheticNodeWaterfallMetric waterfallMetric = listWaterfallItems[loop].WaterfallMetric as SyntheticNodeWaterfallMetric;
                        if (waterfallMetric != null)
                        {
                           if (isEmulatedMonitorType == null)
                              isEmulatedMonitorType = (waterfallMetric.Domain != null);

                           if (isEmulatedMonitorType == false)
                              waterfallMetric.Domain = kvp.Key;
                           totalCount += waterfallMetric.GetTotalItems();
                           if (isEmulatedMonitorType == false)
                              waterfallMetric.Domain = null;
                        }
                     }
                  }
               }
            }

            return totalCount;
         }
      }

      public override int CountItemsTransaction
      {
         get
         {
            // Sums CountItems over the logable steps from here on.
            int ret = (this._isLogable ? this.CountItems : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountItemsTransaction;

            return ret;
         }
      }

      public override int CountItemsCached
      {
         get
         {
            int cachedItemCount = 0;
            if (this._isLogable)
            {
               // Adds one per object metric whose IsCachedAny is set to the base count; a
               // non-logable step gives 0.
               cachedItemCount = base.CountItemsCached;

               if (this._dictionaryDomainWaterfalls != null)
               {
                  IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
                  int count = listWaterfallMetrics.Count;
                  for (int loop = 0; loop < count; ++loop)
                  {
                     if (listWaterfallMetrics[loop].IsCachedAny)
                        ++cachedItemCount;
                  }
               }
            }

            return cachedItemCount;
         }
      }

      public override int CountItemsCachedTransaction
      {
         get
         {
            int ret = (this._isLogable ? this.CountItemsCached : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountItemsCachedTransaction;

            return ret;
         }
      }

      public override int CountRedirects
      {
         get
         {
            // Base redirects plus each object's CountRedirectUrls. Logable is checked only by
            // CountRedirectsTransaction.
            int countRedirects = base.CountRedirects;

            if (this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
                  countRedirects += listWaterfallMetrics[loop].CountRedirectUrls;
            }

            return countRedirects;
         }
      }

      public override int CountRedirectsTransaction
      {
         get
         {
            int ret = (this._isLogable ? this.CountRedirects : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountRedirectsTransaction;

            return ret;
         }
      }

      public override int CountRequestCookieBytes
      {
         get
         {
            // Base request-cookie bytes plus each object's CookieBytesRequest.
            int ret = base.CountRequestCookieBytes;

            if (this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
                  ret += (listWaterfallMetrics[loop].CookieBytesRequest);
            }

            return ret;
         }
      }

      public override int CountRequestCookieBytesTransaction
      {
         get
         {
            // Sums request-cookie bytes over the logable steps from here on.
            int ret = (this._isLogable ? this.CountRequestCookieBytes : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountRequestCookieBytesTransaction;

            return ret;
         }
      }

      public override int CountResponseCookieBytes
      {
         get
         {
            // Base response-cookie bytes plus each object's CookieBytes.
            int ret = base.CountResponseCookieBytes;

            if (this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
                  ret += (listWaterfallMetrics[loop].CookieBytes);
            }

            return ret;
         }
      }

      public override int CountResponseCookieBytesTransaction
      {
         get
         {
            // Sums response-cookie bytes over the logable steps from here on.
            int ret = (this._isLogable ? this.CountResponseCookieBytes : 0);
            if (this._nextStep != null)
               ret += this._nextStep.CountResponseCookieBytesTransaction;

            return ret;
         }
      }

      public byte CountTransactionVerifyFailures
      {
         // Number of stored verify failures, 0 for a null list. AddTransactionVerifyFailure keeps
         // it at 3 or fewer, and Write and Read use this byte as the list's length prefix.
         get { return (byte)(this._listTransactionVerifyFailures != null ? this._listTransactionVerifyFailures.Count : 0); }
      }

      public byte CountTransactionVerifyFailuresTransaction
      {
         get
         {
            // Counts failures in this step and every later one, logable or not.
            // AddTransactionVerifyFailure reads it from FirstStep to hold the whole test to 5.
            byte ret = this.CountTransactionVerifyFailures;
            if (this._nextStep != null)
               ret += (this._nextStep.CountTransactionVerifyFailuresTransaction);

            return ret;
         }
      }

      public override int CountTriggeredAlertGroupItemsTransaction
      {
         get
         {
            // Sums triggered alert group items over every step from here on, non-logable ones
            // included.
            int ret = this.CountTriggeredAlertGroupItems;
            if (this._nextStep != null)
               ret += this._nextStep.CountTriggeredAlertGroupItemsTransaction;

            return ret;
         }
      }

      public override int DocumentCompleteOrTotalTimeMSec
      {
         get
         {
            int documentCompleteTimeMSec = 0;

            // Only the derived SyntheticNodeTestResultsData type has a document-complete time. For
            // this base type, and whenever that time is 0, the step's TotalTimeMSec is used
            // instead. Example: a document-complete time of 0 with a total of 5400 gives 5400.
            SyntheticNodeTestResultsData testResultsData = this as SyntheticNodeTestResultsData;
            if (testResultsData != null)
               documentCompleteTimeMSec = (testResultsData.DocumentCompleteTimeMSec);

            if (documentCompleteTimeMSec == 0)
               documentCompleteTimeMSec = this.TotalTimeMSec;

            return documentCompleteTimeMSec;
         }
      }

      public override int DocumentCompleteOrTotalTimeMSecTransaction
      {
         get
         {
            // Sums DocumentCompleteOrTotalTimeMSec over the logable steps from here on.
            int ret = (this._isLogable  ? this.DocumentCompleteOrTotalTimeMSec : 0);
            if (this._nextStep != null)
               ret += this._nextStep.DocumentCompleteOrTotalTimeMSecTransaction;

            return ret;
         }
      }

      public override int EndTimeOfLastMetric
      {
         get
         {
            // The latest end among the base value and the TotalTimeMSec of each object's
            // GetFinalMetric result. LimitRequestsBeyondMaxTestTime compares it with the limit to
            // decide whether any trimming is needed.
            int ret = (base.EndTimeOfLastMetric);

            if (this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
               {
                  int endTimeOfLastMetric = (listWaterfallMetrics[loop].GetFinalMetric().TotalTimeMSec);
                  if (endTimeOfLastMetric > ret)
                     ret = endTimeOfLastMetric;
               }
            }

            return (ret);
         }
      }

      public override int ErrorCode
      {
         get
         {
            // Starts from the base code and can only clear it to ErrorCode_None below; it never
            // replaces it with a different code.
            int errorCode = base.ErrorCode;
            if (errorCode != Constants.ErrorCode_None)
            {
               SyntheticNodeWaterfallMetric metric = this.PageMetric;

               HashSet<AvailableSyntheticErrorType> setError = null;
               // Collects the error type of every hop on the page's redirect chain, from the page
               // metric onward, whose error is set and is not a cancellation.
               for (SyntheticNodeWaterfallMetric item = metric; item != null; item = item.MetricRedirect)
               {
                  ushort itemErrorCode = item.ErrorCode;
                  if (itemErrorCode != Constants.ErrorCode_None && !SyntheticNodeWaterfallMetric.IsErrorCancelled(itemErrorCode))
                  {
                     if (setError == null)
                        setError = new HashSet<AvailableSyntheticErrorType>();
                     setError.Add(item.ErrorType);
                  }
               }

               // A cancelled page error is dropped when a later step exists, or when the step has
               // objects and none of the hops failed with an object-content system, verify,
               // object-content failure or object-content user error. Example: a cancelled page
               // with objects and no hop errors gives ErrorCode_None, while the same page whose
               // redirect failed verification keeps its code.
               if (metric.IsCancelledErrorAny)
               {
                  if (this._nextStep != null || (this.HasWaterfallData && (setError == null || (!setError.Contains(AvailableSyntheticErrorType.ObjectContentSystem) &&
                                                                                                !setError.Contains(AvailableSyntheticErrorType.Verify) &&
                                                                                                !setError.Contains(AvailableSyntheticErrorType.ObjectContentFailure) &&
                                                                                                !setError.Contains(AvailableSyntheticErrorType.ObjectContentUser)))))
                     errorCode = Constants.ErrorCode_None;
               }

               // Independently of the cancel rule, a later step makes any connection, DNS or
               // server-verify error on the page's hops clear the code.
               if (this._nextStep != null && setError != null && setError.Overlaps(ErrorTypesToIgnoreIfHasNextStep))
                  errorCode = Constants.ErrorCode_None;
            }

            return errorCode;
         }
      }

      public override int ErrorCodeTransaction
      {
         get
         {
            // Returns the first code that is not ErrorCode_None, walking forward and ignoring
            // whether a step is logable. Later steps are not examined once one is found.
            for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step._nextStep)
            {
               int errorCode = step.ErrorCode;
               if (errorCode != Constants.ErrorCode_None)
                  return errorCode;
            }

            return Constants.ErrorCode_None;
         }
      }

      public override bool HasConnectionFailureTransaction
      {
         get
         {
            // True when this or any later step has a connection failure. The recursion stops at
            // the first step that has one, and logable is not checked.
            bool hasConnectionFailure = this.HasConnectionFailure;
            if (!hasConnectionFailure && this._nextStep != null)
               hasConnectionFailure = (this._nextStep.HasConnectionFailureTransaction);

            return hasConnectionFailure;
         }
      }

      public override bool HasCapturedHeaders
      {
         get
         {
            // The base value comes first; otherwise the result turns true as soon as any object
            // metric reports HasCapturedHeadersAny.
            bool hasCapturedHeaders = base.HasCapturedHeaders;

            if (!hasCapturedHeaders && this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
               {
                  hasCapturedHeaders = listWaterfallMetrics[loop].HasCapturedHeadersAny;
                  if (hasCapturedHeaders)
                     break;
               }
            }

            return (hasCapturedHeaders);
         }
      }

      public override bool HasCapturedHeadersTransaction
      {
         get
         {
            // A non-logable step counts as false but still passes the check on to later steps.
            bool hasCapturedHeaders = (this._isLogable ? this.HasCapturedHeaders : false);
            if (!hasCapturedHeaders && this._nextStep != null)
               hasCapturedHeaders = (this._nextStep.HasCapturedHeadersTransaction);

            return hasCapturedHeaders;
         }
      }

      public override bool HasCapturedResponseContent
      {
         get
         {
            // The base value comes first; otherwise the result turns true as soon as any object
            // metric reports HasCapturedResponseContentAny.
            bool hasCapturedResponseContent = base.HasCapturedResponseContent;
            if (!hasCapturedResponseContent && this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
               {
                  hasCapturedResponseContent = (listWaterfallMetrics[loop].HasCapturedResponseContentAny);
                  if (hasCapturedResponseContent)
                     break;
               }
            }

            return (hasCapturedResponseContent);
         }
      }

      public override bool HasCapturedResponseContentTransaction
      {
         get
         {
            // A non-logable step counts as false and the check moves on to later steps.
            bool hasCapturedResponseHeaders = (this._isLogable ? this.HasCapturedResponseContent : false);
            if (!hasCapturedResponseHeaders && this._nextStep != null)
               hasCapturedResponseHeaders = (this._nextStep.HasCapturedResponseContentTransaction);

            return hasCapturedResponseHeaders;
         }
      }

      public override bool HasContentZonesTransaction
      {
         get
         {
            // True when any step from here on has content zones; logable is not checked.
            bool hasContentZones = this.HasContentZones;
            if (!hasContentZones && this._nextStep != null)
               hasContentZones = (this._nextStep.HasContentZonesTransaction);

            return hasContentZones;
         }
      }

      public override bool HasCookieCollections
      {
         get
         {
            // The base value comes first; otherwise the result turns true at the first object
            // metric with cookie collections.
            bool ret = base.HasCookieCollections;
            if (!ret && this._dictionaryDomainWaterfalls != null)
            {
               IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
               int count = listWaterfallMetrics.Count;
               for (int loop = 0; loop < count; ++loop)
               {
                  ret = (listWaterfallMetrics[loop].HasCookieCollections);
                  if (ret)
                     break;
               }
            }

            return ret;
         }
      }

      public override bool HasCookieCollectionsTransaction
      {
         get
         {
            // A non-logable step counts as false and the check moves on to later steps.
            bool hasCookieCollections = (this._isLogable ? this.HasCookieCollections : false);
            if (!hasCookieCollections && this._nextStep != null)
               hasCookieCollections = (this._nextStep.HasCookieCollectionsTransaction);

            return hasCookieCollections;
         }
      }

      public override bool HasDebugOnErrorTransaction
      {
         get
         {
            // Uses the base class's HasDebugOnError for this step and then asks the later steps.
            bool ret = base.HasDebugOnError;
            if (!ret && this._nextStep != null)
               ret = this._nextStep.HasDebugOnErrorTransaction;

            return ret;
         }
      }

      public override bool HasDnsFailureTransaction
      {
         get
         {
            // True when this or any later step has a DNS failure; logable is not checked.
            bool hasDnsFailure = this.HasDnsFailure;
            if (!hasDnsFailure && this._nextStep != null)
               hasDnsFailure = (this._nextStep.HasDnsFailureTransaction);

            return hasDnsFailure;
         }
      }

      public override bool HasError
      {
         // Delegates to HasErrorCheck with system errors counted; a derived class can override
         // that check.
         get { return (this.HasErrorCheck(false)); }
      }

      public override bool HasErrorTransaction
      {
         get
         {
            // True when this or any later step has an error by HasError.
            bool hasError = this.HasError;
            if (!hasError && this._nextStep != null)
               hasError = (this._nextStep.HasErrorTransaction);

            return hasError;
         }
      }

      public override bool HasErrorPage
      {
         // Built on the ErrorCode override, so the cancelled and multi-step cases it clears do not
         // count as page errors.
         get { return (this.ErrorCode != Constants.ErrorCode_None); }
      }

      public override bool HasErrorPageTransaction
      {
         get
         {
            // True when this or any later step has a page error.
            bool ret = this.HasErrorPage;
            if (!ret && this._nextStep != null)
               ret = (this._nextStep.HasErrorPageTransaction);

            return ret;
         }
      }

      public override bool HasHostCollectionsTransaction
      {
         get
         {
            // True when this or any later step has host collections.
            bool ret = this.HasHostCollections;
            if (!ret && this._nextStep != null)
               ret = (this._nextStep.HasHostCollectionsTransaction);

            return ret;
         }
      }

      public override bool HasLoadedTransaction
      {
         get
         {
            // Unlike the failure checks, this one needs every step from here on to have loaded and
            // stops at the first one that has not.
            bool hasLoaded = (this.HasLoaded);
            if (hasLoaded && this._nextStep != null)
               hasLoaded = (this._nextStep.HasLoadedTransaction);

            return hasLoaded;
         }
      }

      public override bool HasNameTransaction
      {
         get
         {
            // Also an all-steps check: true only when every step from here on has a name.
            bool hasName = (this.HasName);
            if (hasName && this._nextStep != null)
               hasName = (this._nextStep.HasNameTransaction);

            return hasName;
         }
      }

      public override bool HasNoResponseFailureTransaction
      {
         get
         {
            // True when this or any later step has a no-response failure.
            bool ret = this.HasNoResponseFailure;
            if (!ret && this._nextStep != null)
               ret = (this._nextStep.HasNoResponseFailureTransaction);

            return ret;
         }
      }

      public override bool HasObjectContentSystemFailureTransaction
      {
         get
         {
            // True when this or any later step has an object-content system failure.
            bool ret = this.HasObjectContentSystemFailure;
            if (!ret && this._nextStep != null)
               ret = (this._nextStep.HasObjectContentSystemFailureTransaction);

            return ret;
         }
      }

      public override bool HasObjectLoadErrors
      {
         // Delegates to HasObjectLoadErrorsCheck with system errors counted.
         get { return (this.HasObjectLoadErrorsCheck(false)); }
      }

      public override bool HasObjectLoadErrorsTransaction
      {
         get
         {
            // A non-logable step counts as false and the check moves on to later steps.
            bool ret = (this._isLogable ? this.HasObjectLoadErrors : false);
            if (!ret && this._nextStep != null)
               ret = (this._nextStep.HasObjectLoadErrorsTransaction);

            return ret;
         }
      }

      public override bool HasPageContentFailureTransaction
      {
         get
         {
            // True when this or any later step has a page content failure.
            bool hasPageContentFailure = this.HasPageContentFailure;
            if (!hasPageContentFailure && this._nextStep != null)
               hasPageContentFailure = (this._nextStep.HasPageContentFailureTransaction);

            return hasPageContentFailure;
         }
      }

      public override bool HasResponseFailureTransaction
      {
         get
         {
            // True when this or any later step has a response failure.
            bool ret = this.HasResponseFailure;
            if (!ret & this._nextStep != null)
               ret = this._nextStep.HasResponseFailureTransaction;

            return ret;
         }
      }

      public override bool HasSslFailureTransaction
      {
         get
         {
            // True when this or any later step has an SSL failure.
            bool ret = this.HasSslFailure;
            if (!ret && this._nextStep != null)
               ret = this._nextStep.HasSslFailureTransaction;

            return ret;
         }
      }

      public override bool HasTimeoutFailureTransaction
      {
         get
         {
            // True when this or any later step has a timeout failure.
            bool ret = this.HasTimeoutFailure;
            if (!ret && this._nextStep != null)
               ret = this._nextStep.HasTimeoutFailureTransaction;

            return ret;
         }
      }

      public override bool HasTransactionFailure
      {
         // Read from the page metric's IsTransactionErrorAny only; object metrics are not
         // examined.
         get { return this.PageMetric.IsTransactionErrorAny; }
      }

      public override bool HasTransactionFailureTransaction
      {
         get
         {
            // True when this or any later step has a transaction failure.
            bool hasTransactionFailure = (this.HasTransactionFailure);
            if (!hasTransactionFailure && this._nextStep != null)
               hasTransactionFailure = (this._nextStep.HasTransactionFailureTransaction);

            return hasTransactionFailure;
         }
      }

      [DataMember]
      public override bool IsLogable
      {
         // Most Transaction totals skip a non-logable step's own values but still continue to its
         // successors. Clear resets the flag to true.
         get { return this._isLogable; }
         set { this._isLogable = value; }
      }

      public override bool IsLogableTransaction
      {
         get
         {
            // True when any step from here on is logable.
            bool alertable = this._isLogable;
            if (!alertable && this._nextStep != null)
               alertable = (this._nextStep.IsLogableTransaction);

            return alertable;
         }
      }

      public override bool IsSslTransaction
      {
         get
         {
            // True when this or any later step is SSL.
            bool isSsl = (this.IsSsl);
            if (!isSsl && this._nextStep != null)
               isSsl = (this._nextStep.IsSslTransaction);

            return isSsl;
         }
      }

      [DataMember]
      public virtual SyntheticNodeEmulatedTestResultsData NextStep
      {
         get { return this._nextStep; }
         set
         {
            // Keeps both links consistent: the old successor's back link is cleared before the new
            // successor is linked back to this step. Assigning a step to itself is ignored, which
            // keeps a one-step loop out of the chain.
            if (value != this)
            {
               if (this._nextStep != null)
                  this._nextStep._prevStep = null;

               this._nextStep = value;

               if (this._nextStep != null)
                  this._nextStep._prevStep = this;
            }
         }
      }

      public ITestResultsStepData NextStepData
      {
         // Exposes the same next step through the ITestResultsStepData interface.
         get { return this._nextStep; }
      }

      public byte? PageSpeedScore
      {
         get
         {
            // Taken straight from this step's page-speed output, logable or not; null without one.
            byte? pageSpeedScore = null;

            PageSpeedOutput pageSpeed = this._pageSpeed;
            if (pageSpeed != null)
               pageSpeedScore = (pageSpeed.TotalScore);

            return pageSpeedScore;

         }
      }

      public byte? PageSpeedScoreTransaction
      {
         get
         {
            byte? pageSpeedScore = null;

            // Averages TotalScore over the logable steps that have page-speed output, a missing
            // score counting as 0, and rounds with Math.Round's default round-half-to-even.
            // Example: 80 and 91 average 85.5 and give 86, while 80 and 85 average 82.5 and give
            // 82. The result is null when no logable step has output.
            int pageSpeed = 0, pageSpeedCount = 0;
            for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step._nextStep)
            {
               if (step.IsLogable)
               {
                  PageSpeedOutput pageSpeedOutput = step._pageSpeed;
                  if (pageSpeedOutput != null)
                  {
                     ++pageSpeedCount;
                     pageSpeed += pageSpeedOutput.TotalScore.GetValueOrDefault();
                  }
               }
            }

            if (0 < pageSpeedCount)
               pageSpeedScore = (byte)Math.Round((double)pageSpeed / (double)pageSpeedCount);

            return pageSpeedScore;

         }
      }

      public override int ResponseTimeMSecApdex
      {
         get
         {
            // Although it lacks a Transaction suffix, this sums the base Apdex response time over
            // the logable steps from here on, recursing through the next step's own
            // ResponseTimeMSecApdex.
            int responseTimeMSec = (this._isLogable ? base.ResponseTimeMSecApdex : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecApdex);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecBlockedTransaction
      {
         get
         {
            // Each of these phase totals sums the step's value over the logable steps from here
            // on; a non-logable step adds 0 but still passes on to its successors.
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecBlocked : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecBlockedTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecConnectTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecConnect : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecConnectTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecDnsTransaction
      {
         get
         {
            // DNS time, summed like the other phase totals.
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecDns : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecDnsTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecFirstByteTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecFirstByte : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecFirstByteTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecLoadTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecLoad : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecLoadTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecPageElementsLoadTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecPageElementsLoad : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecPageElementsLoadTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecReceiveTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecReceive : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecReceiveTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecRedirectTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecRedirect : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecRedirectTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecSendTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecSend : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecSendTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecServerTransaction
      {
         get
         {
            // Server time, summed like the other phase totals.
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecServer : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecServerTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecSslTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecSsl : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecSslTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecWaitTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecWait : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecWaitTransaction);

            return responseTimeMSec;
         }
      }

      public override int ResponseTimeMSecWaitReceiveTransaction
      {
         get
         {
            int responseTimeMSec = (this._isLogable ? this.ResponseTimeMSecWaitReceive : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.ResponseTimeMSecWaitReceiveTransaction);

            return responseTimeMSec;
         }
      }

      public override short SyntheticLocationId
      {
         get { return (base.SyntheticLocationId); }

         set
         {
            // The location is pushed down to every later step, recursively, but never back to
            // earlier ones, so setting it on the first step covers the whole chain.
            base.SyntheticLocationId = value;
            if (this._nextStep != null)
               this._nextStep.SyntheticLocationId = value;
         }
      }

      public override int TotalTimeMSecTransaction
      {
         get
         {
            // Includes every step's TotalTimeMSec, logable or not; TotalTimeMSecTransactionLogable
            // is the variant that skips non-logable steps.
            int responseTimeMSec = (this.TotalTimeMSec);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.TotalTimeMSecTransaction);

            return responseTimeMSec;
         }
      }

      public override int TotalTimeMSecTransactionLogable
      {
         get
         {
            // Sums TotalTimeMSec over the logable steps only.
            int responseTimeMSec = (this._isLogable ? this.TotalTimeMSec : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.TotalTimeMSecTransactionLogable);

            return responseTimeMSec;
         }
      }

      public override int WireTimeMSecTransaction
      {
         get
         {
            // Sums WireTimeMSec over the logable steps; PopulateHostCollections sets each step's
            // value.
            int responseTimeMSec = (this._isLogable ? this.WireTimeMSec : 0);
            if (this._nextStep != null)
               responseTimeMSec = (responseTimeMSec + this._nextStep.WireTimeMSecTransaction);

            return responseTimeMSec;
         }
      }

      public override bool DidInsightTimeoutTransaction
      {
         get
         {
            // True when this or any later step's insight timed out.
            bool didInsightTimeout = DidInsightTimeout;
            if (!didInsightTimeout && this._nextStep != null)
               didInsightTimeout = _nextStep.DidInsightTimeoutTransaction;

            return didInsightTimeout;
         }
      }

      #endregion

      #region private fields

      /// <summary>
      /// Starts at the current version. Read overwrites it with the stored byte and Randomize with
      /// a validated draw.
      /// </summary>
      private byte _versionSNE = CurrentVersionValueSNE;
      /// <summary>
      /// Starts true and Clear restores true. Read leaves it unchanged for records older than
      /// version 3.
      /// </summary>
      private bool _isLogable = true;

      #endregion

      #endregion

      #endregion

      #region tagging

      public SyntheticNodeEmulatedTestResultsData PreviousStep
      {
         // Read-only view of the back link. Only the predecessor's NextStep setter changes it.
         get { return this._prevStep; }
      }

      public ushort TotalWaterfallIndex
      {
         // Running waterfall index left after ConvertToTestWaterfall numbered this step's metrics.
         // The next step's conversion starts from it.
         get { return this._totalWaterfallIndex; }
         set { this._totalWaterfallIndex = value; }
      }

      [IgnoreDataMember]
      public string TransactionCommandFailureOverride
      {
         // When non-empty, it replaces the whole chain search in TransactionCommandFailureAny. It
         // is not written, read, copied, compared or cleared in this class.
         get { return (this._transactionCommandFailureOverride); }
         set { this._transactionCommandFailureOverride = value; }
      }

      #endregion

      #region public methods

      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      {
         // The base parameters are requested at a fixed base version of 5, and RandomizeUtility
         // then adds this class's version key for the requested version.
         IDictionary<string, RandomizeParameter> versionParameters = SyntheticNodeSingleObjectTestResultsData.GetVersionParameters(5, parameters);
         return RandomizeUtility.GetVersionParameters(version, versionParameters, CurrentVersionValueSNE, RandomizeVersionSNEKey);
      }

      public static string GetDomain(Uri uri)
      {
         // Keeps only the scheme, "://" and the authority. The authority includes a non-default
         // port and drops a default one, following Uri.Authority. A null uri throws when its
         // Scheme is read.
         return string.Format(CultureInfo.InvariantCulture, "{0}://{1}", uri.Scheme, uri.Authority);
      }

      /// <summary>
      /// Trims one request so that no part of it runs past maxTestTimeMSec. Returns true when the
      /// request starts at or after the limit; isModified is set whenever the metric was changed.
      /// </summary>
      public static bool IsRequestBeyondMaxTestTime(SyntheticNodeWaterfallMetric metric, int maxTestTimeMSec, out bool isModified)
      {
         int metricStartTimeMSec = metric.StartTimeMSec;
         // Example: a start of 10000 with a limit of 10000 already counts as beyond, since the
         // comparison is >=.
         bool isRequestBeyondMaxTestTime = (metricStartTimeMSec >= maxTestTimeMSec);
         // isModified stays false when the request both starts and ends within the limit.
         isModified = false;

         if (!isRequestBeyondMaxTestTime)
         {
            // A request that starts before the limit but ends after it is cut phase by phase. The
            // normalized phase times are added in the order blocked, DNS, connect, SSL, send,
            // wait, receive. The phase that crosses the limit is shortened by the overshoot, and
            // every later phase is zeroed.
            if (metric.TotalTimeMSec > maxTestTimeMSec)
            {
               // The running total adds the normalized phase values, while each cut is applied to
               // the raw phase property through its setter.
               int metricNormalizedTotalTimeMSec = (metricStartTimeMSec + metric.BlockedTimeMSecNormalized);
               // Starts true, so headers are marked as not captured for every cut before the
               // receive phase.
               bool clearCaptureFlags = true;
               isModified = true;

               if (metricNormalizedTotalTimeMSec < maxTestTimeMSec)
               {
                  metricNormalizedTotalTimeMSec += metric.DnsTimeMSecNormalized;
                  if (metricNormalizedTotalTimeMSec < maxTestTimeMSec)
                  {
                     metricNormalizedTotalTimeMSec += metric.ConnectTimeMSecNormalized;
                     if (metricNormalizedTotalTimeMSec < maxTestTimeMSec)
                     {
                        // SSL time only counts toward the running total for HTTPS requests. An
                        // HTTP request moves straight from connect to send.
                        if (metric.IsHttps)
                           metricNormalizedTotalTimeMSec += metric.SslTimeMSecNormalized;
                        if (metricNormalizedTotalTimeMSec < maxTestTimeMSec)
                        {
                           metricNormalizedTotalTimeMSec += metric.SendTimeMSecNormalized;
                           if (metricNormalizedTotalTimeMSec < maxTestTimeMSec)
                           {
                              metricNormalizedTotalTimeMSec += metric.WaitTimeMSecNormalized;
                              if (metricNormalizedTotalTimeMSec < maxTestTimeMSec)
                              {
                                 // Headers stay flagged as captured only when the cut lands in the
                                 // receive phase, because by then the response headers have
                                 // arrived.
                                 clearCaptureFlags = false;

                                 metricNormalizedTotalTimeMSec += metric.ReceiveTimeMSecNormalized;
                                 // Example: start 9000 with phases adding up to 10400 and a limit
                                 // of 10000 gives an overshoot of 400, so ReceiveTimeMSec shrinks
                                 // by 400.
                                 if (metricNormalizedTotalTimeMSec >= maxTestTimeMSec)
                                    metric.ReceiveTimeMSec -= (metricNormalizedTotalTimeMSec - maxTestTimeMSec);
                              }
                              else
                              {
                                 metric.WaitTimeMSec -= (metricNormalizedTotalTimeMSec - maxTestTimeMSec);
                                 metric.ReceiveTimeMSec = 0;
                              }
                           }
                           else
                           {
                              // Example: with a limit of 10000 and a running total of 10150 after
                              // the send phase, send time shrinks by 150 and wait and receive
                              // become 0.
                              metric.SendTimeMSec -= (metricNormalizedTotalTimeMSec - maxTestTimeMSec);
                              metric.WaitTimeMSec = 0;
                              metric.ReceiveTimeMSec = 0;
                           }
                        }
                        else
                        {
                           metric.SslTimeMSec -= (metricNormalizedTotalTimeMSec - maxTestTimeMSec);
                           metric.SendTimeMSec = 0;
                           metric.WaitTimeMSec = 0;
                           metric.ReceiveTimeMSec = 0;
                        }
                     }
                     else
                     {
                        metric.ConnectTimeMSec -= (metricNormalizedTotalTimeMSec - maxTestTimeMSec);
                        metric.SslTimeMSec = 0;
                        metric.SendTimeMSec = 0;
                        metric.WaitTimeMSec = 0;
                        metric.ReceiveTimeMSec = 0;
                     }
                  }
                  else
                  {
                     // Example: start 9000, blocked 200, DNS 1000 and a limit of 10000 give a
                     // running total of 10200 here, so DNS time shrinks by 200 to 800 and every
                     // later phase becomes 0.
                     metric.DnsTimeMSec -= (metricNormalizedTotalTimeMSec - maxTestTimeMSec);
                     metric.ConnectTimeMSec = 0;
                     metric.SslTimeMSec = 0;
                     metric.SendTimeMSec = 0;
                     metric.WaitTimeMSec = 0;
                     metric.ReceiveTimeMSec = 0;
                  }
               }
               else
               {
                  // Example: start 9800, blocked 500 and a limit of 10000 give a running total of
                  // 10300, so blocked time shrinks by 300 and every later phase becomes 0.
                  metric.BlockedTimeMSec -= (metricNormalizedTotalTimeMSec - maxTestTimeMSec);
                  metric.DnsTimeMSec = 0;
                  metric.ConnectTimeMSec = 0;
                  metric.SslTimeMSec = 0;
                  metric.SendTimeMSec = 0;
                  metric.WaitTimeMSec = 0;
                  metric.ReceiveTimeMSec = 0;
               }

               if (clearCaptureFlags)
                  metric.HasCapturedHeaders = false;

               // A truncated request always loses its captured response content and its redirect
               // chain, whichever phase was cut.
               metric.HasCapturedResponseContent = false;
               metric.MetricRedirect = null;

               // An existing error code is kept. 12017 is set only when the metric had no error.
               if (metric.ErrorCode == Constants.ErrorCode_None)
                  metric.ErrorCode = 12017;
            }
         }
         else
         {
            // A request starting at or after the limit keeps its start time, but all of its
            // timings, its return code, its flags and its capture state are wiped.
            isModified = true;

            metric.BlockedTimeMSec = 0;
            metric.DnsTimeMSec = 0;
            metric.ConnectTimeMSec = 0;
            metric.SslTimeMSec = 0;
            metric.SendTimeMSec = 0;
            metric.WaitTimeMSec = 0;
            metric.ReceiveTimeMSec = 0;

            // The return code and the flags are reset as well, beyond the timings.
            metric.ReturnCode = Constants.ErrorCode_None;
            metric.Flags = 0;
            metric.HasCapturedHeaders = false;
            metric.HasCapturedResponseContent = false;
            metric.MetricRedirect = null;

            if (metric.ErrorCode == Constants.ErrorCode_None)
               metric.ErrorCode = 12017;
         }

         // LimitRequestsBeyondMaxTestTime removes an object's item when this returns true, and
         // counts it as modified when only isModified is set.
         return isRequestBeyondMaxTestTime;
      }

      #endregion

      #region serializable methods

      /// <summary>
      ///   Delegate that allows test result data objects to write additional data that is required for a specific
      ///   monitor.
      /// </summary>
      /// <param name="writer"> The BinaryWriter whose current position is where the additional data should be written. </param>
      public override void Write(System.IO.BinaryWriter writer)
      {
         // The base class's record comes first; Read consumes it in the same order before this
         // class's version byte.
         base.Write(writer);

         byte versionSNE = this._versionSNE;
         // The version is validated for writing and may be lowered. Every branch below keys off
         // this local, not the field, so the layout written always matches the byte written.
         writer.Write(BaseVersionedData.ValidateVersionForWriting(ref versionSNE, CurrentVersionValueSNE));

         short countDomains = this.CountDomains;
         // From version 10 the domain count is an Int16; before that it is one byte. A count above
         // 255 written at an older version would be truncated by the byte cast. Read mirrors this
         // at line 2003.
         if (9 < versionSNE)
            writer.Write(countDomains);
         else
            writer.Write((byte)countDomains);

         // Each domain is written as its key followed by its waterfall, in dictionary enumeration
         // order; Read adds them back in that order.
         if (0 < countDomains)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               kvp.Key.Write(writer);
               kvp.Value.Write(writer);
            }
         }

         // The next step is written right after the domains. The whole chain nests recursively
         // inside the first step's record.
         BinaryFileUtility.WriteObject(writer, this._nextStep);

         // Each later field is written only from the version that introduced it, so this nesting
         // must stay identical to Read's.
         if (1 < versionSNE)
         {
            BinaryFileUtility.WriteObject(writer, this._pingDataDebugOnErrorFirstChild);

            if (2 < versionSNE)
            {
               // From version 3.
               writer.Write(this._isLogable);

               if (3 < versionSNE)
               {
                  // From version 4.
                  BinaryFileUtility.WriteObject(writer, this._pageSpeed);

                  // Content zones and host collections are stored only in version 5 records. Other
                  // versions neither write nor read them here.
                  if (5 == versionSNE)
                  {
                     BinaryFileUtility.WriteObject(writer, this.ContentZoneDictionary);
                     BinaryFileUtility.WriteObject(writer, this.HostCollectionDictionary);
                  }

                  if (6 < versionSNE)
                  {
                     // From version 7.
                     writer.Write(this._emulatedPlusUserAgentTypeId);

                     if (7 < versionSNE)
                     {
                        // From version 8.
                        BinaryFileUtility.WriteObject(writer, this._requestStatsData);

                        if (8 < versionSNE)
                        {
                           // From version 9, the step name and the command failure are written
                           // with different string helpers, which Read mirrors with ReadVarString1
                           // and ReadVarString2.
                           BinaryFileUtility.WriteVarString1(writer, this._stepName);
                           BinaryFileUtility.WriteVarString2(writer, this._transactionCommandFailure);

                           // Verify failures are length-prefixed with one byte, so a list longer
                           // than 255 would not round-trip.
                           byte countTransactionVerifyError = this.CountTransactionVerifyFailures;
                           writer.Write(countTransactionVerifyError);
                           if (0 < countTransactionVerifyError)
                           {
                              for (byte loop = 0; loop < countTransactionVerifyError; ++loop)
                                 BinaryFileUtility.WriteVarString1(writer, this._listTransactionVerifyFailures[loop]);
                           }

                           // Global variables are stored in this record only for versions 11 and
                           // 12. Version 12 uses the newer light format and version 11 the older
                           // one.
                           if (10 < versionSNE && versionSNE < 13)
                           {
                              // The count comes from the base's CountGlobalVariables, and each
                              // item is written in the light format that the version selects.
                              byte countGlobalVariables = this.CountGlobalVariables;
                              writer.Write(countGlobalVariables);
                              if (0 < countGlobalVariables)
                              {
                                 foreach (GlobalVariableData gvdItem in this.ListGlobalVariables)
                                 {
                                    if (11 < versionSNE)
                                       gvdItem.WriteLightNew(writer, true);
                                    else
                                       gvdItem.WriteLightOld(writer);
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

      /// <summary>Reads test result data from the binary file.</summary>
      /// <param name="reader">The BinaryReader for reading test results from file.</param>
      public override void Read(System.IO.BinaryReader reader)
      {
         // Reading mirrors Write field by field: base record, version, domains, next step, then
         // the versioned tail.
         base.Read(reader);

         // The version is read raw, with no validation, before any branch. Every field after it
         // depends on this value.
         this._versionSNE = reader.ReadByte();

         // An existing dictionary is reused and cleared rather than replaced, so a reader sees no
         // leftover domains from a previous read.
         if (this._dictionaryDomainWaterfalls != null)
            this._dictionaryDomainWaterfalls.Clear();

         // Version 10 and later store the domain count as an Int16; older records store one byte.
         short countDomains = this._versionSNE > 9 ? reader.ReadInt16() : reader.ReadByte();

         // Declared as short here and reused by the verify-failure and global-variable loops
         // further down.
         short loop = 0;
         if (0 < countDomains)
         {
            // A new dictionary is created only when the record has domains, so a record without
            // any leaves a null dictionary null.
            if (this._dictionaryDomainWaterfalls == null)
               this._dictionaryDomainWaterfalls = new Dictionary<UrlCompact, TestWaterfall>(1 + countDomains);

            for (; loop < countDomains; ++loop)
            {
               // Fresh key and waterfall objects per pair. A key repeated in the stream makes
               // Dictionary.Add throw ArgumentException.
               UrlCompact urlCompact = new UrlCompact();
               TestWaterfall testWaterfall = new TestWaterfall();

               urlCompact.Read(reader);
               testWaterfall.Read(reader);

               this._dictionaryDomainWaterfalls.Add(urlCompact, testWaterfall);
            }
         }

         // The next step must be read before the versioned tail because Write emits it at that
         // position.
         ReadNextStep(reader);

         // Fields are read only when the stored version has them. Fields a version lacks are not
         // reset, so an object reused for reading keeps its earlier values for them.
         if (1 < this._versionSNE)
         {
            BinaryFileUtility.ReadObject<PingData>(reader, ref this._pingDataDebugOnErrorFirstChild, false);
            if (2 < this._versionSNE)
            {
               // Records older than version 3 leave _isLogable at its prior value, which is true
               // for a new or cleared object.
               this._isLogable = reader.ReadBoolean();

               if (3 < this._versionSNE)
               {
                  BinaryFileUtility.ReadObject<PageSpeedOutput>(reader, ref this._pageSpeed, false);

                  // For version 5 the base's content-zone and host-collection dictionaries are
                  // replaced by what was read, null included.
                  if (5 == this._versionSNE)
                  {
                     SyntheticNodeContentZoneDictionary syntheticNodeContentZoneDictionary = null;
                     BinaryFileUtility.ReadObject<SyntheticNodeContentZoneDictionary>(reader, ref syntheticNodeContentZoneDictionary, false);
                     this.ContentZoneDictionary = syntheticNodeContentZoneDictionary;

                     SyntheticNodeHostCollectionDictionary syntheticNodeHostCollectionDictionary = null;
                     BinaryFileUtility.ReadObject<SyntheticNodeHostCollectionDictionary>(reader, ref syntheticNodeHostCollectionDictionary, false);
                     this.HostCollectionDictionary = syntheticNodeHostCollectionDictionary;
                  }

                  if (6 < this._versionSNE)
                  {
                     // From version 7.
                     this._emulatedPlusUserAgentTypeId = reader.ReadByte();

                     if (7 < this._versionSNE)
                     {
                        // From version 8.
                        BinaryFileUtility.ReadObject<HttpRequestStatsData>(reader, ref this._requestStatsData, false);

                        if (8 < this._versionSNE)
                        {
                           // From version 9.
                           BinaryFileUtility.ReadVarString1(reader, ref this._stepName);
                           BinaryFileUtility.ReadVarString2(reader, ref this._transactionCommandFailure);

                           // The list is replaced only when the count is non-zero. With a count of
                           // zero, whatever list was present before the read is kept.
                           byte countTransactionVerifyError = reader.ReadByte();
                           // A new list sized to the count is built and filled item by item,
                           // reusing one string variable for each read.
                           if (0 < countTransactionVerifyError)
                           {
                              string item = null;
                              this._listTransactionVerifyFailures = new List<string>(countTransactionVerifyError);
                              for (loop = 0; loop < countTransactionVerifyError; ++loop)
                              {
                                 BinaryFileUtility.ReadVarString1(reader, ref item);
                                 this._listTransactionVerifyFailures.Add(item);
                              }
                           }

                           if (10 < this._versionSNE && this._versionSNE < 13)
                           {
                              // Global variables replace the base list only when the count is
                              // non-zero.
                              byte countGlobalVariables = reader.ReadByte();
                              if (0 < countGlobalVariables)
                              {
                                 this.ListGlobalVariables = new List<GlobalVariableData>(countGlobalVariables);
                                 for (loop = 0; loop < countGlobalVariables; ++loop)
                                 {
                                    GlobalVariableData gvdItem = new GlobalVariableData();
                                    if (11 < this._versionSNE)
                                       gvdItem.ReadLightNew(reader, false, true);
                                    else
                                       gvdItem.ReadLightOld(reader, false);

                                    this.ListGlobalVariables.Add(gvdItem);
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
      /// Resets this step to a fresh state and detaches its successor. _versionSNE,
      /// _totalWaterfallIndex, the command-failure override and the back link to a predecessor are
      /// left as they were.
      /// </summary>
      public override void Clear()
      {
         base.Clear();

         // The dictionary is emptied rather than dropped, so a later Read or Add reuses it.
         if (this._dictionaryDomainWaterfalls != null)
            this._dictionaryDomainWaterfalls.Clear();

         this._emulatedPlusUserAgentTypeId = 0;
         this._isLogable = true;

         this._listTransactionVerifyFailures = null;
         // Clear goes through the NextStep setter so that the old next step's back link is
         // detached, not just dropped.
         this.NextStep = null;
         this._pageSpeed = null;
         this._pingDataDebugOnErrorFirstChild = null;
         this._requestStatsData = null;
         this._stepName = null;
         this._transactionCommandFailure = null;

         // Dropping the cached combined waterfall forces ConvertToTestWaterfall to rebuild it the
         // next time it is called.
         ClearWaterfall();
      }

      public void ClearWaterfall()
      {
         // Drops only the cached flat waterfall. The request stats and the waterfall indexes that
         // ConvertToTestWaterfall applied to the metrics stay as they are.
         this._testWaterfall = null;
      }

      public override object Clone()
      {
         // Returns a copy built by the copy constructor, so it shares the domain waterfall objects
         // the way that constructor does.
         return (new SyntheticNodeEmulatedTestResultsData(this));
      }

      public override bool Equals(PrimaryBaseSyntheticNodeTestResultsData other)
      {
         // A result of any other type never equals this one.
         SyntheticNodeEmulatedTestResultsData otherEmulated = other as SyntheticNodeEmulatedTestResultsData;
         if (otherEmulated == null)
            return (false);

         return (this.Equals(otherEmulated));
      }

      /// <summary>
      /// Compares this step and, through the next-step comparison, the rest of the chain.
      /// EmulatedPlusUserAgentTypeId, the command-failure override, the cached flat waterfall and
      /// the running waterfall index take no part, and verify failures must match in the same
      /// order.
      /// </summary>
      public bool Equals(SyntheticNodeEmulatedTestResultsData other)
      {
         // Domain waterfalls are compared by count here and by key lookup below, so dictionary
         // order does not matter.
         bool equals = base.Equals(other)
             && this._versionSNE.Equals(other._versionSNE)
                 && this.CountDomains.Equals(other.CountDomains)
                     && this._isLogable.Equals(other._isLogable)
                     && string.Equals(this._stepName, other._stepName)
                     && ObjectUtility.Equals(this._pingDataDebugOnErrorFirstChild, other._pingDataDebugOnErrorFirstChild)
                     && ObjectUtility.Equals(this._pageSpeed, other._pageSpeed)
                     && ObjectUtility.Equals(this._requestStatsData, other._requestStatsData)
                     && string.Equals(this._transactionCommandFailure, other._transactionCommandFailure)
                 && this.CountTransactionVerifyFailures.Equals(other.CountTransactionVerifyFailures)
             && this.CountGlobalVariables.Equals(other.CountGlobalVariables);

         if (equals)
         {
            // CountDomains is already known to be equal on both sides, so only this side's count
            // is checked.
            if (0 < CountDomains)
            {
               foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
               {
                  TestWaterfall otherTestWaterfall;

                  // Each of this object's keys must be present in the other's dictionary with an
                  // equal waterfall. Matching counts make the two key sets equal.
                  equals = (other._dictionaryDomainWaterfalls.TryGetValue(kvp.Key, out otherTestWaterfall) && kvp.Value.Equals(otherTestWaterfall));
                  if (!equals)
                     break;
               }
            }
         }

         // Verify failures are compared by position; the counts already matched above, so indexing
         // the other list stays in range.
         int countTransactionVerifyFailures = this.CountTransactionVerifyFailures;
         if (equals && 0 < countTransactionVerifyFailures)
         {
            for (byte loop = 0; loop < countTransactionVerifyFailures; ++loop)
            {
               equals = string.Equals(this._listTransactionVerifyFailures[loop], other._listTransactionVerifyFailures[loop]);
               if (!equals)
                  break;
            }
         }

         if (equals)
         {
            // When the next step is the derived result type, the comparison uses that type's
            // equality so its extra fields are included.
            SyntheticNodeTestResultsData syntheticNodeTestResultsData = this._nextStep as SyntheticNodeTestResultsData;
            if (syntheticNodeTestResultsData != null)
               equals = ObjectUtility.Equals(syntheticNodeTestResultsData, other._nextStep as SyntheticNodeTestResultsData);
            else
               equals = ObjectUtility.Equals(this._nextStep, other._nextStep);
         }

         return equals;
      }

      public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
         // The base data is randomized first, before this class reads PageMetric.IsLoadedFull.
         base.Randomize(parameters);

         // The randomized version comes first because every versioned branch below depends on it.
         this.VersionSNE = RandomizeUtility.RandomByte(parameters, RandomizeVersionSNE);

         // Domains, steps and the versioned tail are only generated when the page loaded fully.
         // Otherwise only the base data and the waterfall conversion apply.
         if (this.PageMetric.IsLoadedFull)
         {
            int countDomains = RandomizeUtility.RandomInt(parameters, RandomizeCountDomainWaterfalls);
            // An existing dictionary is kept and added to, so randomizing an object that already
            // has domains extends them.
            if (this._dictionaryDomainWaterfalls == null)
               this._dictionaryDomainWaterfalls = new Dictionary<UrlCompact, TestWaterfall>(1 + countDomains);

            // Parameters are replaced by an empty dictionary only from here on; the draws above
            // still received the caller's null.
            if (parameters == null)
               parameters = new Dictionary<string, RandomizeParameter>();

            for (int loop = 0; loop < countDomains; ++loop)
            {
               UrlCompact urlCompact = new UrlCompact();
               urlCompact.Randomize(parameters);

               Uri uri;
               // The key is reduced to the host when the randomized URL parses, so it matches how
               // domain keys look. Duplicate keys are skipped, so the final count can fall below
               // the one drawn.
               if (Uri.TryCreate(urlCompact.FullUrl, UriKind.Absolute, out uri))
                  urlCompact.Url = (urlCompact.Host);

               TestWaterfall testWaterfall;
               // A new waterfall is created and randomized only for a key not already present.
               if (!this._dictionaryDomainWaterfalls.TryGetValue(urlCompact, out testWaterfall))
               {
                  testWaterfall = new TestWaterfall();
                  testWaterfall.Randomize(parameters, true);

                  this._dictionaryDomainWaterfalls.Add(urlCompact, testWaterfall);
               }
            }

            bool doRandomizeNextStep = false;
            // Whether this step gets a successor is drawn before the versioned tail, because the
            // step-name draw below depends on it.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNextStep))
            {
               // The chain is capped at 64 steps, the same cap ReadNextStep enforces, so
               // randomized data always reads back.
               if (this.FirstStep.CountTransactionSteps < 64)
               {
                  doRandomizeNextStep = true;

                  // This step becomes non-final, so it loses its final-only members. The new step
                  // is then stripped of primary-only members.
                  ClearNonFinalStepMembers();
                  // CreateNextStep decides the type of the new step, so a derived class can chain
                  // its own type.
                  this.NextStep = CreateNextStep();
                  this._nextStep.Randomize(parameters);
                  this._nextStep.ClearNonPrimaryStepMembers();
               }
            }

            // The versioned tail mirrors the layout Write uses for the drawn version, so a
            // randomized object holds only what its version can store.
            if (1 < this._versionSNE)
            {
               if (RandomizeUtility.RandomBoolean(parameters, RandomizePingDataDebugOnErrorFirstChild))
                  this._pingDataDebugOnErrorFirstChild = RandomizeUtility.RandomizeObject<PingData>(parameters);

               if (2 < this._versionSNE)
               {
                  this._isLogable = RandomizeUtility.RandomBoolean(parameters, RandomizeIsLogable);
                  if (3 < this._versionSNE)
                  {
                     // Page-speed output is only generated for logable steps.
                     if (this._isLogable && RandomizeUtility.RandomBoolean(parameters, RandomizeHasPageSpeed))
                        this._pageSpeed = RandomizeUtility.RandomizeObject<PageSpeedOutput>(parameters);

                     if (5 == this._versionSNE)
                     {
                        if (this._isLogable && this.ContentZoneDictionary == null && RandomizeUtility.RandomBoolean(parameters, RandomizeHasContentZoneData))
                           this.ContentZoneDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeContentZoneDictionary>(parameters);

                        if (this._isLogable && this.HostCollectionDictionary == null && RandomizeUtility.RandomBoolean(parameters, RandomizeHasHostCollectionData))
                           this.HostCollectionDictionary = RandomizeUtility.RandomizeObject<SyntheticNodeHostCollectionDictionary>(parameters);
                     }

                     if (6 < this._versionSNE)
                     {
                        // From version 7.
                        this._emulatedPlusUserAgentTypeId = RandomizeUtility.RandomByte(parameters, RandomizeEmulatedPlusUserAgentTypeId);

                        if (7 < this._versionSNE)
                        {
                           // Request stats are always generated from version 8; the conversion
                           // step at the end may rebuild them.
                           this._requestStatsData = RandomizeUtility.RandomizeObject<HttpRequestStatsData>(parameters);
                           if (8 < this._versionSNE)
                           {
                              // A step name is only generated when this step received a next step.
                              if (doRandomizeNextStep && RandomizeUtility.RandomBoolean(parameters, RandomizeHasStepName))
                                 StepName = string.Format(CultureInfo.InvariantCulture, "step-#{0}", RandomizeUtility.RandomInt(parameters, RandomizeStepNameIndex));

                              // A command failure is only generated on the last step of a chain.
                              if (this._nextStep == null)
                                 this.TransactionCommandFailure = RandomizeUtility.RandomString(parameters, RandomizeTransactionCommandFailure);

                              // The drawn count is capped at the per-step maximum of 3.
                              // AddTransactionVerifyFailure may still refuse entries once the
                              // per-test total reaches 5.
                              byte countTransactionVerifyFailures = Math.Min((byte)MaxTransactionVerifyFailuresPerStep, RandomizeUtility.RandomByte(parameters, RandomizeCountTransactionVerifyFailures));
                              // Entries go through AddTransactionVerifyFailure, so the list may
                              // end up shorter than the drawn count.
                              if (0 < countTransactionVerifyFailures)
                              {
                                 this._listTransactionVerifyFailures = new List<string>(countTransactionVerifyFailures);
                                 for (byte loop = 0; loop < countTransactionVerifyFailures; ++loop)
                                    AddTransactionVerifyFailure(RandomizeUtility.RandomString(parameters, RandomizeTransactionVerifyFailure));
                              }

                              // Global variables are generated only for the versions that store
                              // them in this record.
                              if (10 < this._versionSNE && this._versionSNE < 13)
                                 RandomizeGlobalVariables(parameters);
                           }
                        }
                     }
                  }
               }
            }
         }

         // The conversion may run whether or not the page loaded fully.
         if (RandomizeUtility.RandomBoolean(parameters, RandomizeDoConvertToWaterfall))
         {
            ConvertToTestWaterfall();
            // Versions up to 7 do not store request stats, so the stats built during conversion
            // are dropped to keep the object equal to a written and re-read copy.
            if (this._versionSNE <= 7)
               this._requestStatsData = null;
         }
      }

      /// <summary>
      /// Returns the first failing request, by sorted order, whose DNS, connection, timeout or SSL
      /// error is on a host other than the page's host. Returns null for a non-logable step or when
      /// there is no such request.
      /// </summary>
      public override SyntheticNodeWaterfallMetric GetDebugOnErrorFirstChildFailure()
      {
         if (!this._isLogable)
            return (null);

         SyntheticNodeWaterfallMetric ret = null;

         // Object metrics only, sorted, with each metric's Domain set to its key so that its Host
         // can be read.
         IList<SyntheticNodeWaterfallMetric> listMetrics = GetListWaterfallMetrics(true, false, true);
         int countMetrics = listMetrics.Count;
         if (0 < countMetrics)
         {
            // The page's host is the reference; only failures on other hosts qualify.
            string pageWwwAuthorityString = this.PageMetric.Host;

            for (int indexMetric = 0; indexMetric < countMetrics && ret == null; ++indexMetric)
            {
               // Each metric's redirect chain is searched too, so a failure on a redirect hop also
               // counts.
               for (SyntheticNodeWaterfallMetric metric = listMetrics[indexMetric]; metric != null; metric = metric.MetricRedirect)
               {
                  // Hops with a null name are skipped.
                  if (metric.Name != null)
                  {
                     if (metric.IsDnsError || metric.IsConnectionError || metric.IsTimeoutError || metric.IsSslError)
                     {
                        string metricWwwAuthorityString = metric.Host;

                        // The host comparison ignores case, so hosts differing only in letter case
                        // are treated as the page's own host.
                        if (!string.Equals(pageWwwAuthorityString, metricWwwAuthorityString, StringComparison.OrdinalIgnoreCase))
                        {
                           ret = (metric);
                           break;
                        }
                     }
                  }
               }
            }
         }

         return (ret);
      }

      public override void ResetCapturedData()
      {
         // Clears both capture flags on every object metric of this step after the base reset.
         base.ResetCapturedData();

         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               TestWaterfall testWaterfall = kvp.Value;
               List<TestWaterfallItem> listTestWaterfallItems = testWaterfall.ListWaterfallItems;
               if (listTestWaterfallItems != null)
               {
                  foreach (TestWaterfallItem item in listTestWaterfallItems)
                  {
                     SyntheticNodeWaterfallMetric waterfallMetric = item.BaseWaterfallMetric as SyntheticNodeWaterfallMetric;
                     if (waterfallMetric != null)
                        waterfallMetric.ResetCaptureFlags(true, true);
                  }
               }
            }
         }

         // Only this overload goes down the chain. The headers/content overload below resets this
         // step alone.
         if (this._nextStep != null)
            this._nextStep.ResetCapturedData();
      }

      public override void ResetCapturedData(bool headers, bool responseContent)
      {
         // Passes the same two flags to every object metric's ResetCaptureFlags.
         base.ResetCapturedData(headers, responseContent);

         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               TestWaterfall testWaterfall = kvp.Value;
               List<TestWaterfallItem> listTestWaterfallItems = testWaterfall.ListWaterfallItems;
               if (listTestWaterfallItems != null)
               {
                  foreach (TestWaterfallItem item in listTestWaterfallItems)
                  {
                     SyntheticNodeWaterfallMetric waterfallMetric = item.BaseWaterfallMetric as SyntheticNodeWaterfallMetric;
                     if (waterfallMetric != null)
                        waterfallMetric.ResetCaptureFlags(headers, responseContent);
                  }
               }
            }
         }
      }

      public override int GetUrlErrorCount()
      {
         // Page errors from the base plus non-cancelled object errors, system errors included,
         // whether or not the step is logable.
         int error = base.GetUrlErrorCount() + this.GetObjectErrorCount();
         return (error);
      }

      /// <summary>
      ///   Gets the number of object errors.
      /// </summary>
      /// <returns>The number of object errors.</returns>
      public int GetObjectErrorCount(bool ignoreSystemErrors)
      {
         int count = 0;

         if (this.HasWaterfallData)
         {
            // Metrics built by the emulated monitor already carry a Domain, while others do not.
            // The first metric seen decides which kind this is, and for the other kind the key is
            // attached only for the check and then removed again.
            bool? isEmulatedMonitorType = null;
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric waterfallMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                  if (waterfallMetric != null)
                  {
                     if (isEmulatedMonitorType == null)
                        isEmulatedMonitorType = (waterfallMetric.Domain != null);

                     if (isEmulatedMonitorType == false)
                        waterfallMetric.Domain = kvp.Key;
                     if (SyntheticNodeWaterfallMetric.IsErrorNonCancelledAny(waterfallMetric))
                     {
                        // When ignoreSystemErrors is set, object-content system errors are not
                        // counted.
                        if (!ignoreSystemErrors || !SyntheticNodeWaterfallMetric.IsErrorObjectContentSystem(waterfallMetric.ErrorCode))
                           ++count;
                     }
                     if (isEmulatedMonitorType == false)
                        waterfallMetric.Domain = null;
                  }
               }
            }
         }

         return count;
      }

      public override int GetObjectErrorCount()
      {
         // Counts object-content system errors too.
         return (this.GetObjectErrorCount(false));
      }

      public int GetUrlErrorCountTransaction()
      {
         // Logable steps only, summed down the chain.
         int ret = (this._isLogable ? this.GetUrlErrorCount() : 0);
         if (this._nextStep != null)
            ret += this._nextStep.GetUrlErrorCountTransaction();

         return (ret);
      }

      /// <summary>
      /// Returns the number of custom-data matches across the steps. Steps that are not logable are
      /// skipped but still pass the check on to the next step. Work stops once watchTimeout is no
      /// longer running.
      /// </summary>
      public override int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements, StopWatch watchTimeout)
      {
         int ret = 0;
         // A null list counts as 0 elements, so no element is sent to the object metrics.
         int countCustomElements = (listCustomElements != null ? listCustomElements.Count : 0);
         if (this._isLogable)
         {
            ret = base.CheckCustomData(listCustomElements, watchTimeout);

            if (watchTimeout == null || watchTimeout.IsRunning())
            {
               List<FeederCustomTestDataElementFlyweight> listCustomElementsWithChildren = new List<FeederCustomTestDataElementFlyweight>();
               for (int customElementLoop = 0; customElementLoop < countCustomElements; ++customElementLoop)
               {
                  FeederCustomTestDataElementFlyweight customTestDataElement = listCustomElements[customElementLoop];
                  // Only elements flagged AreChildrenChecked are tested against the object
                  // metrics.
                  if (customTestDataElement.AreChildrenChecked)
                     listCustomElementsWithChildren.Add(customTestDataElement);
               }

               if (0 < listCustomElementsWithChildren.Count)
               {
                  IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
                  // countCustomElements is reused here as the metric count. The element count is
                  // no longer needed past this point.
                  countCustomElements = listWaterfallMetrics.Count;
                  for (int metricLoop = 0; metricLoop < countCustomElements && (watchTimeout == null || watchTimeout.IsRunning()); ++metricLoop)
                  {
                     SyntheticNodeWaterfallMetric metric = listWaterfallMetrics[metricLoop];
                     // Each metric is checked with false as the last argument, and the per-metric
                     // match counts are summed.
                     ret += metric.CheckCustomData(listCustomElementsWithChildren, watchTimeout, false);
                  }
               }
            }

         }

         if (this._nextStep != null)
         {
            // Later steps are checked only while the stopwatch still runs, or always when it is
            // null. A non-logable step still passes the check on.
            if (watchTimeout == null || watchTimeout.IsRunning())
               ret += this._nextStep.CheckCustomData(listCustomElements, watchTimeout);
         }

         return (ret);
      }

      public override void CheckAlertHostTagFailures(FeederAlertGroupItem alertGroupItem, HostFailureData hostFailureData, TagFailureData tagFailureData)
      {
         if (this._isLogable)
         {
            SyntheticNodeWaterfallMetric metric = this.PageMetric;
            // The page's tag type comes from the final metric of its redirect chain, while the
            // error test uses the page metric itself.
            byte tagType = TagUtility.GetTagTypeFromTagMetric(metric.GetFinalMetric());
            bool isItemError = SyntheticNodeWaterfallMetric.IsErrorNonCancelledAny(metric);

            // Every item, failing or not, increments the counters; only a failing one updates the
            // host data.
            tagFailureData.IncrementItemErrorCounters(tagType, isItemError);
            if (isItemError)
               hostFailureData.Update(metric);

            if (this._dictionaryDomainWaterfalls != null)
            {
               foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
               {
                  IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
                  if (waterfallItems != null)
                  {
                     UrlCompact urlCompact = kvp.Key;
                     foreach (TestWaterfallItem item in waterfallItems)
                     {
                        metric = item.WaterfallMetric as SyntheticNodeWaterfallMetric;
                        if (metric != null)
                        {
                           // Each object's Domain is set to its key for the tag and host lookups
                           // and is left set afterwards.
                           metric.Domain = urlCompact;
                           tagType = TagUtility.GetTagTypeFromTagMetric(metric.GetFinalMetric());
                           isItemError = SyntheticNodeWaterfallMetric.IsErrorNonCancelledAny(metric);

                           tagFailureData.IncrementItemErrorCounters(tagType, isItemError);
                           if (isItemError)
                              hostFailureData.Update(metric);
                        }
                     }
                  }
               }
            }
         }

         // In transaction mode the counters run on to the next step. The last step, or a
         // non-transaction check, turns the accumulated counters into results.
         if (alertGroupItem.UseTransactionValue && this._nextStep != null)
            _nextStep.CheckAlertHostTagFailures(alertGroupItem, hostFailureData, tagFailureData);
         else
            tagFailureData.UpdateFromCounters();
      }

      public override int? GetAlertResponseTime(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
      {
         int? responseTime = null;
         // An explicit forceTransactionValue overrides the alert group's own transaction setting.
         bool isTransaction = (forceTransactionValue != null ? forceTransactionValue.GetValueOrDefault() : alertGroupItem.UseTransactionValue);

         if (this._isLogable)
         {
            // A non-logable step, or one whose page did not load fully, has no value of its own.
            if (this.PageMetric.IsLoadedFull)
            {
               // Every path, with or without a metric type, ends in the base calculation.
               if (alertGroupItem.MetricTypeId == null)
               {
                  responseTime = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
               }
               else
               {
                  AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
                  switch (metricType)
                  {
                     case AvailablePartitionTestReportMetricType.PageElementsLoadTimeMsec:
                     default:
                     {
                        responseTime = base.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
                        break;
                     }
                  }
               }
            }
         }

         // In transaction mode a step without a value makes the whole sum null. For example, step
         // values of 1200, null and 800 give null, not 2000.
         if (isTransaction && this._nextStep != null)
         {
            int? plusResponseTime = this._nextStep.GetAlertResponseTime(alertGroupItem, forceTransactionValue);
            if (plusResponseTime != null)
            {
               // A step without its own value takes the later steps' total, so only a missing
               // value on the last step leaves every earlier total null. Example: 1200, none and
               // 800 give 800 at the second step and 2000 at the first, while 1200, 800 and none
               // give null.
               if (responseTime != null)
                  responseTime = (responseTime + plusResponseTime);
               else
                  responseTime = plusResponseTime;
            }
            else
               responseTime = null;
         }

         return (responseTime);
      }

      protected override bool CheckAlertAddress(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex)
      {
         bool alerted = false;
         // page is required
         if (this.HasErrorPageTransaction)
            return false;

         bool isFirst = true;

         // Redirect checks the page metric alone. Uncached and Gzipped scan the unsorted metric
         // list, which starts with the page metric only for Uncached. Every other subtype leaves
         // alerted false.
         switch (alertGroupItem.AlertSubtypeId)
         {
            case (int)AvailableAlertSubtype.Redirect:
            {
               alerted = BaseSyntheticNodeTestResultsData.CheckAlertAddress(this.PageMetric, alertGroupItem, ref errorKey, ref errorValue);
               break;
            }
            case (int)AvailableAlertSubtype.Uncached:
            case (int)AvailableAlertSubtype.Gzipped:
            {
               IList<SyntheticNodeWaterfallMetric> listMetrics = GetListWaterfallMetrics(true, alertGroupItem.AlertSubtypeId == (int)AvailableAlertSubtype.Uncached, false);
               int itemCount = listMetrics.Count;

               // The scan stops at the first metric that alerts, and errorKey and errorValue come
               // from it.
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  alerted = BaseSyntheticNodeTestResultsData.CheckAlertAddress(listMetrics[itemIndex], alertGroupItem, ref errorKey, ref errorValue);
                  if (alerted)
                  {
                     // Only an uncached hit on the first request counts as a page-level failure.
                     // Every other hit counts as an object failure.
                     isFirst = (itemIndex == 0 && alertGroupItem.AlertSubtypeId == (int)AvailableAlertSubtype.Uncached);
                     break;
                  }
               }

               break;
            }
         }

         // With DoTreatAsPageFailure set, the alert is turned into a page error code and reported
         // as not alerted.
         if (alerted && alertGroupItem.DoTreatAsPageFailure)
         {
            alerted = false;
            // The page error code is written even though the method returns false, so later reads
            // of ErrorCode see it.
            PageMetric.ErrorCode = (isFirst ? Constants.ErrorCode_GeneralServerErrorsPageContentFailure : Constants.ErrorCode_GeneralServerErrorsObjectContentFailure);
         }

         return alerted;
      }

      protected override bool CheckAlertHttpHeader(FeederAlertGroupItem alertGroupItem)
      {
         // A non-logable step never alerts here. In transaction mode the check moves to later
         // steps until one alerts.
         bool alerted = this._isLogable && base.CheckAlertHttpHeader(alertGroupItem);

         if (alertGroupItem.UseTransactionValue && !alerted && this._nextStep != null)
            alerted = _nextStep.CheckAlertHttpHeader(alertGroupItem);

         return alerted;
      }

      protected override bool CheckAlertPageFailure(FeederAlertGroupItem alertGroupItem, ref ushort errorCode, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName)
      {
         // The base check runs first. transactionStepName is filled only when this step's alert
         // stands.
         bool alerted = base.CheckAlertPageFailure(alertGroupItem, ref errorCode, ref errorValue, ref transactionStepIndex, ref transactionStepName);
         if (alerted)
         {
            // A cancelled error is not alerted when objects or a later step exist, and a
            // connection error is not alerted when a later step exists. Both are still examined
            // further down the chain.
            if ((SyntheticNodeWaterfallMetric.IsErrorCancelled(errorCode) && (this.HasWaterfallData || this._nextStep != null)) ||
                (SyntheticNodeWaterfallMetric.IsErrorConnection(errorCode) && this._nextStep != null))
               alerted = false;
            else
               transactionStepName = this._stepName;
         }

         if (alertGroupItem.UseTransactionValue && !alerted && this._nextStep != null)
         {
            // The step index is raised before descending so that the index reported names the step
            // that actually failed.
            ++transactionStepIndex;
            alerted = _nextStep.CheckAlertPageFailure(alertGroupItem, ref errorCode, ref errorValue, ref transactionStepIndex, ref transactionStepName);
         }

         return alerted;
      }

      public bool HasObjectLoadErrorsCheck(bool ignoreSystemErrors)
      {
         // True when at least one non-cancelled object error exists, with system errors optionally
         // left out.
         return (0 < GetObjectErrorCount(ignoreSystemErrors));
      }

      public override bool IsAvailablePageCheck(bool ignoreSystemError)
      {
         bool ret = true;
         // A code of 0 or below counts as available.
         int errorCode = this.ErrorCode;
         // Any positive error code makes the page unavailable unless it loaded and none of the
         // listed failure kinds apply. A response failure is tolerated only on non-final steps.
         if (0 < errorCode)
         {
            ret = this.HasLoaded &&
                  ((this._nextStep != null) || !this.HasResponseFailure) &&
                  !this.HasSslFailure &&
                  (ignoreSystemError || !this.HasObjectContentSystemFailure) &&
                  (!this.HasTransactionFailure && !this.HasTimeoutFailure && !this.HasPageContentFailure) &&
                  !SyntheticNodeWaterfallMetric.IsErrorOther((ushort)errorCode);
         }

         return ret;
      }

      public override bool IsAvailablePageTransactionCheck(bool ignoreSystemError)
      {
         // Every step from here on must be available; the walk stops at the first one that is not.
         bool ret = this.IsAvailablePageCheck(ignoreSystemError);
         if (ret && this._nextStep != null)
            ret = this._nextStep.IsAvailablePageTransactionCheck(ignoreSystemError);

         return (ret);
      }

      public override bool HasErrorTransactionCheck(bool ignoreSystemError)
      {
         // True when this or any later step has an error, with the same system-error choice passed
         // down.
         bool ret = this.HasErrorCheck(ignoreSystemError);
         if (!ret && this._nextStep != null)
            ret = this._nextStep.HasErrorTransactionCheck(ignoreSystemError);

         return ret;
      }

      public override bool HasLoadedCheck(bool ignoreSystemError)
      {
         // A step followed by a next step always counts as loaded. A step with object data counts
         // as loaded unless it has DNS or connection failures.
         bool hasLoaded = base.HasLoadedCheck(ignoreSystemError) || this._nextStep != null;

         if (!hasLoaded && this.HasWaterfallData)
         {
            // With objects present, a step without an error code counts as loaded, and one with a
            // code counts as loaded unless DNS or connection failed.
            if (ErrorCode == Constants.ErrorCode_None)
               hasLoaded = true;
            else if (!HasDnsFailure && !HasConnectionFailure)
               hasLoaded = true;
         }

         return (hasLoaded);
      }

      public override double? GetAlertScore(FeederAlertGroupItem alertGroupItem, bool? forceTransactionValue)
      {
         double? score = null;
         // An explicit forceTransactionValue overrides the alert group's own transaction setting.
         bool isTransaction = (forceTransactionValue != null ? forceTransactionValue.GetValueOrDefault() : alertGroupItem.UseTransactionValue);

         // Scores are null whenever the page has an error, in transaction mode if any step does.
         if (isTransaction ? this.HasErrorPageTransaction : this.HasErrorPage)
            return null;

         // Without a metric type, and for any metric type other than the three below, the score
         // stays null.
         if (alertGroupItem.MetricTypeId != null)
         {
            AvailablePartitionTestReportMetricType metricType = (AvailablePartitionTestReportMetricType)alertGroupItem.MetricTypeId.Value;
            switch (metricType)
            {
               case AvailablePartitionTestReportMetricType.PageSpeedScore:
               {
                  byte? pageSpeedScore = isTransaction ? this.PageSpeedScoreTransaction : this.PageSpeedScore;
                  if (pageSpeedScore != null)
                     score = (double)pageSpeedScore.Value;
                  break;
               }

               case AvailablePartitionTestReportMetricType.CumulativeLayoutShift:
               {
                  // Layout shift and speed index exist only on the derived
                  // SyntheticNodeTestResultsData type, so this base type gives null for them.
                  SyntheticNodeTestResultsData testResultData = this as SyntheticNodeTestResultsData;
                  if (testResultData != null)
                  {
                     float? cumulativeLayoutShift = isTransaction ? testResultData.CumulativeLayoutShiftTransaction : testResultData.CumulativeLayoutShift;
                     if (cumulativeLayoutShift != null)
                        score = (double)cumulativeLayoutShift.Value;
                  }

                  break;
               }

               case AvailablePartitionTestReportMetricType.SpeedIndex:
               {
                  SyntheticNodeTestResultsData testResultData = this as SyntheticNodeTestResultsData;
                  if (testResultData != null)
                  {
                     ushort? speedIndex = isTransaction ? testResultData.SpeedIndexTransaction : testResultData.SpeedIndex;
                     if (speedIndex != null)
                        score = (double)speedIndex.Value;
                  }

                  break;
               }
            }
         }

         return score;
      }

      public override BaseSyntheticNodeRawData CreateRawData()
      {
         // Raw data for this class is a SyntheticNodeEmulatedRawData.
         return new SyntheticNodeEmulatedRawData();
      }

      public override string GetStepDetailsInfo()
      {
         // A null ByteLengthTotalPage is formatted as an empty value after "total-bytes=".
         StringBuilder sb = new StringBuilder();
         // The time is rounded to milliseconds in seconds, e.g. 12345 ms gives "total-sec=12.345".
         sb.AppendFormat(CultureInfo.InvariantCulture, "Step-Details:  total-sec={0:f3}, domains={1}, urls={2}, total-bytes={3}", Math.Round((double)(this.TotalTimeMSec / 1000.0), 3), GetDomainCount(), GetUrlCount(),
                         this.ByteLengthTotalPage);

         // Optional parts are appended only when positive, so a clean step shows only the first
         // four values.
         int urlErrorCount = GetUrlErrorCount();
         if (urlErrorCount > 0)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", url-errors={0}", urlErrorCount);

         int alertCount = this.CountTriggeredAlertGroupItems;
         if (alertCount > 0)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", alerts={0}", alertCount);

         int wireTimeMSec = this.WireTimeMSec;
         if (wireTimeMSec > 0)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", wire-sec={0:f3}", Math.Round((double)(wireTimeMSec / 1000.0), 3));

         int clientTimeMSec = ClientTimeMSec;
         if (clientTimeMSec > 0)
            sb.AppendFormat(CultureInfo.InvariantCulture, ", client-sec={0:f3}", Math.Round((double)(clientTimeMSec / 1000.0), 3));

         if (base.DidInsightTimeout)
            sb.Append(", insight_timeout");

         sb.Append("\r\n");

         return sb.ToString();
      }

      public override void GetWaterfallMetrics(List<SyntheticNodeWaterfallMetric> listMetrics, bool includeRoot)
      {
         // Fills the caller's list with the object metrics, Domain set on each, and puts the page
         // metric first when includeRoot is set.
         GetListWaterfallMetrics(listMetrics, true, includeRoot);
      }

      public override void ValidateVersion()
      {
         base.ValidateVersion();
         // The version check covers this step, its domain dictionary, each optional member that is
         // present and, recursively, every later step.
         BinaryFileUtility.ValidateVersion(this, "VersionSNE", this.VersionSNE, CurrentVersionValueSNE);
         BinaryFileUtility.ValidateDictionaryVersion<UrlCompact, TestWaterfall>(this._dictionaryDomainWaterfalls);
         if (this._nextStep != null)
            this._nextStep.ValidateVersion();
         if (this._pageSpeed != null)
            this._pageSpeed.ValidateVersion();
         if (this._pingDataDebugOnErrorFirstChild != null)
            this._pingDataDebugOnErrorFirstChild.ValidateVersion();
         if (this._requestStatsData != null)
            this._requestStatsData.ValidateVersion();
      }

      public override void SetToLatestVersion()
      {
         base.SetToLatestVersion();

         // Assigned through the validating VersionSNE setter.
         this.VersionSNE = CurrentVersionValueSNE;

         if (this._dictionaryDomainWaterfalls != null)
         {
            foreach (TestWaterfall testWaterfall in this._dictionaryDomainWaterfalls.Values)
            {
               if (testWaterfall.ListWaterfallItems != null)
               {
                  foreach (TestWaterfallItem item in testWaterfall.ListWaterfallItems)
                  {
                     // Object metrics are brought up to date one by one; the page metric is left
                     // to the base call.
                     SyntheticNodeWaterfallMetric waterfallMetric = item.WaterfallMetric as SyntheticNodeWaterfallMetric;
                     if (waterfallMetric != null)
                        waterfallMetric.SetToLatestVersion();
                  }
               }
            }
         }

         // Later steps are brought up to date whether or not this step has a domain dictionary.
         if (this._nextStep != null)
            this._nextStep.SetToLatestVersion();
      }

      #endregion

      #region protected methods

      protected virtual SyntheticNodeEmulatedTestResultsData CreateNextStep()
      {
         // ReadNextStep and Randomize call this, so an override decides the type of every later
         // step they build.
         return new SyntheticNodeEmulatedTestResultsData();
      }

      protected void ReadNextStep(System.IO.BinaryReader reader)
      {
         // The flag comes first. A true flag means a full step record follows, which the new
         // step's own Read consumes.
         bool hasNextStep = reader.ReadBoolean();

         if (hasNextStep)
         {
            // Guards against unbounded recursion from a corrupt or hostile stream by allowing at
            // most 64 steps in the chain.
            if (this.FirstStep.CountTransactionSteps >= 64)
               throw new StackOverflowException("Too many transaction steps");

            SyntheticNodeEmulatedTestResultsData nextStep = CreateNextStep();
            // The step is linked before it is read, so its own nested ReadNextStep sees the full
            // chain length through FirstStep.
            this.NextStep = nextStep;
            nextStep.Read(reader);
         }
         else
            this.NextStep = (null);
      }

      protected override void GetMonitorContent(HtmlWriter writer)
      {
         // Nested objects are rendered with MonitorFormat.None.
         MonitorFormat monitorFormat = MonitorFormat.None;

         base.GetMonitorContent(writer);

         if (0 < this._emulatedPlusUserAgentTypeId)
            writer.TableKeyValueRecord("Emulated-Plus-User-Agent-Type", (AvailableUserAgentType)this._emulatedPlusUserAgentTypeId);
         if (this._stepName != null)
            writer.TableKeyValueRecord("Step-Name", this._stepName);

         // Opens the domain-waterfalls row. The matching TrEnd is the last call in this method,
         // after the optional records below.
         writer.Tr().Td("Domain-Waterfalls").Td();
         short countDomains = this.CountDomains;
         if (0 < countDomains)
         {
            short index = 0;

            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               UrlCompact domainUrl = kvp.Key;
               TestWaterfall testWaterfall = kvp.Value;

               // The header row is written once, before the first domain, using that domain's
               // waterfall.
               if (index == 0)
                  writer.Table().Tr().Th("Domain", "left").Append(testWaterfall.GetMonitorHeader(monitorFormat));

               writer.Tr().Td(domainUrl.FullUrl).Append(testWaterfall.GetMonitorContent(monitorFormat));
               // The footer is appended only after the last domain's row.
               if (((countDomains - 1) == index++))
                  writer.Append(testWaterfall.GetMonitorFooter(monitorFormat));
            }
         }
         else
            writer.Append("&nbsp;");
         writer.TdEnd();

         if (this._pingDataDebugOnErrorFirstChild != null)
            writer.TableKeyValueRecord("Ping-Debug-on-Error-First-Child", MonitorQuerySingleton.GetMonitorHeaderContentFooter<PingData>(monitorFormat, this._pingDataDebugOnErrorFirstChild));

         writer.TableKeyValueRecord("Is-Logable?", this._isLogable);

         if (this._nextStep != null)
            writer.TableKeyValueRecord("Next-Step", this._nextStep.GetMonitorContent(monitorFormat));

         if (this._pageSpeed != null)
            writer.TableKeyValueRecord("Page-Speed", MonitorQuerySingleton.GetMonitorHeaderContentFooter<PageSpeedOutput>(monitorFormat, this._pageSpeed));

         if (this._requestStatsData != null)
            writer.TableKeyValueRecord("Request-Stats", MonitorQuerySingleton.GetMonitorHeaderContentFooter<HttpRequestStatsData>(monitorFormat, this._requestStatsData));

         // This step's own command failure is shown first; otherwise the chain-wide value, which
         // may come from a later step or from the override.
         if (!string.IsNullOrEmpty(this._transactionCommandFailure))
            writer.TableKeyValueRecord("Transaction-Command-Failure", this._transactionCommandFailure);
         else if (!string.IsNullOrEmpty(this.TransactionCommandFailureAny))
            writer.TableKeyValueRecord("Transaction-Command-Failure-Any", this.TransactionCommandFailureAny);

         // countDomains is reused here to hold the number of verify failures.
         countDomains = this.CountTransactionVerifyFailures;
         if (0 < countDomains)
         {
            writer.Tr().Td("Transaction-Verify-Failures").Td();
            for (short index = 0; index < countDomains; ++index)
            {
               if (0 < index)
                  writer.Br();
               writer.Append(this._listTransactionVerifyFailures[index]);
            }
            writer.TdEnd().TrEnd();
         }

         writer.TrEnd();
      }

      /// <summary>
      /// A page error counts unless system errors are ignored and the step has an object-content
      /// system failure.
      /// </summary>
      protected virtual bool HasErrorCheck(bool ignoreSystemError)
      {
         // Object load errors are always counted with system errors ignored, whatever
         // ignoreSystemError is.
         return ((this.HasErrorPage && (!ignoreSystemError || !this.HasObjectContentSystemFailure)) || this.HasObjectLoadErrorsCheck(true));
      }

      #endregion

      #region src/CoSyntheticTestResults.cpp-like methods

      /// <summary>
      /// Builds this step's flat waterfall once and caches it, so later calls return the cached
      /// object until ClearWaterfall is called. Waterfall indexes continue from the previous step's
      /// running total, so the numbering is unique across the transaction.
      /// </summary>
      public override TestWaterfall ConvertToTestWaterfall()
      {
         if (this._testWaterfall != null)
            return (this._testWaterfall);

         TestWaterfall testWaterfall = new TestWaterfall();

         // The first step numbers from 0, and a later step continues from its predecessor's
         // TotalWaterfallIndex. The predecessor must therefore be converted first for the
         // numbering to be continuous.
         if (this._prevStep == null)
            this._totalWaterfallIndex = 0;
         else
            this._totalWaterfallIndex = this._prevStep.TotalWaterfallIndex;

         if (this._dictionaryDomainWaterfalls != null)
         {
            List<TestWaterfallItem> listItems = null;
            UrlCompact urlCompact = null;
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               urlCompact = kvp.Key;
               TestWaterfall domainTestWaterfall = kvp.Value;
               listItems = domainTestWaterfall.ListWaterfallItems;
               if (listItems != null)
               {
                  foreach (TestWaterfallItem item in listItems)
                  {
                     SyntheticNodeWaterfallMetric waterfallMetric = item.WaterfallMetric as SyntheticNodeWaterfallMetric;
                     if (waterfallMetric != null)
                     {
                        // Each metric keeps its domain key so that the flattened list can still
                        // show its full URL.
                        waterfallMetric.Domain = urlCompact;
                        // The same item objects are added, so the flat waterfall and the domain
                        // waterfalls share them.
                        testWaterfall.Add(item);
                     }
                  }
               }
            }
         }

         // Stats are rebuilt from scratch on every conversion that is not served from the cache.
         if (this._requestStatsData == null)
            this._requestStatsData = new HttpRequestStatsData();
         else
            this._requestStatsData.Clear();

         SyntheticNodeWaterfallMetric metric = this.PageMetric;
         // The page metric takes the next index before the objects do. Objects are numbered after
         // sorting, so the indexes follow sorted order.
         metric.ApplyWaterfallIndex(ref this._totalWaterfallIndex);
         this._requestStatsData.Apply(metric);

         int countMetrics = testWaterfall.Count;
         if (0 < countMetrics)
         {
            // Only the objects are sorted; the page item is inserted afterwards.
            if (1 < countMetrics)
               testWaterfall.Sort();

            List<TestWaterfallItem> listItems = testWaterfall.ListWaterfallItems;
            for (int loop = 0; loop < countMetrics; ++loop)
            {
               TestWaterfallItem item = listItems[loop];
               metric = item.WaterfallMetric as SyntheticNodeWaterfallMetric;
               if (metric != null)
               {
                  metric.ApplyWaterfallIndex(ref this._totalWaterfallIndex);
                  this._requestStatsData.Apply(metric);
               }
            }
         }

         // Request stats left empty are stored as null, not as an empty object.
         if (this._requestStatsData.IsEmpty)
            this._requestStatsData = null;

         // The page metric is put at position 0 after sorting, so it always comes first whatever
         // its timing.
         testWaterfall.Insert(0, new TestWaterfallItem(this.PageMetric));

         // The result is cached until ClearWaterfall or Clear drops it.
         this._testWaterfall = testWaterfall;
         return testWaterfall;
      }

      #endregion

      #region FastCounters methods

      public int GetDomainCount()
      {
         UrlCompact page = this.PageMetric.UrlCompactObject;
         UrlCompact dictionaryKey;
         // page is dereferenced here, so the later null check never affects the result.
         int countDomains = (0 < page.FullUrl.Length ? 1 : 0);

         if (this.HasWaterfallData)
         {
            // Each domain waterfall adds one on top of the page's own domain.
            countDomains = countDomains + this._dictionaryDomainWaterfalls.Count;

            if (page != null)
            {
               // The page's own scheme and authority is counted once even when it also appears as
               // a waterfall domain. Example: page plus three domains, one of them the page's,
               // gives 3.
               dictionaryKey = new UrlCompact(page.SchemeAuthority);
               if (this._dictionaryDomainWaterfalls.ContainsKey(dictionaryKey))
                  --countDomains;
            }
         }

         return (countDomains);
      }

      public int GetDomainCountTransaction()
      {
         // Per-step domain counts are summed, so a domain used in several steps counts in each of
         // them.
         int ret = this.GetDomainCount();
         if (this._nextStep != null)
            ret += this._nextStep.GetDomainCountTransaction();

         return ret;
      }

      public int GetUrlCount()
      {
         // The variable counts URLs and not bytes: 1 for a named page plus every item in every
         // domain.
         int byteLength = (0 < this.PageMetric.Name.Length ? 1 : 0);

         if (this.HasWaterfallData)
         {
            // Each domain adds the number of items in its waterfall.
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
               byteLength = byteLength + kvp.Value.Count;
         }

         return (byteLength);
      }

      public int GetUrlCountTransaction()
      {
         // Per-step URL counts are summed over every step from here on, logable or not.
         int ret = this.GetUrlCount();
         if (this._nextStep != null)
            ret += this._nextStep.GetUrlCountTransaction();

         return (ret);
      }

      public List<int> GetObjectErrorList()
      {
         // Collects the ErrorCodeAny of each object metric with a non-cancelled error, in
         // dictionary order, with the page metric left out; no Domain is attached for the check.
         List<int> ret = new List<int>();

         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric waterfallMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                  if (waterfallMetric != null && SyntheticNodeWaterfallMetric.IsErrorNonCancelledAny(waterfallMetric))
                     ret.Add(waterfallMetric.ErrorCodeAny);
               }
            }
         }

         return (ret);
      }

      public int GetTotalBlockedTime()
      {
         // Raw BlockedTimeMSec of the top-level object metrics, cached ones included and the page
         // metric left out.
         int total = 0;

         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric waterfallMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                  if (waterfallMetric != null)
                     total = total + waterfallMetric.BlockedTimeMSec;
               }
            }
         }

         return (total);
      }

      public override void GetWorstPerformingObject(FeederAlertGroupItem alertGroupItem, ref string errorKey, ref string errorValue, ref byte transactionStepIndex, ref string transactionStepName, ref IPAddress errorAddress, ref List<SyntheticNodeTriggeredAlertBottleneckData> listBottleneckData)
      {
         SyntheticNodeWaterfallMetric worstPerformingMetric = null;
         UrlCompact worstPerformingUrlCompact = null;
         IList<TestWaterfallItem> waterfallItems;
         SyntheticNodeWaterfallMetric performanceMetric;
         int loadTimeMSecNormalized;
         // Starting at -1 lets a request with a load time of 0 still be picked as the worst.
         int worstPerformingLoadTimeMSecNormalized = -1;
         SyntheticNodeEmulatedTestResultsData worstPerformingTestResultsData = this;
         SyntheticNodeEmulatedTestResultsData worstPerfomingNextStep = null;
         // stepIndex starts at the caller's transactionStepIndex and grows with each step visited.
         // transactionStepIndex itself is overwritten only when a slower request is found.
         byte stepIndex = transactionStepIndex;
         IPAddress worstPerformingAddress = null;

         // worst step
         while (true)
         {
            // Non-logable steps are skipped but do not stop the walk.
            if (worstPerformingTestResultsData._isLogable)
            {
               // worst item (url, request)
               performanceMetric = worstPerformingTestResultsData.PageMetric;
               // The page metric and every hop of its redirect chain are candidates, cached or
               // not.
               while (performanceMetric != null)
               {
                  loadTimeMSecNormalized = performanceMetric.LoadTimeMSecNormalized;

                  // The strict comparison keeps the earliest request on ties: page before objects,
                  // and earlier steps before later ones.
                  if (loadTimeMSecNormalized > worstPerformingLoadTimeMSecNormalized)
                  {
                     worstPerformingMetric = performanceMetric;
                     worstPerformingUrlCompact = (performanceMetric.UrlCompactObject);
                     worstPerformingLoadTimeMSecNormalized = loadTimeMSecNormalized;
                     transactionStepIndex = stepIndex;
                     worstPerfomingNextStep = worstPerformingTestResultsData;
                     worstPerformingAddress = performanceMetric.Address;
                  }

                  performanceMetric = performanceMetric.MetricRedirect;
               }

               if (worstPerformingTestResultsData.HasWaterfallData)
               {
                  foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in worstPerformingTestResultsData._dictionaryDomainWaterfalls)
                  {
                     UrlCompact domainUrlCompact = kvp.Key;
                     waterfallItems = kvp.Value.ListWaterfallItems;
                     int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
                     for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
                     {
                        performanceMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;

                        // Cached objects are skipped entirely, including their redirects. The page
                        // metric is never skipped.
                        if (performanceMetric.IsCached)
                           continue;

                        do
                        {
                           loadTimeMSecNormalized = performanceMetric.LoadTimeMSecNormalized;

                           if (loadTimeMSecNormalized > worstPerformingLoadTimeMSecNormalized)
                           {
                              worstPerformingMetric = performanceMetric;
                              // A top-level object is reported under its domain key and a redirect
                              // hop under its own URL.
                              worstPerformingUrlCompact = ((performanceMetric.RedirectLevel == 0) ? domainUrlCompact : performanceMetric.UrlCompactObject);
                              worstPerformingLoadTimeMSecNormalized = loadTimeMSecNormalized;
                              transactionStepIndex = stepIndex;
                              worstPerfomingNextStep = worstPerformingTestResultsData;
                              worstPerformingAddress = performanceMetric.Address;
                           }

                           performanceMetric = performanceMetric.MetricRedirect;
                        } while (performanceMetric != null);
                     }
                  }
               }
            }

            // Only transaction-mode alerts go on to the later steps, and stepIndex follows along.
            if (!alertGroupItem.UseTransactionValue || worstPerformingTestResultsData._nextStep == null)
               break;
            else
            {
               worstPerformingTestResultsData = worstPerformingTestResultsData._nextStep;
               ++stepIndex;
            }
         }

         // The outputs are left untouched when no candidate was found.
         if (worstPerformingMetric != null)
         {
            errorKey = GetWaterfallMetricUrl(worstPerformingUrlCompact, worstPerformingMetric, WorstPerformanceObjectUrlLength);
            // The load time is reported in seconds with three decimals, e.g. 2500 gives "2.500".
            errorValue = Math.Round((double)(worstPerformingLoadTimeMSecNormalized / 1000.0), 3).ToString("f3", CultureInfo.InvariantCulture);
            errorAddress = worstPerformingAddress;

            if (worstPerfomingNextStep != null)
            {
               transactionStepName = worstPerfomingNextStep._stepName;

               // Host collections are built on demand with domains kept, so the top three
               // bottlenecks can be reported.
               if (worstPerfomingNextStep.CountHostCollections == 0)
                  worstPerfomingNextStep.PopulateHostCollections(false);

               // Up to three bottlenecks are requested from the host collections.
               if (0 < worstPerfomingNextStep.CountHostCollections)
                  listBottleneckData = worstPerfomingNextStep.HostCollectionDictionary.GetTopBottlenecks(3);
            }
         }
      }

      #endregion

      #region public methods

      public IList<SyntheticNodeWaterfallMetric> GetListWaterfallMetrics()
      {
         // Object metrics only, with Domain untouched and no sorting.
         return GetListWaterfallMetrics(false, false, false);
      }

      public IList<SyntheticNodeWaterfallMetric> GetListWaterfallMetrics(bool setDomainToMetric)
      {
         return GetListWaterfallMetrics(setDomainToMetric, false, false);
      }

      public IList<SyntheticNodeWaterfallMetric> GetListWaterfallMetrics(bool setDomainToMetric, bool includeRoot, bool sortMetrics = false)
      {
         List<SyntheticNodeWaterfallMetric> listMetrics = new List<SyntheticNodeWaterfallMetric>();
         GetListWaterfallMetrics(listMetrics, setDomainToMetric, includeRoot);
         // Sorting uses the metrics' own comparison and runs only for two or more entries.
         if (sortMetrics && 1 < listMetrics.Count)
            listMetrics.Sort();
         return listMetrics;
      }

      /// <summary>
      /// Gathers every top-level waterfall metric, with the page metric first when includeRoot is
      /// set. Redirect hops are not added as separate entries.
      /// </summary>
      private void GetListWaterfallMetrics(IList<SyntheticNodeWaterfallMetric> listMetrics, bool setDomainToMetric, bool includeRoot)
      {
         if (includeRoot)
            listMetrics.Add(this.PageMetric);
         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               TestWaterfall testWaterfall = kvp.Value;
               IList<TestWaterfallItem> listTestWaterfallItems = testWaterfall.ListWaterfallItems;
               if (listTestWaterfallItems != null)
               {
                  foreach (TestWaterfallItem item in listTestWaterfallItems)
                  {
                     SyntheticNodeWaterfallMetric waterfallMetric = item.BaseWaterfallMetric as SyntheticNodeWaterfallMetric;
                     if (waterfallMetric != null)
                     {
                        if (setDomainToMetric)
                           waterfallMetric.Domain = kvp.Key;
                        listMetrics.Add(waterfallMetric);
                     }
                  }
               }
            }
         }
      }

      public long GetByteLengthTotalPageFromObjectsOnly(long ret)
      {
         // Adds each uncached object's GetTotalBytes to the starting value ret and then clamps.
         // Example: ret 5000 with uncached objects of 2000 and 3000 bytes plus a cached one gives
         // 10000.
         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric waterfallMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                  if (waterfallMetric != null && !waterfallMetric.IsCached)
                     ret += waterfallMetric.GetTotalBytes();
               }
            }
         }

         // Totals are clamped to int.MaxValue. A negative total from overflow is clamped in the
         // same way.
         if (0 > ret || ret > int.MaxValue)
            ret = int.MaxValue;

         return ret;
      }

      public long GetByteLengthTotalContentFromObjectsOnly(long ret)
      {
         // Same as the page variant, but adds GetContentBytes and uses the same clamp.
         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric waterfallMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                  if (waterfallMetric != null && !waterfallMetric.IsCached)
                     ret += waterfallMetric.GetContentBytes();
               }
            }
         }

         if (0 > ret || ret > int.MaxValue)
            ret = int.MaxValue;

         return ret;
      }

      public void PopulateWaterfallIndexDictionary(IDictionary<ushort, SyntheticNodeWaterfallMetric> dictionaryWaterfallIndexes, bool doEachStep)
      {
         // Registers the page metric, then each object with its Domain set to its key and left
         // set. With doEachStep, every later step adds to the same dictionary.
         this.PageMetric.PopulateWaterfallIndexDictionary(dictionaryWaterfallIndexes);

         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               UrlCompact domainUrl = kvp.Key;
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric waterfallMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                  if (waterfallMetric != null)
                  {
                     waterfallMetric.Domain = (domainUrl);
                     waterfallMetric.PopulateWaterfallIndexDictionary(dictionaryWaterfallIndexes);
                  }
               }
            }
         }

         if (doEachStep && this._nextStep != null)
            this._nextStep.PopulateWaterfallIndexDictionary(dictionaryWaterfallIndexes, true);
      }

      public override int CountRequestTypes(AvailableAlertSubtype alertSubType)
      {
         // Base count plus each object metric that matches the alert subtype.
         int countRequestType = base.CountRequestTypes(alertSubType);
         if (this._dictionaryDomainWaterfalls != null)
         {
            IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
            int count = listWaterfallMetrics.Count;
            for (int loop = 0; loop < count; ++loop)
            {
               if (listWaterfallMetrics[loop].IsRequestTypeMatch(alertSubType))
                  ++countRequestType;
            }
         }

         return (countRequestType);
      }

      public override int CountRequestTypes(AvailablePartitionTestReportMetricType metricType)
      {
         // Same count for a report metric type.
         int countRequestType = base.CountRequestTypes(metricType);
         if (this._dictionaryDomainWaterfalls != null)
         {
            IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
            int count = listWaterfallMetrics.Count;
            for (int loop = 0; loop < count; ++loop)
            {
               if (listWaterfallMetrics[loop].IsRequestTypeMatch(metricType))
                  ++countRequestType;
            }
         }

         return (countRequestType);
      }

      public override int CountRequestTypesTransaction(AvailableAlertSubtype alertSubType)
      {
         int count = 0;

         // Counts across the logable steps from here on.
         for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step.NextStep)
         {
            if (step._isLogable)
               count = (count + step.CountRequestTypes(alertSubType));
         }

         return count;
      }

      public override int CountRequestTypesTransaction(AvailablePartitionTestReportMetricType metricType)
      {
         int count = 0;

         // Counts across the logable steps from here on.
         for (SyntheticNodeEmulatedTestResultsData step = this; step != null; step = step.NextStep)
         {
            if (step._isLogable)
               count = (count + step.CountRequestTypes(metricType));
         }

         return count;
      }

      /// <summary>
      /// Connections are counted as distinct connection indexes in one shared dictionary, so a
      /// connection reused by later steps is counted once.
      /// </summary>
      private int GetCountConnections(bool checkEachStep, Dictionary<short, bool> dictionaryConnectionIndexes)
      {
         // A caller-supplied dictionary lets the steps share one set of indexes; the top call
         // passes null and gets a new one.
         if (dictionaryConnectionIndexes == null)
            dictionaryConnectionIndexes = new Dictionary<short, bool>();

         if (this._isLogable)
         {
            // A non-logable step registers nothing but, in chain mode, still passes the dictionary
            // on.
            this.PageMetric.PopulateConnectionIndexDictionary(dictionaryConnectionIndexes);

            IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics();
            int count = listWaterfallMetrics.Count;
            for (int loop = 0; loop < count; ++loop)
               listWaterfallMetrics[loop].PopulateConnectionIndexDictionary(dictionaryConnectionIndexes);
         }

         if (checkEachStep && this._nextStep != null)
            this._nextStep.GetCountConnections(true, dictionaryConnectionIndexes);

         // The count is read after the later steps have filled the shared dictionary.
         return dictionaryConnectionIndexes.Count;
      }

      public bool Add(SyntheticNodeWaterfallMetric metric, bool isEmulatedMonitorType, ref ushort errorCode)
      {
         // Wraps the metric in a new TestWaterfallItem and adds that item.
         return (this.Add(new TestWaterfallItem(metric), isEmulatedMonitorType, ref errorCode));
      }

      public bool Add(TestWaterfallItem item, bool isEmulatedMonitorType, ref ushort errorCode)
      {
         bool ok = true;
         string nameDestination, schemeAuthority;

         // A null item throws. An item whose metric is not a SyntheticNodeWaterfallMetric, or
         // whose full name is empty, is refused with false and no error code.
         if (item == null)
            throw new ArgumentNullException("item");

         ITestWaterfallMetric waterfallMetric = item.WaterfallMetric;
         SyntheticNodeWaterfallMetric metric = waterfallMetric as SyntheticNodeWaterfallMetric;
         if (metric == null)
            return (false);

         TestWaterfall domainWaterfall = null;
         string name = metric.NameFull;

         // emulated always has a HOST
         nameDestination = name;
         schemeAuthority = string.Empty;

         if (string.IsNullOrEmpty(name))
            return (false);

         // with emulated, first test this, if it fails, then it doesn't get added
         if ((!isEmulatedMonitorType || Uri.TryCreate(name, UriKind.Absolute, out _)))
         {
            // The dictionary is created on first use with an initial capacity of 31.
            if (this._dictionaryDomainWaterfalls == null)
               this._dictionaryDomainWaterfalls = new Dictionary<UrlCompact, TestWaterfall>(31);

            // < "http://".Length || schemeAuthority > "http://xxxx...xx.xx"
            int indexForwardSlash = (name.Length > 8 ? name.IndexOf('/', 8) : -1);
            // The search for a slash starts at index 8, past the scheme prefix. Example: a name
            // whose host ends at index 18 has its slash at 19, so the key is its first 19
            // characters and the stored name everything after that slash. A name with no slash
            // after the host is used whole as the key.
            if (0 < indexForwardSlash)
            {
               nameDestination = name.Substring(0, indexForwardSlash);
               schemeAuthority = name.Substring(indexForwardSlash + 1);
            }

            UrlCompact urlCompact = new UrlCompact(nameDestination);

            // A new domain is admitted only while fewer than MaxDomains exist; otherwise ok turns
            // false with error 50007.
            if (!this._dictionaryDomainWaterfalls.TryGetValue(urlCompact, out domainWaterfall))
            {
               if (MaxDomains > this._dictionaryDomainWaterfalls.Count)
               {
                  domainWaterfall = new TestWaterfall();
                  this._dictionaryDomainWaterfalls.Add(urlCompact, domainWaterfall);
               }
               else
               {
                  ok = false;
                  errorCode = 50007;
               }
            }

            if (ok)
            {
               // if it's a HOST, then schemeAuthority will be empty, it's simpler this way
               waterfallMetric.Name = schemeAuthority;

               // A domain already holding SyntheticNodeUtility.MaxUrlsPerDomain items, or one
               // whose Add refuses the item, gives error 50008. The metric's name has already been
               // shortened by then.
               if (SyntheticNodeUtility.MaxUrlsPerDomain > domainWaterfall.Count)
               {
                  ok = domainWaterfall.Add(item);
                  if (!ok)
                     errorCode = 50008;
               }
               else
               {
                  ok = false;
                  errorCode = 50008;
               }
            }
         }

         // Only added metrics are linked back to this results object.
         if (ok)
            metric.ResultsDataObject = this;

         return ok;
      }

      /// <summary>
      /// Does nothing when the page metric's waterfall index is 0.
      /// </summary>
      public void AssignParentUrlToMetricsWithParentFromPreviousStep(IDictionary<ushort, SyntheticNodeWaterfallMetric> dictionaryWaterfallIndexes)
      {
         SyntheticNodeWaterfallMetric metric = this.PageMetric;
         ushort parentIndex = metric.WaterfallIndex;

         // apply the indexes, the key is based on the orig waterfall index
         //  so it could be different from the new waterfall index (as assigned by user)
         if (0 == parentIndex)
            return;

         // The page metric's own index is the parent index used for it and for every object metric
         // of this step.
         metric.AssignParentUrlToMetricWithParentFromPreviousStep(parentIndex, dictionaryWaterfallIndexes);

         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric metricWithParentMetric = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;

                  if (metricWithParentMetric != null)
                  {
                     // for each parentIndex, apply parentUrl to the target metric (as specified by the (1)st param of the map)
                     metricWithParentMetric.AssignParentUrlToMetricWithParentFromPreviousStep(parentIndex, dictionaryWaterfallIndexes);
                     // The domain is cleared afterwards so that the metric does not keep a
                     // reference to the key.
                     metricWithParentMetric.Domain = null;
                  }
               }
            }
         }
      }

      private void AssignParentMetrics(IDictionary<ushort, SyntheticNodeWaterfallMetric> dictionaryWaterfallIndexes)
      {
         SyntheticNodeWaterfallMetric metric = this.PageMetric;
         // Resolves parents for the page metric and then for each object, attaching each object's
         // domain key first and leaving it set.
         metric.AssignParentMetric(dictionaryWaterfallIndexes);

         if (this.HasWaterfallData)
         {
            foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
            {
               IList<TestWaterfallItem> waterfallItems = kvp.Value.ListWaterfallItems;
               int itemCount = (waterfallItems != null ? waterfallItems.Count : 0);
               for (int itemIndex = 0; itemIndex < itemCount; ++itemIndex)
               {
                  SyntheticNodeWaterfallMetric metricWithParentIndex = waterfallItems[itemIndex].WaterfallMetric as SyntheticNodeWaterfallMetric;
                  if (metricWithParentIndex != null)
                  {
                     metricWithParentIndex.Domain = kvp.Key;
                     metricWithParentIndex.AssignParentMetric(dictionaryWaterfallIndexes);
                  }
               }
            }
         }
      }

      /// <summary>
      ///   Populates a dictionary of content zones from waterfall data.  The key is the content zone ID (from the
      ///   configuration), the value is the metrics' end time, duration and total bytes used for aggregation computations.
      /// </summary>
      /// <param name="test"> The test object, needed for Country/City/State/ISP partitioning. </param>
      /// <returns> True if completed before timeout, false if timeout. </returns>
      public override bool PopulateContentZones(SyntheticNodeTest test)
      {
         FeederContentZoneJob contentZoneJob = FeederContentZoneJob.Instance;
         // A missing job instance gives a null list, which then counts as no zones.
         IList<FeederContentZone> listContentZones = (contentZoneJob != null ? contentZoneJob.List : null);

         return (this.PopulateContentZones(test.DivisionId, listContentZones, false, test));
      }

      /// <summary>
      ///   Populates a dictionary of content zones from waterfall data.  The key is the content zone ID (from the
      ///   configuration), the value is the metrics' end time, duration and total bytes used for aggregation computations.
      /// </summary>
      /// <param name="divisionId"> The division ID of the test.  Used for zones. </param>
      /// <param name="listContentZones"> List of content zones (typically from the job list). </param>
      /// <param name="ignoreTimeout"> Flag, if set, ignore 'isTimeout'. </param>
      /// <param name="test"> If included, check test (for self-proprietor data, etc - as it is not available with other techniques) </param>
      /// <returns> False if operation timed-out, true otherwise. </returns>
      public bool PopulateContentZones(int divisionId, IList<FeederContentZone> listContentZones, bool ignoreTimeout = false, SyntheticNodeTest test = null)
      {
         bool hasZones = listContentZones != null && 0 < listContentZones.Count;
         bool hasSelf = test != null && test.DoSelfVersusThirdPartyZones;

         // A step that is not logable, or has neither zones nor a self/third-party split, ends
         // with no zone dictionary and reports success.
         if (!this._isLogable || (!hasZones && !hasSelf))
         {
            this.ContentZoneDictionary = null;
            return (true);
         }

         // Zone timing is measured against the document-complete time, or the total time when that
         // is 0.
         int completionTimeMSec = this.DocumentCompleteOrTotalTimeMSec;

         IList<int> listNotYetDownloadedContentZoneIds = new List<int>();
         SyntheticNodeContentZoneDictionary contentZoneDictionary = new SyntheticNodeContentZoneDictionary();
         // The new dictionary is attached before it is filled.
         this.ContentZoneDictionary = contentZoneDictionary;

         // apply the indexes, the key is based on the orig waterfall index
         //  so it could be different from the new waterfall index (as assigned by user)
         // This involves aggregation of all steps, so get that first
         SyntheticNodeEmulatedTestResultsData testResultsData = this.FirstStep;
         SyntheticNodeEmulatedTestResultsData step = testResultsData;
         // Counts items from the first step up to and including this one, to size the index
         // dictionary below.
         int countMetrics = 0;
         while (step != null)
         {
            countMetrics += step.CountItems;
            if (step == this)
               break;

            step = step.NextStep;
         }

         step = testResultsData;
         // The dictionary is sized at about twice the metric count to leave room for redirect
         // entries without rehashing.
         Dictionary<ushort, SyntheticNodeWaterfallMetric> dictionaryWaterfallIndexes = new Dictionary<ushort, SyntheticNodeWaterfallMetric>(1 + (2 * countMetrics));
         while (step != null)
         {
            // Indexes and parent links are built for every step up to this one, so a metric whose
            // parent sits in an earlier step can find it.
            step.PopulateWaterfallIndexDictionary(dictionaryWaterfallIndexes, false);
            step.AssignParentMetrics(dictionaryWaterfallIndexes);

            if (step == this)
               break;

            step = step.NextStep;
         }

         SyntheticNodeWaterfallMetric pageMetric = this.PageMetric;

         // unlike other operations halted by regex timeouts, it appears that much more memory and time can be used for
         // certain expressions in certain cases.
         // Adding a StopWatch with a larger timeout does solve the problem, and will simply
         // abort the portion that takes too long, but still populates the object
         StopWatch watch = (ignoreTimeout ? null : SyntheticNodeUtility.CreateRegexStopWatchZoneHost());

         if (hasSelf)
            pageMetric.ApplySelfZoneToContentZoneDictionary(test, contentZoneDictionary, watch);

         if (hasZones)
            pageMetric.ApplyToContentZoneDictionary(listContentZones, listNotYetDownloadedContentZoneIds, contentZoneDictionary, divisionId, completionTimeMSec, watch);

         // Object metrics with their Domain set to their keys; the Domain is left set afterwards.
         IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics(true);
         countMetrics = listWaterfallMetrics.Count;
         for (int loop = 0; loop < countMetrics; ++loop)
         {
            if (hasSelf)
               listWaterfallMetrics[loop].ApplySelfZoneToContentZoneDictionary(test, contentZoneDictionary, watch);

            if (hasZones)
               listWaterfallMetrics[loop].ApplyToContentZoneDictionary(listContentZones, listNotYetDownloadedContentZoneIds, contentZoneDictionary, divisionId, completionTimeMSec, watch);
         }

         // The value is true when the run finished in time, despite its name. With ignoreTimeout,
         // watch is null and the result is always true.
         bool isTimeout = (watch == null || watch.IsRunning());

         // Results are finalized even after a timeout, so a partly filled dictionary still gets
         // its totals.
         contentZoneDictionary.FinalizeResults(completionTimeMSec);

         countMetrics = contentZoneDictionary.Count;
         // Zero zones, or only a single zone at key 0, count as no zone data. The dictionary and
         // every metric's zone ids are cleared in that case.
         if (0 == countMetrics || 1 == countMetrics && contentZoneDictionary[0] != null)
         {
            this.ContentZoneDictionary = null;
            pageMetric.ClearAssociatedContentZoneIds();

            countMetrics = listWaterfallMetrics.Count;
            for (int loop = 0; loop < countMetrics; ++loop)
               listWaterfallMetrics[loop].ClearAssociatedContentZoneIds();
         }

         return (isTimeout);
      }

      public override void PopulateTagTypes(bool clearDomains)
      {
         // Builds a fresh tag-type dictionary from the page and object metrics, logable or not,
         // and finalizes it against the document-complete or total time.
         int completionTimeMSec = this.DocumentCompleteOrTotalTimeMSec;

         SyntheticNodeTagTypeDictionary tagTypeDictionary = new SyntheticNodeTagTypeDictionary();
         this.TagTypeDictionary = tagTypeDictionary;

         SyntheticNodeWaterfallMetric pageMetric = this.PageMetric;
         pageMetric.ApplyToTagTypeDictionary(tagTypeDictionary);

         IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics(true);
         int countMetrics = listWaterfallMetrics.Count;
         for (int loop = 0; loop < countMetrics; ++loop)
         {
            SyntheticNodeWaterfallMetric waterfallMetric = listWaterfallMetrics[loop];
            waterfallMetric.ApplyToTagTypeDictionary(tagTypeDictionary);

            if (clearDomains)
               waterfallMetric.Domain = null;
         }

         tagTypeDictionary.FinalizeResults(completionTimeMSec);
      }

      public override bool PopulateHostCollections(bool clearDomains)
      {
         FeederHostCollectionBlacklistJob hostCollectionBlacklistJob = FeederHostCollectionBlacklistJob.Instance;
         // A missing job instance passes a null blacklist list.
         IList<FeederHostCollectionBlacklist> listHostCollectionBlacklists = (hostCollectionBlacklistJob != null ? hostCollectionBlacklistJob.List : null);
         return (this.PopulateHostCollections(clearDomains, listHostCollectionBlacklists));
      }

      /// <summary>
      ///   Populates a dictionary of host collections from waterfall data.  The key is the host collection ID (from the
      ///   configuration), the value is the metrics' end time.
      /// </summary>
      /// <param name="clearDomains">
      ///   Whether to set the waterfall Domain pointer to null on each WaterfallMetric. Typically True
      ///   for final-use cases. False if Test::ClearWaterfalls will be applied later
      /// </param>
      /// <param name="listHostCollectionBlacklists"> List of host collection blacklists (typically from the job list). </param>
      /// <returns> False if operation timed-out, true otherwise. </returns>
      public bool PopulateHostCollections(bool clearDomains, IList<FeederHostCollectionBlacklist> listHostCollectionBlacklists)
      {
         #region Logic

         // get each url's host
         // get host's collection(s) (via patterns)
         // organize amongst many a. hosts b. hosts/objecttags (for requestors)
         // organize hosts/objecttags (for internal dashboard only)

         #endregion

         if (!this._isLogable)
         {
            this.HostCollectionDictionary = null;
            return true;
         }

         int completionTimeMSec = this.DocumentCompleteOrTotalTimeMSec;

         SyntheticNodeHostCollectionDictionary hostCollectionDictionary = new SyntheticNodeHostCollectionDictionary();
         this.HostCollectionDictionary = hostCollectionDictionary;

         // Unlike PopulateContentZones, there is no option to run without a stopwatch.
         StopWatch watch = SyntheticNodeUtility.CreateRegexStopWatchZoneHost();

         SyntheticNodeWaterfallMetric pageMetric = this.PageMetric;
         pageMetric.ApplyToHostCollectionDictionary(listHostCollectionBlacklists, hostCollectionDictionary, completionTimeMSec, watch);

         IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics(true);
         int countUrls = listWaterfallMetrics.Count;
         for (int loop = 0; loop < countUrls; ++loop)
         {
            SyntheticNodeWaterfallMetric waterfallMetric = listWaterfallMetrics[loop];
            waterfallMetric.ApplyToHostCollectionDictionary(listHostCollectionBlacklists, hostCollectionDictionary, completionTimeMSec, watch);

            if (clearDomains)
               waterfallMetric.Domain = null;
         }

         // The value is true while the stopwatch still runs, which means the run did not time out.
         bool isTimeout = watch.IsRunning();

         int clientTimeMSec = 0;
         int wireTimeMSec = 0;
         // Client and wire times for this step come from the host collection totals and overwrite
         // the earlier values.
         hostCollectionDictionary.FinalizeResults(completionTimeMSec, ref wireTimeMSec, ref clientTimeMSec);
         // Both times are overwritten even when the finished dictionary turns out empty.
         this.ClientTimeMSec = clientTimeMSec;
         this.WireTimeMSec = wireTimeMSec;

         countUrls = hostCollectionDictionary.Count;
         // An empty result is stored as null.
         if (0 == countUrls)
            this.HostCollectionDictionary = null;

         return isTimeout;
      }

      public void SetRequestHeadersFlag(bool flag)
      {
         // The page metric is included, and the recursion covers every later step, logable or not.
         IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics(false, true);

         int countMetrics = listWaterfallMetrics.Count;
         for (int loop = 0; loop < countMetrics; ++loop)
         {
            SyntheticNodeWaterfallMetric metric = listWaterfallMetrics[loop];
            // The flag is also set on every redirect hop, not just the top-level metric.
            do
            {
               metric.HasRequestHeaders = flag;
               metric = metric.MetricRedirect;
            }

            while (metric != null);
         }

         if (this._nextStep != null)
            this._nextStep.SetRequestHeadersFlag(flag);
      }

      public void CalculateCriticalPath(ILogger log, int? transactionStepIndex)
      {
         // The page metric comes first in the list, followed by the object metrics in dictionary
         // order; the completion time is the document-complete or total time.
         IList<SyntheticNodeWaterfallMetric> listWaterfallMetrics = GetListWaterfallMetrics(false, true);
         CriticalPathUtility.Calculate(listWaterfallMetrics, log, transactionStepIndex, this.DocumentCompleteOrTotalTimeMSec);
      }

      public bool AddTransactionVerifyFailure(string failure, bool isFromJsonRead = false)
      {
         // A null or empty failure is refused with false.
         if (string.IsNullOrEmpty(failure))
            return false;

         // Entries are cut to 255 characters so that they fit the one-byte length used when
         // written.
         if (failure.Length > 255)
            failure = failure.Substring(0, 255);

         // The list is created even when the entry is then refused, leaving an empty list rather
         // than null.
         if (this._listTransactionVerifyFailures == null)
            this._listTransactionVerifyFailures = new List<string>();

         // At most 3 entries per step and, except when read from JSON, 5 per test across the
         // chain. A rejected entry returns false.
         bool ok = (this._listTransactionVerifyFailures.Count < MaxTransactionVerifyFailuresPerStep) && (isFromJsonRead || this.FirstStep.CountTransactionVerifyFailuresTransaction < MaxTransactionVerifyFailuresPerTest);

         // Example: with steps already holding 3 and 2 failures, the chain total is 5, so any
         // further failure is refused unless isFromJsonRead is set; a step already holding 3
         // refuses in every case.
         if (ok)
            this._listTransactionVerifyFailures.Add(failure);

         return ok;
      }

      public void ValidateWaterfallIndexes(SyntheticNodeTest test, ILogger log)
      {
         // The check always starts from the first step, whichever step it is called on.
         SyntheticNodeEmulatedTestResultsData firstStep = this.FirstStep;
         SyntheticNodeEmulatedTestResultsData step = firstStep;
         SyntheticNodeWaterfallMetric metric, metricRedirect;
         bool isError = false;
         byte stepIndex = 0;

         while (step != null)
         {
            metric = step.PageMetric;
            // Every step after the first needs a non-zero page index. After the page, the next
            // metric's index must be exactly one higher.
            isError = (metric.WaterfallIndex == 0 && 0 < stepIndex);

            if (!isError)
            {
               IList<SyntheticNodeWaterfallMetric> listMetrics = step.GetListWaterfallMetrics(false, true);
               // The page's successor in numbering is its first redirect hop or, without one, the
               // first object in the unsorted list, since the list puts the page at position 0.
               metricRedirect = (metric.MetricRedirect != null ? metric.MetricRedirect :
                                    (1 < listMetrics.Count ? listMetrics[1] : null));

               isError = (metricRedirect != null && !(metric.WaterfallIndex == (metricRedirect.WaterfallIndex - 1)));
            }

            if (isError)
               break;

            step = step.NextStep;
            ++stepIndex;
         }

         if (isError)
         {
            // A message is logged only when the mismatch is at the third step or later, naming the
            // step counted from 1.
            if (log != null && 1 < stepIndex && test != null && log != null)
               log.From().Info("test_id={0} (step={1})", test.TestKey, stepIndex + 1);

            // On any mismatch, every step's waterfall is rebuilt from the start, so numbering
            // resumes from the first step.
            step = firstStep;
            while (step != null)
            {
               // Rebuilt in chain order so that each step continues numbering from the one before
               // it.
               step.ClearWaterfall();
               step.ConvertToTestWaterfall();

               step = step.NextStep;
            }
         }
      }

      /// <summary>
      ///   Processes each metric and related domains to remove elements, or adjust times, where portions of the
      ///   metric occur after the maximum test time has been exceeded.  The test object is used for its IncrementCounter
      ///   method, and depending on log direction, will log once only if any modification occurs.
      /// </summary>
      /// <param name="maxTestTimeMSec"> Should always be set to EndTime, unless the Test data needs to instead be trimmed at a shorter time </param>
      public void LimitRequestsBeyondMaxTestTime(int maxTestTimeMSec, SyntheticNodeTest test, ILogger log, bool validateWaterfallIndexes = false)
      {
         SyntheticNodeWaterfallMetric metric = this.PageMetric;
         int endOfLastMetric = (this.EndTimeOfLastMetric);
         // Nothing is done when every metric ends by the limit, unless the page already carries
         // error 50022.
         if (metric.ErrorCode != 50022 && endOfLastMetric <= maxTestTimeMSec)
            return;

         // A local copy that the redirect branch below turns false after clearing the domains.
         bool hasWaterfallData = HasWaterfallData;
         bool metricChanged;
         int countModified = 0;
         int countRemoved = 0;
         int countRemovedDomains = 0;

         // The page metric decides first: if it starts past the limit, every object is dropped;
         // otherwise its redirect hops are checked.
         if (!IsRequestBeyondMaxTestTime(metric, maxTestTimeMSec, out metricChanged))
         {
            metric = metric.MetricRedirect;

            while (metric != null)
            {
               // initial != root == one of some redirects
               if (IsRequestBeyondMaxTestTime(metric, maxTestTimeMSec, out metricChanged) || metricChanged)
               {
                  // A redirect hop that is beyond the limit or trimmed makes all domain waterfalls
                  // be cleared at once and counted as removed domains, with no object checked one
                  // by one.
                  ++countModified;

                  if (!hasWaterfallData)
                     break;

                  // remove entire waterfall + 'meta' per domain as this is much more efficient
                  countRemovedDomains = this._dictionaryDomainWaterfalls.Count;
                  this._dictionaryDomainWaterfalls.Clear();
                  hasWaterfallData = false;
                  break;
               }

               metric = metric.MetricRedirect;
            }

            if (hasWaterfallData)
            {
               List<UrlCompact> listRemoveUrlCompactObjects = null;

               foreach (KeyValuePair<UrlCompact, TestWaterfall> kvp in this._dictionaryDomainWaterfalls)
               {
                  TestWaterfall testWaterfall = kvp.Value;
                  IList<TestWaterfallItem> listWaterfallItems = testWaterfall.ListWaterfallItems;
                  int countWaterfallItems = (listWaterfallItems != null ? listWaterfallItems.Count : 0);
                  for (int indexWaterfallItem = 0; indexWaterfallItem < countWaterfallItems; ++indexWaterfallItem)
                  {
                     TestWaterfallItem waterfallItem = listWaterfallItems[indexWaterfallItem];

                     // first level = we check the first metric to see if it's well beyond, and if we can safely remove the entire list, saves time over one by one
                     metric = waterfallItem.WaterfallMetric as SyntheticNodeWaterfallMetric;
                     // Each object's chain is walked hop by hop: the first hop beyond the limit
                     // removes the whole item, and the first trimmed hop ends the walk for that
                     // item.
                     while (metric != null)
                     {
                        if (IsRequestBeyondMaxTestTime(metric, maxTestTimeMSec, out metricChanged))
                        {
                           ++countRemoved;
                           // The index is stepped back after removal so that the next item is not
                           // skipped.
                           listWaterfallItems.RemoveAt(indexWaterfallItem--);
                           --countWaterfallItems;
                           break;
                        }

                        if (metricChanged)
                        {
                           ++countModified;
                           break;
                        }

                        metric = metric.MetricRedirect;
                     }
                  }

                  // remove domain if there aren't any more items
                  if (countWaterfallItems == 0)
                  {
                     if (listRemoveUrlCompactObjects == null)
                        listRemoveUrlCompactObjects = new List<UrlCompact>();
                     listRemoveUrlCompactObjects.Add(kvp.Key);
                  }
               }

               // Empty domains are removed only after the loop, because a Dictionary cannot be
               // changed while it is being enumerated. A domain that already had no items, or a
               // null item list, is removed as well.
               if (listRemoveUrlCompactObjects != null)
               {
                  foreach (UrlCompact removeUrlCompact in listRemoveUrlCompactObjects)
                  {
                     ++countRemovedDomains;
                     this._dictionaryDomainWaterfalls.Remove(removeUrlCompact);
                  }
               }
            }
         }
         else
         {
            // When the page itself starts past the limit, all object data is dropped.
            ++countModified;
            if (hasWaterfallData)
               this._dictionaryDomainWaterfalls.Clear();
         }

         // Logging and index validation run only when something changed.
         if (0 < countModified || 0 < countRemoved || 0 < countRemovedDomains)
         {
            if (test != null && log != null)
               log.From().Info("test_id={0} (modified={1}, removed={2}, removed_domains={3})", test.TestKey, countModified, countRemoved, countRemovedDomains);

            if (validateWaterfallIndexes)
               this.ValidateWaterfallIndexes(test, log);
         }
      }
      #endregion

      #region instance fields

      /// <summary>
      /// Object requests grouped by domain key, as built by Add, Read or Randomize.
      /// </summary>
      private Dictionary<UrlCompact, TestWaterfall> _dictionaryDomainWaterfalls;
      /// <summary>
      /// Forward link of the step chain. Every assignment in this class goes through the NextStep
      /// setter, which keeps the successor's _prevStep pointing back here.
      /// </summary>
      protected SyntheticNodeEmulatedTestResultsData _nextStep;
      private PageSpeedOutput _pageSpeed;
      private PingData _pingDataDebugOnErrorFirstChild;
      private byte _emulatedPlusUserAgentTypeId;
      private HttpRequestStatsData _requestStatsData;
      private string _stepName;
      protected string _transactionCommandFailure;
      protected List<string> _listTransactionVerifyFailures;
      /// <summary>
      /// Running counter that ConvertToTestWaterfall passes by reference to each metric's
      /// ApplyWaterfallIndex.
      /// </summary>
      private ushort _totalWaterfallIndex;
      /// <summary>
      /// Back link, set only by the predecessor's NextStep setter.
      /// </summary>
      private SyntheticNodeEmulatedTestResultsData _prevStep;
      /// <summary>
      /// Cache filled by ConvertToTestWaterfall and dropped by ClearWaterfall and Clear.
      /// </summary>
      private TestWaterfall _testWaterfall;
      private string _transactionCommandFailureOverride;

      /// <summary>
      /// The version draw is built with CurrentVersionValueSNE.
      /// </summary>
      private static readonly RandomizeParameter RandomizeVersionSNE = new RandomizeParameter(RandomizeVersionSNEKey, CurrentVersionValueSNE);
      private static readonly RandomizeParameter RandomizeCountDomainWaterfalls = new RandomizeParameter(RandomizeCountDomainWaterfallsKey, 1, 20);
      /// <summary>
      /// The ten weights make 0 come up in 7 of 10 draws, with 1, 2 and 3 once each.
      /// </summary>
      protected static readonly RandomizeParameter RandomizeCountTransactionVerifyFailures = new RandomizeParameter(RandomizeCountTransactionVerifyFailuresKey, 0, 0, 0, 0, 0, 0, 0, 1, 2, 3);
      private static readonly RandomizeParameter RandomizeDoConvertToWaterfall = new BooleanRandomizeParameter(RandomizeDoConvertToWaterfallKey, 0);
      private static readonly RandomizeParameter RandomizeEmulatedPlusUserAgentTypeId = new RandomizeParameter(RandomizeEmulatedPlusUserAgentTypeIdKey, 0, 4);
      private static readonly RandomizeParameter RandomizeHasNextStep = new RandomizeParameter(RandomizeHasNextStepKey, 0, 0, 0, 0, 1);
      private static readonly RandomizeParameter RandomizeHasPageSpeed = new RandomizeParameter(RandomizeHasPageSpeedKey, 0, 0, 0, 0, 1);
      private static readonly RandomizeParameter RandomizePingDataDebugOnErrorFirstChild = new RandomizeParameter(RandomizePingDataDebugOnErrorFirstChildKey, 0, 0, 0, 0, 1);
      /// <summary>
      /// A step comes out logable in 4 of 5 draws.
      /// </summary>
      private static readonly RandomizeParameter RandomizeIsLogable = new RandomizeParameter(RandomizeIsLogableKey, 1, 1, 1, 1, 0);
      private static readonly RandomizeParameter RandomizeHasStepName = new BooleanRandomizeParameter(RandomizeHasStepNameKey);
      /// <summary>
      /// Randomized step names are "step-#" followed by the drawn index.
      /// </summary>
      private static readonly RandomizeParameter RandomizeStepNameIndex = new RandomizeParameter(RandomizeStepNameIndexKey, 1, 15);
      protected static readonly RandomizeParameter RandomizeTransactionCommandFailure = new EnglishStringRandomizeParameter(RandomizeTransactionCommandFailureKey, RandomizeStringCase.BothLower, 16, 64);
      protected static readonly RandomizeParameter RandomizeTransactionVerifyFailure = new EnglishStringRandomizeParameter(RandomizeTransactionVerifyFailureKey, RandomizeStringCase.BothLower, 16, 64);

      #endregion

      #region private methods

      /// <summary>
      /// When a next step exists, connection, DNS and server-verify errors on the page chain do not
      /// count as page errors.
      /// </summary>
      internal static readonly HashSet<AvailableSyntheticErrorType> ErrorTypesToIgnoreIfHasNextStep = new HashSet<AvailableSyntheticErrorType>
                                                                                                       {
                                                                                                          AvailableSyntheticErrorType.Connection,
                                                                                                          AvailableSyntheticErrorType.Dns,
                                                                                                          AvailableSyntheticErrorType.VerifyServer

                                                                                                          // note: timeout (across all monitors) still counts as a failure with multisteps
                                                                                                       };

      #endregion
   }
}
