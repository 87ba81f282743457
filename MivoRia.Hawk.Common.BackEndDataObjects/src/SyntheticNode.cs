/*
 * Describes, through interfaces only, the data a synthetic monitoring node reports: an identity
 * record for a monitor's raw data, a hook for adding custom dimensions and metrics, and layered
 * sets of read-only Measurement properties. Single-measurement interfaces combine into a port/TCP
 * set, which the page set extends with six more measurements.
 */
using System;
using System.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects
{
    namespace SyntheticNode
    {
        /// <summary>
        /// Identifies a monitor's raw data by its type, UTC report window and two location ids of
        /// different widths; IsDirty is a plain settable flag.
        /// </summary>
        public interface ISyntheticNodeMonitorRawData
        {
            AvailableMonitorType MonitorType { get; set; }
            DateTime ReportWindowUtc { get; set; }
            int SyntheticLocationIdSecondary { get; set; }
            short SyntheticLocationId { get; set; }
            Boolean IsDirty { get; set; }
        }

        public interface ISyntheticNodeInsightData
        {
            /// <summary>
            /// Custom dimensions take string values and custom metrics take double values, each
            /// keyed by an int id; what a false result means is left to implementations.
            /// </summary>
            bool AddCustomDataDimension(int id, string value);
            bool AddCustomDataMetric(int id, double value);
        }

        /// <summary>
        /// Repeating the base list of IPortTcpMeasurementData adds nothing, since C# merges
        /// interface members inherited more than once, so each measurement property exists a single
        /// time.
        /// </summary>
        public interface ISyntheticNodePageMeasurementData : IPortTcpMeasurementData, IDnsTimeMeasurement, IFileSizeMeasurement, ILoadTimeMeasurement, IReceiveTimeMeasurement, ISendTimeMeasurement, IWaitTimeMeasurement, IWaitReceiveTimeMeasurement, IThroughputMeasurement
        {
            Measurement BlockedTimeMeasurement { get; }
            Measurement ItemsMeasurement	{ get; }
            Measurement ItemErrorsMeasurement { get; }
            Measurement LoadTimePageMeasurement	{ get; }
            Measurement SslTimeMeasurement { get; } 
            Measurement ResponseContentSizeMeasurement { get; }
        }

        public interface IPortTcpMeasurementData : IDnsTimeMeasurement, IFileSizeMeasurement, ILoadTimeMeasurement, IReceiveTimeMeasurement, ISendTimeMeasurement, IWaitTimeMeasurement, IWaitReceiveTimeMeasurement, IThroughputMeasurement
        {
            Measurement ConnectTimeMeasurement { get; }
            Measurement FirstByteTimeMeasurement { get; }
            Measurement ServerResponseTimeMeasurement { get; }
        }

        /// <summary>
        /// Each one-property interface exposes a single get-only Measurement, so an implementer
        /// supplies the instance and a consumer can depend on only the measurement it reads.
        /// </summary>
        public interface IDnsTimeMeasurement
        {
            Measurement DnsTimeMeasurement { get; }
        }

        public interface IFileSizeMeasurement
        {
            Measurement FileSizeMeasurement { get; }
        }

        public interface ILoadTimeMeasurement
        {
            Measurement LoadTimeMeasurement { get; }
        }

        public interface IReceiveTimeMeasurement
        {
            Measurement ReceiveTimeMeasurement { get; }
        }

        public interface ISendTimeMeasurement
        {
            Measurement SendTimeMeasurement { get; }
        }

        public interface IThroughputMeasurement
        {
            Measurement ThroughputMeasurement { get; }
        }

        public interface ITotalTimeMeasurement
        {
            Measurement TotalTimeMeasurement { get; }
        }

        public interface IWaitReceiveTimeMeasurement
        {
            Measurement WaitReceiveTimeMeasurement { get; }
        }

        public interface IWaitTimeMeasurement
        {
            Measurement WaitTimeMeasurement { get; }
        }
    }
}
