/*
 * Holds a cookie's key, value and version as one object, the type referenced by the _Base of
 * SyntheticNodeCookieMetric, which keeps these fields apart from each metric's expiry. The
 * read-only interface exposes getters only and the mutable one adds setters, both over the same
 * auto-properties.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class SyntheticNodeCookieMetricFlyweight : ISyntheticNodeCookieMetricFlyweight, ISyntheticNodeCookieMetricFlyweightMutable
    {

        #region Default Constructor

        public SyntheticNodeCookieMetricFlyweight()
        {
        }

        #endregion


        #region ISyntheticNodeCookieMetricFlyweight

        /// <summary>
        /// Key and value start null and are stored as given, with no trimming or validation.
        /// </summary>
        public string CookieKey { get; set; }

        public string CookieValue { get; set; }

        public byte Version { get; set; }

        string ISyntheticNodeCookieMetricFlyweight.CookieKey => CookieKey;

        string ISyntheticNodeCookieMetricFlyweightMutable.CookieKey { get => CookieKey; set => CookieKey = value; }

        string ISyntheticNodeCookieMetricFlyweight.CookieValue => CookieValue;

        string ISyntheticNodeCookieMetricFlyweightMutable.CookieValue { get => CookieValue; set => CookieValue = value; }

        byte ISyntheticNodeCookieMetricFlyweight.Version => Version;

        byte ISyntheticNodeCookieMetricFlyweightMutable.Version { get => Version; set => Version = value; }

        #endregion
    }
}
