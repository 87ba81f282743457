/*
 * Extends the base run-details record with an optional holder of five Lighthouse scores
 * (performance, accessibility, best practices, PWA, SEO). A static constructor builds this type's
 * registries by copying the base dimension and metric lists and appending one averaged metric per
 * score. Binary and JSON reading and writing first run the base logic and then handle the
 * Lighthouse holder. Aggregation and run-value lookup map each of the five Lighthouse metric types
 * to its score and report any other metric type as not processed. Randomizing temporarily forces
 * the shared parameters to produce no transaction steps.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Orchestra;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// Data structure to capture details of a Web Page Test Lighthouse run, holding the lighthouse metrics
    /// in addition to the data of <see cref="WebPageTestRunDetailsRecord"/>
    /// </summary>
    [Serializable]
    [DataContract]
    public class WebPageTestRunDetailsLighthouseRecord :
        WebPageTestRunDetailsRecord, IEquatable<WebPageTestRunDetailsLighthouseRecord>
    {
        //
        // Constants
        //
        public new const string ClassName = "WebPageTestRunDetailsLighthouseRecord";
        public const string RandomizeVersionWptStepKey = "WebPageTestRunDetailsLighthouseRecord.VersionWptTransStep";

        // Json keys
        private const string JsonKeyLighthouseMetrics = "LighthouseMetrics";

        /// <summary>
        /// Dimensions registered for this record type
        /// </summary>
        internal new static readonly List<IOrchestraDimensionRegistry> ListRegisteredDimensionsStatic;

        /// <summary>
        /// Metrics registered for this record type, including the lighthouse scores
        /// </summary>
        internal new static readonly IList<IOrchestraMetricRegistry> ListRegisteredMetricsStatic;

        /// <summary>
        /// Holds lighthouse metrics. 
        /// Please note that the value for these metrics will always be between 0 and 100
        /// </summary>
        [AutoMember(DoRandomize = false)]
        [DataMember]
        public WebPageTestRunDetailsContainer.LighthouseMetricsHolder LighthouseMetrics { get; set; }

        /// <summary>
        /// Static constructor registering the dimensions and metrics
        /// </summary>
        static WebPageTestRunDetailsLighthouseRecord()
        {
            // Copying into a new list leaves the base class's static list unchanged, while this
            // class's hiding field gets the same dimensions.
            ListRegisteredDimensionsStatic = new List<IOrchestraDimensionRegistry>(WebPageTestRunDetailsRecord.ListRegisteredDimensionsStatic);

            // The base metrics come first, and the five Lighthouse scores are appended after them,
            // so this list is the base list plus five entries.
            List<IOrchestraMetricRegistry> metrics = new List<IOrchestraMetricRegistry>(WebPageTestRunDetailsRecord.ListRegisteredMetricsStatic);
            // Each Lighthouse score is registered with Average computation, so across several runs
            // the reported value is the mean of the per-run scores.
            metrics.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthousePerformanceScore,
                                                    OrchestraMetricComputationType.Average,
                                                    null,
                                                    false));
            metrics.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthouseAccessibilityScore,
                                                    OrchestraMetricComputationType.Average,
                                                    null,
                                                    false));
            metrics.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthouseBestPracticesScore,
                                                    OrchestraMetricComputationType.Average,
                                                    null,
                                                    false));
            metrics.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthousePwaScore,
                                                    OrchestraMetricComputationType.Average,
                                                    null,
                                                    false));
            metrics.Add(new OrchestraMetricRegistry(AvailablePartitionTestReportMetricType.LighthouseSeoScore,
                                                    OrchestraMetricComputationType.Average,
                                                    null,
                                                    false));
            // The field is assigned only once, after all five metrics are added, so readers of the
            // static field never see a partial list.
            ListRegisteredMetricsStatic = metrics;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyFrom"></param>
        public WebPageTestRunDetailsLighthouseRecord(WebPageTestRunDetailsLighthouseRecord copyFrom) :
            base(copyFrom)
        {
            // This assigns the reference, so the clone and its source share one holder, and a
            // score changed on one shows on the other.
            LighthouseMetrics = copyFrom.LighthouseMetrics;
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public WebPageTestRunDetailsLighthouseRecord() : base()
        {
            // Assign the new run test type
            RunType = AvailableWptRunType.Lighthouse;

            // Run numbers should always be zero
            RunNumber = 0;
        }

        /// <inheritdoc/>
        public override object Clone()
        {
            return new WebPageTestRunDetailsLighthouseRecord(this);
        }

        /// <inheritdoc/>
        public override void Write(BinaryWriter writer)
        {
            // The base record is written first and the holder after it, then an end-of-record
            // marker; Read must consume them in exactly this order.
            base.Write(writer);
            BinaryFileUtility.WriteObject(writer, LighthouseMetrics);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <inheritdoc/>
        public override void Read(BinaryReader reader)
        {
            // Mirrors Write: base fields, then the holder, then the end-of-record marker.
            base.Read(reader);
            // A local is needed because a property cannot be passed by ref.
            WebPageTestRunDetailsContainer.LighthouseMetricsHolder lighthouseMetrics = null;
            BinaryFileUtility.ReadObject(reader, ref lighthouseMetrics, false);
            LighthouseMetrics = lighthouseMetrics;
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        public override void Read(JsonObject reader)
        {
            base.Read(reader);
            // When the key is absent, LighthouseMetrics keeps its current value rather than being
            // reset to null.
            if (reader.DictionaryObject.TryGetValue(JsonKeyLighthouseMetrics, out var lighthouseMetricsObject)) 
            {
                // A fresh holder is filled from the nested JSON object and only then assigned, so
                // a holder is never shared with an earlier read.
                WebPageTestRunDetailsContainer.LighthouseMetricsHolder lighthouseMetrics =new WebPageTestRunDetailsContainer.LighthouseMetricsHolder(); 
                lighthouseMetrics.Read(lighthouseMetricsObject);
                LighthouseMetrics = lighthouseMetrics;
            }
        }
        public override void Write(out JsonObject writer)
        {
            // The base creates the writer object, and the Lighthouse entry is added into its
            // dictionary afterwards.
            base.Write(out writer);

            IDictionary<string, JsonObject> dictionaryObject = writer.DictionaryObject;
            // A null holder writes no key at all, which matches Read leaving the property
            // untouched when the key is missing.
            if (null != LighthouseMetrics)
            {
                LighthouseMetrics.Write(out var lighthouseMetricsObject);
                dictionaryObject[JsonKeyLighthouseMetrics] = lighthouseMetricsObject;
            }
        }

        /// <inheritdoc/>
        public override (Boolean isProcessed,
                              Boolean updated) AggregateMeasurement(IMeasurement measurement,
                                                                    AvailablePartitionTestReportMetricType metricType,
                                                                    ReportAggregationHelperData helperData)
        {
            Boolean returnResult;
            // Starts as true and is cleared only in the default branch, so each of the five
            // Lighthouse cases reports itself as processed.
            Boolean isProcessed = true;

            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.LighthousePerformanceScore:
                    // The null-conditional access passes null to the shared aggregation helper
                    // when no holder is present.
                    returnResult = BaseSyntheticNodeRawData.AggregateMeasurement(measurement,
                                                                                 LighthouseMetrics?.PerformanceScore);
                    break;

                case AvailablePartitionTestReportMetricType.LighthouseAccessibilityScore:
                    returnResult = BaseSyntheticNodeRawData.AggregateMeasurement(measurement,
                                                                                  LighthouseMetrics?.AccessiblityScore);
                    break;

                case AvailablePartitionTestReportMetricType.LighthouseBestPracticesScore:
                    returnResult = BaseSyntheticNodeRawData.AggregateMeasurement(measurement,
                                                                                 LighthouseMetrics?.BestPracticesScore);
                    break;

                case AvailablePartitionTestReportMetricType.LighthousePwaScore:
                    returnResult = BaseSyntheticNodeRawData.AggregateMeasurement(measurement,
                                                                                 LighthouseMetrics?.PwaScore);
                    break;

                case AvailablePartitionTestReportMetricType.LighthouseSeoScore:
                    returnResult = BaseSyntheticNodeRawData.AggregateMeasurement(measurement,
                                                                                 LighthouseMetrics?.SeoScore);
                    break;

                // Any non-Lighthouse metric type returns (false, false).
                default:
                    isProcessed  = false;
                    returnResult = false;
                    break;
            }

            return (isProcessed,
                    returnResult);
        }

        /// <inheritdoc/>
        public override (Boolean isProcessed,
                              Double? value) GetRunMetricValue(AvailablePartitionTestReportMetricType metricType,
                                                               ReportAggregationHelperData helperData)

        {
            // Starting at null means an unmatched metric type returns (false, null).
            Double? returnResult=null;

            Boolean isProcessed = true;

            switch (metricType)
            {
            case AvailablePartitionTestReportMetricType.LighthousePerformanceScore:
                // With no holder this yields (true, null): the metric type is recognized, but
                // there is no value. With a holder whose PerformanceScore is 87, it yields (true,
                // 87).
                returnResult = LighthouseMetrics?.PerformanceScore;
                break;

            case AvailablePartitionTestReportMetricType.LighthouseAccessibilityScore:
                returnResult = LighthouseMetrics?.AccessiblityScore;
                break;

            case AvailablePartitionTestReportMetricType.LighthouseBestPracticesScore:
                returnResult = LighthouseMetrics?.BestPracticesScore;
                break;

            case AvailablePartitionTestReportMetricType.LighthousePwaScore:
                returnResult = LighthouseMetrics?.PwaScore;
                break;

            case AvailablePartitionTestReportMetricType.LighthouseSeoScore:
                returnResult = LighthouseMetrics?.SeoScore;
                break;

            default:
                isProcessed = false;
                break;
            }

            return (isProcessed,
                    returnResult);
        }



        /// <summary>
        /// A more detailed equals in that it actually does an equals on all the fields
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public Boolean Equals(WebPageTestRunDetailsLighthouseRecord other)
        {
            // Compares the members through the shared auto-member helper, so members marked
            // DoRandomize = false, such as LighthouseMetrics, still keep their DataMember and
            // AutoMember markings.
            return ObjectUtility.AutoMemberEquals(this, other);
        }

        /// <summary>
        /// Randomizes the contents of this record, including the lighthouse metrics.
        /// </summary>
        /// <param name="parameters"></param>
        public override void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            if (null == parameters)
            {
                // A null argument is replaced by an empty dictionary, so the override and the
                // remove-and-restore steps below can always index into it.
                parameters = new Dictionary<string, RandomizeParameter>();
            }

            // Saves the caller's entry for the transaction-steps key, if any, so it can be put
            // back after the base randomization.
            parameters.TryGetValue(RandomizeHasTransactionStepsKey,
                         out var origRndTransStepsParameter);

            // For a WebPageTestRunDetailsLighthouseRecord run we do not want any transaction steps
            parameters[RandomizeHasTransactionStepsKey] = FalseBooleanRandomizeParameter.Instance;

            // Runs with the forced false parameter, so the base record is generated without
            // transaction steps.
            base.Randomize(parameters);

            // A new holder is created and randomized on its own, because the property is marked
            // DoRandomize = false.
            LighthouseMetrics = new WebPageTestRunDetailsContainer.LighthouseMetricsHolder();
            LighthouseMetrics.Randomize(parameters);

            // The original entry is restored only if one existed; when the key was absent, the
            // false entry stays in the caller's dictionary.
            if (null != origRndTransStepsParameter)
            {
                parameters[RandomizeHasTransactionStepsKey] = origRndTransStepsParameter;
            }
        }

        /// <summary>
        /// Calculates the parameters that control the randomization depending on the version
        /// in which the data is packaged
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte                       version,
                                                                                   IDictionary<String, RandomizeParameter> parameters)
        {
            // Forwards to the shared version helper with this class's fixed arguments and
            // RandomizeVersionKey, and returns the dictionary that the helper produces.
            return RandomizeUtility.GetVersionParameters(version,
                                                         parameters,
                                                         (Byte)3,
                                                         RandomizeVersionKey);
        }

    }
}
