/*
 * Carries only a metric item's flattened MetricData so it can pass through binary serialization;
 * the typed properties of the source item are not kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    [Serializable]
    public sealed class SerializableMetricItem : IMetricItem, System.Runtime.Serialization.ISerializable
    {
        #region ISerializable methods

        public SerializableMetricItem()
        {
        }

        /// <summary>
        /// Copies the entries into a new Dictionary, the type GetObjectData declares and the
        /// deserialization constructor casts to; values are shared, not cloned. When the source has
        /// no data, MetricData stays null, as with the parameterless constructor.
        /// </summary>
        public SerializableMetricItem(IMetricItem other)
        {
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            if (other.MetricData != null)
                MetricData =
                    other.MetricData.ToDictionary(
                        (otherKvp_) => otherKvp_.Key,
                        (otherKvp_) => otherKvp_.Value);
        }

        public SerializableMetricItem(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            MetricData =
                (Dictionary<string, object>)info.GetValue(nameof(MetricData), typeof(Dictionary<string, object>));
        }

        #endregion

        #region IMetricItem members

        public IReadOnlyDictionary<string, object> MetricData { get; private set; }

        #endregion

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue(nameof(MetricData), MetricData, typeof(Dictionary<string, object>));
        }
    }
}
