/*
 * Snapshots another metric item's data into its own dictionary and carries it through
 * ISerializable as one entry named after the property, which the deserialization constructor reads
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    [Serializable]
    public sealed class SerializableMetricItem: IMetricItem, ISerializable
    {
        public IReadOnlyDictionary<string, object> MetricData { get; private set; }

        public SerializableMetricItem()
        {
        }

        public SerializableMetricItem(IMetricItem other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            if (other.MetricData != null)
            {
                // ToDictionary builds a new dictionary, so later changes to the source's entries
                // are not seen here; the values themselves are shared. If the source data is null,
                // MetricData stays null.
                MetricData = other.MetricData.ToDictionary(
                    otherKvp_ => otherKvp_.Key,
                    otherKvp_ => otherKvp_.Value);
            }
        }
      
        public SerializableMetricItem(SerializationInfo info, StreamingContext context)
        {
            // GetObjectData stores this entry under the same name and declared type, so the cast
            // matches.
            MetricData = (Dictionary<string, object>) info.GetValue(nameof(MetricData), typeof(Dictionary<string, object>));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(MetricData), MetricData, typeof(Dictionary<string, object>));
        }
    }
}
