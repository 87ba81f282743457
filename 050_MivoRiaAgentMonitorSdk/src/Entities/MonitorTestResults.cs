/*
 * Collects the results of one monitor test run: steps are appended in order, the latest one is
 * exposed as CurrentStep, and error and certificate details are published as string-keyed entries
 * through OtherData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Tools;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
    public class MonitorTestResults : IMonitorTestResults
    {
        #region Private Properties
        protected IDictionary<string, object> OtherDataStore { get; private set; }
        #endregion


        #region IMonitorTestResults Members

        public DateTime? CertificateExpireDate { set; get; }
        public string CertificateIssuer { set; get; }
        public string ErrorCode { get; set; }
        public string ErrorDetails { get; set; }

        public int CountSteps => _stepResults.Count;

        /// <summary>
        /// Throws InvalidOperationException until the first AppendStep, so callers must append a
        /// step before reading it.
        /// </summary>
        public IStepResults CurrentStep
        {
            get
            {
                if (_stepResults.Count == 0)
                    throw new InvalidOperationException("the step results collection is empty");

                return _stepResults.Last();
            }
        }

        /// <summary>
        /// Unlike the cached metric dictionaries, this one is refreshed on every read: each set
        /// property overwrites its key, but a key written earlier stays even if the property is
        /// later cleared, since nothing removes entries. CertificateIssuer is skipped when blank or
        /// whitespace, while the error fields are skipped only when null or empty.
        /// </summary>
        public virtual IReadOnlyDictionary<string, object> OtherData
        {
            get
            {
                if (null == OtherDataStore)
                    OtherDataStore = new Dictionary<string, object>();

                if (string.IsNullOrEmpty(ErrorCode) == false)
                    OtherDataStore["common.results.error-code"] = ErrorCode;

                if (string.IsNullOrEmpty(ErrorDetails) == false)
                    OtherDataStore["common.results.tx.error-details"] = ErrorDetails;

                if (CertificateExpireDate.HasValue)
                    OtherDataStore["results.certificate-expire-date"] = CertificateExpireDate.Value;

                if (!string.IsNullOrWhiteSpace(CertificateIssuer))
                {
                    OtherDataStore["results.certificate-issuer"] = CertificateIssuer;
                }

                return (IReadOnlyDictionary<string, object>)OtherDataStore;
            }
        }

        public virtual IReadOnlyList<IStepResults> StepResults => _stepResults;

        /// <summary>
        /// The step goes to the end of the list, so it becomes CurrentStep; returning this instance
        /// lets calls be chained.
        /// </summary>
        public IMonitorTestResults AppendStep(IStepResults stepResult)
        {
            ValidationHelper.VerifyArgument(stepResult, nameof(stepResult));
            _stepResults.Add(stepResult);
            return this;
        }


        #endregion

        private List<IStepResults> _stepResults = new();
    }
}
