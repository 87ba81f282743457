/*
 * Carries only a page result's PageMetrics dictionary through binary serialization, dropping the
 * typed timestamp properties of the source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    [Serializable]
    public sealed class SerializablePageResult : IPageResult, System.Runtime.Serialization.ISerializable
    {
        #region ISerializable methods

        public SerializablePageResult()
        {
        }

        /// <summary>
        /// Copies the entries into a new Dictionary, the type GetObjectData declares and the
        /// deserialization constructor casts to; values such as a screenshot byte array are shared,
        /// not cloned. A null source dictionary leaves PageMetrics null.
        /// </summary>
        public SerializablePageResult(IPageResult other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));

            if (other.PageMetrics != null)
                PageMetrics =
                    other.PageMetrics.ToDictionary(
                        (otherKvp_) => otherKvp_.Key,
                        (otherKvp_) => otherKvp_.Value);
        }

        public SerializablePageResult(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            PageMetrics =
                (Dictionary<string, object>)info.GetValue(nameof(PageMetrics), typeof(Dictionary<string, object>));
        }

        #endregion

        #region IPageResult members

        public IReadOnlyDictionary<string, object> PageMetrics { get; private set; }

        #endregion

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // Writes the dictionary under the property's own name, the key the deserialization
            // constructor reads back.
            info.AddValue(nameof(PageMetrics), PageMetrics, typeof(Dictionary<string, object>));
        }
    }
}
