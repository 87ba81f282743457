/*
 * Holds one cookie's per-instance values, an expiry time and a version byte, and reaches its
 * shared key, value and version through the flyweight in _Base. Both interfaces are implemented
 * explicitly over the same auto-properties, so a write through the mutable view is seen at once
 * through the read-only one.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeCookieMetric : ISyntheticNodeCookieMetric, ISyntheticNodeCookieMetricMutable
    {

        #region Default Constructor

        public SyntheticNodeCookieMetric()
        {
        }


        #endregion


        #region ISyntheticNodeCookieMetric

        public ISyntheticNodeCookieMetricFlyweight _Base { get; set; }

        /// <summary>
        /// Starts at default(DateTime) until set, and no kind or UTC conversion is applied here.
        /// </summary>
        public DateTime ExpiresUtc { get; set; }

        public byte VersionFull { get; set; }

        ISyntheticNodeCookieMetricFlyweight ISyntheticNodeCookieMetric._Base => _Base;

        ISyntheticNodeCookieMetricFlyweight ISyntheticNodeCookieMetricMutable._Base { get => _Base; set => _Base = value; }

        DateTime ISyntheticNodeCookieMetric.ExpiresUtc => ExpiresUtc;

        DateTime ISyntheticNodeCookieMetricMutable.ExpiresUtc { get => ExpiresUtc; set => ExpiresUtc = value; }

        byte ISyntheticNodeCookieMetric.VersionFull => VersionFull;

        byte ISyntheticNodeCookieMetricMutable.VersionFull { get => VersionFull; set => VersionFull = value; }

        #endregion

    }
}
