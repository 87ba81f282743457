/*
 * Serializable snapshot of one step: its metric items, other data and optional page result,
 * exposed read-only through IStepResults and writable through IStepResultsMutable. Both views
 * share the same list, dictionary and page result reference, but only the page result can be
 * replaced through the mutable view. Copying runs metric items and the page result through
 * factories, and writing stores them as their serializable forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    [Serializable]
    public sealed class SerializableStepResults : IStepResults, IStepResultsMutable, System.Runtime.Serialization.ISerializable
    {
        #region Private Properties

        private List<IMetricItem> _Metrics { set; get; }
        private Dictionary<string, object> _OtherData { set; get; }
        private IPageResult _PageResult { set; get; }

        #endregion

        #region ISerializable methods

        public SerializableStepResults()
        {
            _Metrics = new List<IMetricItem>();
            _OtherData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one creates no empty collections, so Metrics
        /// or OtherData stay null when the source member is null. Each metric and the page result
        /// go through their factories, and other data is copied into a new dictionary with shared
        /// values.
        /// </summary>
        public SerializableStepResults(
            IMetricItemFactory metricItemFactory,
            IPageResultFactory pageResultFactory,
            IStepResults other)
        {
            if (metricItemFactory == null)
                throw new ArgumentNullException(nameof(metricItemFactory));

            if (pageResultFactory == null)
                throw new ArgumentNullException(nameof(pageResultFactory));

            if (other == null)
                throw new ArgumentNullException(nameof(other));

            if (other.Metrics != null)
                _Metrics =
                    other.Metrics
                        .Select((otherMetric_) => metricItemFactory.Create(otherMetric_))
                        .ToList();

            if (other.OtherData != null)
                _OtherData =
                    other.OtherData.ToDictionary(
                        (otherKvp_) => otherKvp_.Key,
                        (otherKvp_) => otherKvp_.Value);

            if (other.PageResult != null)
                _PageResult = pageResultFactory.Create(other.PageResult);
        }

        /// <summary>
        /// Metrics come back as serializable metric items and are rewrapped in a list of the
        /// interface type; the page result is read as a serializable page result, so a null one
        /// written by GetObjectData comes back null.
        /// </summary>
        public SerializableStepResults(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext contex)
        {
            var metrics =
                (List<SerializableMetricItem>)info.GetValue(nameof(Metrics), typeof(List<SerializableMetricItem>));
            _Metrics = new List<IMetricItem>(metrics);
            _OtherData =
                (Dictionary<string, object>)info.GetValue(nameof(OtherData), typeof(Dictionary<string, object>));
            _PageResult = (IPageResult)info.GetValue(nameof(PageResult), typeof(SerializablePageResult));
        }

        #endregion

        #region IStepResults Members

        public IReadOnlyList<IMetricItem> Metrics => _Metrics;
        public IReadOnlyDictionary<string, object> OtherData => _OtherData;
        public IPageResult PageResult => _PageResult;

        #endregion

        #region IStepResultsMutable members

        IList<IMetricItem> IStepResultsMutable.Metrics => _Metrics;

        IDictionary<string, object> IStepResultsMutable.OtherData => _OtherData;

        /// <summary>
        /// The setter keeps the given reference as is, including null, with no conversion to the
        /// serializable type.
        /// </summary>
        IPageResult IStepResultsMutable.PageResult
        {
            get { return _PageResult; }
            set { _PageResult = value; }
        }

        #endregion

        #region ISerializable implementation

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue(nameof(Metrics), _Metrics, typeof(List<SerializableMetricItem>));
            info.AddValue(nameof(OtherData), _OtherData, typeof(Dictionary<string, object>));
            info.AddValue(nameof(PageResult), _PageResult, typeof(SerializablePageResult));
        }

        #endregion
    }
}
