/*
 * Holds the shared fields of one waterfall entry: a start time in milliseconds, a compact URL
 * reference and a version byte. They are stored in public auto-properties and exposed read-only or
 * writable through two explicit interface views backed by the same values.
 */
using System;

using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class BaseWaterfallMetric : IBaseWaterfallMetric, IBaseWaterfallMetricMutable
    {
        #region Properties


        #region Interfaces Properties


        /// <summary>
        /// A signed int, so nothing stops negative values, and it reads 0 until set.
        /// </summary>
        public int StartTimeMSec { get; set; }
        int IBaseWaterfallMetric.StartTimeMSec => StartTimeMSec;
        int IBaseWaterfallMetricMutable.StartTimeMSec
        {
            get => StartTimeMSec;
            set => StartTimeMSec = value;
        }


        public IUrlCompact UrlForSerialization { get; set; }
        IUrlCompact IBaseWaterfallMetric.UrlForSerialization => UrlForSerialization;
        IUrlCompact IBaseWaterfallMetricMutable.UrlForSerialization
        {
            get => UrlForSerialization;
            set => UrlForSerialization = value;
        }


        public byte Version { get; set; }
        byte IBaseWaterfallMetric.Version => Version;
        byte IBaseWaterfallMetricMutable.Version
        {
            get => Version;
            set => Version = value;
        }


        #endregion


        #endregion
    }
}
