// ==============================================================================
// MqttMetrics.cs: 
//
//  This file contains the definition for MQTT metrics.
// ==============================================================================

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.MqttTestMonitor.Domain.DataTypes;

namespace MivoRia.Agent.Monitor.Plugins.MqttTestMonitor
{
    /// <summary>
    /// implementation of MQTT metrics
    /// </summary>
    internal class MqttMetrics : IMetricItem
    {
        #region Properties
        /// <summary>
        /// Gets/sets the host address
        /// </summary>
        public IPAddress Address { get; set; }

        /// <summary>
        /// Gets/sets the DNS lookup timing
        /// </summary>
        public TimeFrame DnsTiming { get; set; }

        /// <summary>
        /// Gets/sets the error code (if any)
        /// </summary>
        public String ErrorCode { get; set; }

        /// <summary>
        /// Gets/sets the host name
        /// </summary>
        public String HostName { get; set; }

        /// <summary>
        /// Gets/sets the connection time
        /// </summary>
        public TimeFrame ConnectTime { get; set; }

        /// <summary>
        /// Gets/sets the publish timing (if any)
        /// </summary>
        public TimeFrame PublishTime { get; set; }

        /// <summary>
        /// Gets/sets the subscribe timing (if any)
        /// </summary>
        public TimeFrame SubscribeTime { get; set; }

        /// <summary>
        /// Gets/sets the port
        /// </summary>
        public UInt16 Port { get; set; }

        /// <summary>
        /// Subscribe message size
        /// </summary>
        public Int32? SubscribeMessageSize { get; set; }

        /// <summary>
        /// Publish message size
        /// </summary>
        public Int32? PublishMessageSize { get; set; }

        /// <summary>
        /// Gets/sets the URI (if any)
        /// </summary>
        public Uri Url { get; set; }

        /// <summary>
        /// Gets all metrics for this item
        /// </summary>
        public IReadOnlyDictionary<String, Object> MetricData
        {
            get
            {
                // The dictionary is built once on first read; properties set after that are not
                // included.
                if (_results is null)
                {
                    _results = new Dictionary<String, Object>();

                    if (!String.IsNullOrEmpty(HostName))
                    {
                        _results["common.results.host.name"] = HostName;
                    }

                    if (Address != null)
                    {
                        _results["common.results.host.address"] = Address;
                    }

                    // The port is always reported, including a value of 0 when it was never set.
                    _results["common.results.host.address.port"] = Port;

                    if (!String.IsNullOrEmpty(ErrorCode))
                    {
                        _results["cp-mqtt.results.error-code"] = ErrorCode;
                    }

                    if (!DnsTiming.IsInvalid)
                    {
                        _results["common.results.metrics.timeframe.dns"] = DnsTiming;
                    }

                    if (!ConnectTime.IsInvalid)
                    {
                        _results["common.results.metrics.timeframe.connect"] = ConnectTime;
                    }

                    if (!PublishTime.IsInvalid)
                    {
                        _results["cp-mqtt.results.metrics.time.publish"] = PublishTime;
                    }

                    // Unlike the other timeframes, this uses equality against TimeFrame.Invalid
                    // instead of IsInvalid.
                    if (SubscribeTime != TimeFrame.Invalid)
                    {
                        _results["cp-mqtt.results.metrics.time.subscribe"] = SubscribeTime;
                    }

                    // The sizes are nullable so that a step without a publish or subscribe leaves
                    // out the size key instead of reporting 0.
                    if (SubscribeMessageSize != null)
                    {
                        _results["cp-mqtt.results.metric.size.subscribe.message"] = SubscribeMessageSize;
                    }

                    if (PublishMessageSize != null)
                    {
                        _results["cp-mqtt.results.metric.size.publish.message"] = PublishMessageSize;
                    }

                    if (Url != null)
                    {
                        _results["common.results.waterfall.uri"] = Url;
                    }
                }

                return _results;
            }
        }
        #endregion

        #region Fields
        private Dictionary<String, Object> _results;
        #endregion
    }

    /// <summary>
    /// implementation of monitor test (and step) results metric
    /// </summary>
    internal class MonitorTestResults : IMonitorTestResults
    {
        #region Properties
        /// <summary>
        /// Gets the current step
        /// </summary>
        public StepResults CurrentStep
        {
            get
            {
                // Returns null until AddStep has been called.
                return _stepResults.Count > 0 ? _stepResults.Last() : null;
            }
        }

        /// <summary>
        /// Gets all metrics of interest
        /// </summary>
        public IReadOnlyDictionary<String, Object> OtherData
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets all step results
        /// </summary>
        public IReadOnlyList<IStepResults> StepResults
        {
            get
            {
                return _stepResults;
            }
        }
        #endregion

        /// <summary>
        /// Adds a step to this monitor test result
        /// </summary>
        /// <returns>the step result associated with the test added</returns>
        public StepResults AddStep()
        {
            StepResults stepResults = new StepResults();
            _stepResults.Add(stepResults);
            return stepResults;
        }

        #region Fields
        private List<StepResults> _stepResults = new List<StepResults>();
        #endregion
    }
}
