using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Tools;

namespace MivoRia.Agent.Monitor.Sdk.Entities
{
	/// <summary>
	/// The object representing a monitor test results for a given step (tx).
	/// </summary>
	/// <seealso cref="MivoRia.Agent.Monitor.Domain.Entities.IMonitorTestResults" />
	/// <idtype />
	public class MonitorTestResults: IMonitorTestResults
	{
		/// <summary>
		/// The other data store.
		/// </summary>
		protected IDictionary<string, object> OtherDataStore { get; private set; }
		
		/// <summary>
		/// Gets the number of step results the ITestResults contains.
		/// </summary>
		/// <value>The count of step results.</value>
		public int CountSteps => _stepResults.Count;

		/// <summary>
		/// The Current step.
		/// </summary>
		/// <value>The current step results.</value>
		public IStepResults CurrentStep
		{
			get
			{
				// Reading the current step before any AppendStep throws rather than returning
				// null.
				if (_stepResults.Count == 0)
				{
					throw new InvalidOperationException("the step results collection is empty");
				}

				// The current step is always the most recently appended one.
				return _stepResults.Last();
			}
		}
		
		/// <summary>
		/// The certificate expire date.
		/// </summary>
		public DateTime? CertificateExpireDate { get; set; }
		
		/// <summary>
		/// The certificate issuer.
		/// </summary>
		public string CertificateIssuer { get; set; }
		
		/// <summary>
		/// From a global viewpoint (the perspective of the test itself), there can be a set of error codes
		/// (some come from failures in individual steps (tx) and some others might occur from within the agent execution) and error details captured in the JobResults upon failure.
		/// Please consider ErrorCode/ErrorDetails.
		/// </summary>
		public string ErrorCode { get; set; }
		
		/// <summary>
		/// From a global viewpoint (the perspective of the test itself), there can be a set of error codes
		/// (some come from failures in individual steps (tx) and some others might occur from within the agent execution) and error details captured in the JobResults upon failure.
		/// Please consider ErrorCode/ErrorDetails.
		/// </summary>
		public string ErrorDetails { get; set; }

		/// <summary>
		/// Gets the OtherData dictionary (read-only dictionary suitable for serialization).
		/// </summary>
		/// <value>The Other Data store.</value>
		public virtual IReadOnlyDictionary<string, object> OtherData
		{
			get
			{
				// Only the dictionary is created once here; the entries below are rewritten on
				// every read.
				if (OtherDataStore == null)
				{
					OtherDataStore = new Dictionary<string, object>();
				}

				// A changed value overwrites its key on the next read, but a value cleared to null
				// or empty leaves the old entry in place.
				if (!string.IsNullOrEmpty(ErrorCode))
				{
					OtherDataStore["common.results.error-code"] = ErrorCode;
				}

				if (!string.IsNullOrEmpty(ErrorDetails))
				{
					OtherDataStore["common.results.tx.error-details"] = ErrorDetails;
				}

				if (CertificateExpireDate.HasValue)
				{
					OtherDataStore["results.certificate-expire-date"] = CertificateExpireDate.Value;
				}

				// An issuer made only of whitespace counts as absent, unlike the error fields,
				// which only skip null or empty.
				if (!string.IsNullOrWhiteSpace(CertificateIssuer))
				{
					OtherDataStore["results.certificate-issuer"] = CertificateIssuer;
				}

				return OtherDataStore as IReadOnlyDictionary<string, object>;
			}
		}
		
		/// <summary>
		/// Gets the step results.
		/// </summary>
		/// <value>The step results.</value>
		public virtual IReadOnlyList<IStepResults> StepResults => _stepResults;

		/// <summary>
		/// The step results
		/// </summary>
		private List<IStepResults> _stepResults = new List<IStepResults>();

		/// <summary>
		/// Appends the step.
		/// </summary>
		/// <param name="stepResult">The step result.</param>
		/// <returns>IMonitorTestResults.</returns>
		public IMonitorTestResults AppendStep(IStepResults stepResult)
		{
			// The argument goes through VerifyArgument before it is added, and steps keep their
			// append order.
			ValidationHelper.VerifyArgument(stepResult, nameof(stepResult));
			_stepResults.Add(stepResult);
			return this;
		}
	}
}
