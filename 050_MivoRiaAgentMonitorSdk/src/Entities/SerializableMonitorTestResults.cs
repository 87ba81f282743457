/*
 * Serializable snapshot of a monitor test run: step results and other data sit in a list and a
 * dictionary, exposed read-only through IMonitorTestResults and writable through the explicitly
 * implemented IMonitorTestResultsMutable. Both views return the same underlying collections, so a
 * change made through the mutable interface is seen by readers at once. When copying, steps are
 * converted by a step results factory; when writing, they are stored as serializable step results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    [Serializable]
    public sealed
        class SerializableMonitorTestResults :
            IMonitorTestResults, IMonitorTestResultsMutable, System.Runtime.Serialization.ISerializable
    {
        #region Private Properties

        private List<IStepResults> _StepResults { set; get; }
        private Dictionary<string, object> _OtherData { set; get; }

        #endregion

        #region ISerializable methods

        /// <summary>
        /// Starts with empty collections; the copy constructor keeps them where the source member is null
        /// (a plug-in's results without other data), so TxEng can add its totals to the copy.
        /// </summary>
        public SerializableMonitorTestResults()
        {
            _StepResults = new List<IStepResults>();
            _OtherData = new Dictionary<string, object>();
        }

        /// <summary>
        /// Each source step is passed through stepResultsFactory.Create, so the copy holds whatever
        /// step type the factory returns; other data entries go into a fresh dictionary whose
        /// values are shared with the source.
        /// </summary>
        public SerializableMonitorTestResults(IStepResultsFactory stepResultsFactory, IMonitorTestResults other)
            : this()
        {
            if (stepResultsFactory == null)
                throw new ArgumentNullException(nameof(stepResultsFactory));

            if (other == null)
                throw new ArgumentNullException(nameof(other));

            if (other.StepResults != null)
                _StepResults = other.StepResults.Select((otherStepResult_) => stepResultsFactory.Create(otherStepResult_)).ToList();

            if (other.OtherData != null)
                _OtherData =
                    other.OtherData.ToDictionary(
                        (otherKvp_) => otherKvp_.Key,
                        (otherKvp_) => otherKvp_.Value);
        }

        /// <summary>
        /// Steps are read back as serializable step results and rewrapped in a list of the
        /// interface type, so the mutable StepResults view can afterwards hold any IStepResults.
        /// </summary>
        public SerializableMonitorTestResults(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            var stepResults =
                (List<SerializableStepResults>)info.GetValue(nameof(StepResults),
                    typeof(List<SerializableStepResults>));
            _StepResults = new List<IStepResults>(stepResults);

            _OtherData =
                (Dictionary<string, object>)info.GetValue(nameof(OtherData), typeof(Dictionary<string, object>));
        }

        #endregion

        #region IMonitorTestResults Members

        #region IMonitorTestResults Members

        public IReadOnlyList<IStepResults> StepResults => _StepResults;

        public IReadOnlyDictionary<string, object> OtherData => _OtherData;

        #endregion

        #endregion

        #region IMonitorTestResultsMutable Members

        #region IMonitorTestResultsMutable members

        IList<IStepResults> IMonitorTestResultsMutable.StepResults
        {
            get { return _StepResults; }
            // The assigned sequence is copied, so later changes to the caller's collection do not
            // reach this object; assigning null leaves the field null.
            set { _StepResults = value != null ? value.ToList() : default; }
        }

        IDictionary<string, object> IMonitorTestResultsMutable.OtherData
        {
            get { return _OtherData; }
            set
            {
                _OtherData = value != null
                    ? value.ToDictionary(
                        (kvp_) => kvp_.Key,
                        kvp_ => kvp_.Value)
                    : default;
            }
        }

        #endregion

        #endregion

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
        {
            // Keys come from the public property names, matching what the deserialization
            // constructor reads back.
            info.AddValue(nameof(StepResults), _StepResults, typeof(List<SerializableStepResults>));
            info.AddValue(nameof(OtherData), _OtherData, typeof(Dictionary<string, object>));
        }
    }
}
