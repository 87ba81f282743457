/*
 * Serializable snapshot of a whole test: one entry per monitor plus test-level other data, read
 * through ITestResults and changed through the explicitly implemented ITestResultsMutable, which
 * return the same underlying list and dictionary. Copying passes each monitor's results through a
 * factory, and writing stores them as serializable monitor test results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    [Serializable]
    public sealed class SerializableTestResults : ITestResults, ITestResultsMutable, System.Runtime.Serialization.ISerializable
    {
        #region Private Properties

        private List<IMonitorTestResults> _MonitorResults { set; get; }
        private Dictionary<string, object> _OtherData { set; get; }

        #endregion

        #region ISerializable Members

        public SerializableTestResults()
        {
            _MonitorResults = new List<IMonitorTestResults>();
            _OtherData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so MonitorResults or OtherData stay
        /// null when the source member is null, unlike SerializableMonitorTestResults, which keeps
        /// empty collections in that case.
        /// </summary>
        public SerializableTestResults(IMonitorTestResultsFactory monitorResultsFactory, ITestResults other)
        {
            if (monitorResultsFactory == null)
                throw new ArgumentNullException(nameof(monitorResultsFactory));

            if (other == null)
                throw new ArgumentNullException(nameof(other));

            if (other.MonitorResults != null)
                _MonitorResults =
                    other.MonitorResults
                        .Select((otherMonitorResults_) => monitorResultsFactory.Create(otherMonitorResults_)).ToList();
            if (other.OtherData != null)
                _OtherData =
                    other.OtherData.ToDictionary(
                        (otherKvp_) => otherKvp_.Key,
                        (otherKvp_) => otherKvp_.Value);
        }

        /// <summary>
        /// Monitor results come back as serializable monitor test results and are rewrapped in a
        /// list of the interface type, so the mutable view can later hold other implementations.
        /// </summary>
        public SerializableTestResults(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            var monitorResults =
                (List<SerializableMonitorTestResults>)info.GetValue(nameof(MonitorResults),
                    typeof(List<SerializableMonitorTestResults>));
            _MonitorResults = new List<IMonitorTestResults>(monitorResults);
            _OtherData =
                (Dictionary<string, object>)info.GetValue(nameof(OtherData), typeof(Dictionary<string, object>));
        }

        #endregion

        #region ITestResults Members

        public IReadOnlyList<IMonitorTestResults> MonitorResults => _MonitorResults;
        public IReadOnlyDictionary<string, object> OtherData => _OtherData;

        #endregion

        #region ITestResultsMutable Members

        IList<IMonitorTestResults> ITestResultsMutable.MonitorResults
        {
            get { return _MonitorResults; }
            // The assigned sequence is copied, so the caller's collection can change afterwards
            // without affecting this object; null leaves the field null.
            set { _MonitorResults = value != null ? value.ToList() : default; }
        }

        IDictionary<string, object> ITestResultsMutable.OtherData
        {
            get { return _OtherData; }
            set
            {
                // Copies the entries into a new dictionary; ToDictionary throws on a duplicate
                // key, which cannot occur when the source is itself a dictionary.
                _OtherData = value != null
                    ? value.ToDictionary(
                        (kvp_) => kvp_.Key,
                        kvp_ => kvp_.Value)
                    : default;
            }
        }

        #endregion

        #region ISerializable Implementation

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue(nameof(MonitorResults), _MonitorResults, typeof(List<SerializableMonitorTestResults>));
            info.AddValue(nameof(OtherData), _OtherData, typeof(Dictionary<string, object>));
        }

        #endregion
    }
}
