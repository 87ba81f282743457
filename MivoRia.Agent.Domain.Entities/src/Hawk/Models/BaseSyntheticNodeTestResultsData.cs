/*
 * Aggregates the results of one synthetic-node test: a _Base record plus DNS trace, page waterfall
 * metric, ping and trace-route sections, each held by reference as an interface so any
 * implementation can be plugged in. Each value lives in one public auto-property, which the
 * read-only interface exposes through a getter and the mutable interface through a getter and
 * setter, so a change made through either view is seen by the other.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    /// <summary>
    /// Declared internal, so code outside this assembly reaches instances only through the two
    /// interfaces.
    /// </summary>
    internal class BaseSyntheticNodeTestResultsData : IBaseSyntheticNodeTestResultsData, IBaseSyntheticNodeTestResultsDataMutable
    {
        #region Properties


        #region Interfaces Properties


        public IPrimaryBaseSyntheticNodeTestResultsData _Base { get; set; }
        IPrimaryBaseSyntheticNodeTestResultsData IBaseSyntheticNodeTestResultsData._Base => _Base;
        IPrimaryBaseSyntheticNodeTestResultsData IBaseSyntheticNodeTestResultsDataMutable._Base
        {
            get => _Base;
            set => _Base = value;
        }


        /// <summary>
        /// Each section reference starts as null, and nothing in this class fills or checks it, so
        /// readers must handle a missing section.
        /// </summary>
        public IDnsTraceData DnsTrace { get; set; }
        IDnsTraceData IBaseSyntheticNodeTestResultsData.DnsTrace => DnsTrace;
        IDnsTraceData IBaseSyntheticNodeTestResultsDataMutable.DnsTrace
        {
            get => DnsTrace;
            set => DnsTrace = value;
        }


        public ISyntheticNodeWaterfallMetric PageMetric { get; set; }
        ISyntheticNodeWaterfallMetric IBaseSyntheticNodeTestResultsData.PageMetric => PageMetric;
        ISyntheticNodeWaterfallMetric IBaseSyntheticNodeTestResultsDataMutable.PageMetric
        {
            get => PageMetric;
            set => PageMetric = value;
        }


        public IPingData Ping { get; set; }
        IPingData IBaseSyntheticNodeTestResultsData.Ping => Ping;
        IPingData IBaseSyntheticNodeTestResultsDataMutable.Ping
        {
            get => Ping;
            set => Ping = value;
        }

        public ITraceRouteData TraceRoute { get; set; }
        ITraceRouteData IBaseSyntheticNodeTestResultsData.TraceRoute => TraceRoute;
        ITraceRouteData IBaseSyntheticNodeTestResultsDataMutable.TraceRoute
        {
            get => TraceRoute;
            set => TraceRoute = value;
        }


        /// <summary>
        /// A byte, so it holds 0 to 255; casting a larger int in an unchecked context wraps, so
        /// (byte)256 becomes 0.
        /// </summary>
        public byte VersionBaseSN { get; set; }
        byte IBaseSyntheticNodeTestResultsData.VersionBaseSN => VersionBaseSN;
        byte IBaseSyntheticNodeTestResultsDataMutable.VersionBaseSN
        {
            get => VersionBaseSN;
            set => VersionBaseSN = value;
        }


        #endregion


        #endregion
    }
}
