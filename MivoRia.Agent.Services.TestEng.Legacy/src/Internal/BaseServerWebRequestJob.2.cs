/*
 * Builds the identifier headers sent with legacy Core service requests and keeps the activation
 * token they depend on in step with server responses. The token is loaded from the secured store
 * when the type initializes, and the identifiers are rebuilt at most once per five-minute bucket
 * of the request minute, or whenever a response brings a new token. Static state is shared by all
 * instances and guarded by one lock.
 */
using System;
using System.Globalization;

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Data;
using MivoRia.Common.Core.Utility;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
	/// <summary>
	/// NOTE: this is a DEFUNCT legacy Core service web request job base class now obsoleted and superceded by a new commENG counterpart "BaseServerWebRequestJob2"
	/// used by the new ScheduleJob and corrsponding result submission jobs that upladdress the replaced/obsolete Core services
	/// </summary>
	internal abstract class BaseServerWebRequestJob : BaseWinHttpWebRequestJob
	{
		#region HTTP Header Creation
		private const string ActivationTokenRegistryKey = "MostRecentSchedulerToken"; //NOTE: encypted registry settings must be added to both Agent and EngineCo processes
		private const int MemoizeMinutes = 5;

		private static int _prevUtcMinute;
		private static object _lockHttpHeaderIdentifiers;
		private static string _httpHeaderIdentifiers;
		private static string _httpHeaderActivationToken;

		static BaseServerWebRequestJob()
		{
			_lockHttpHeaderIdentifiers = new object();
			// Any exception while loading the token or building the headers is caught, so the type
			// still initializes, possibly with a null token and null identifiers.
			try
			{
				_httpHeaderActivationToken = SecurityUtility.GetSecuredCredentials(ActivationTokenRegistryKey);
				MemoizeHttpRequestHeaders();
			}
			catch (Exception)
			{ } //NOTE: swalow exceptions and ignore errors for now
		}
		#endregion

		protected BaseServerWebRequestJob(string timeIntervalKey, string serverUrl)
			: base(timeIntervalKey, serverUrl)
		{ }

		/// <summary>
		/// Returns an empty string for null; otherwise e.g. "id=42, m=3, w=&lt;timestamp&gt;, ", or
		/// "inst=7, m=3, d=2, " for instantaneous results.
		/// </summary>
		internal static string GetJobDetails(Results result, bool applyTrailingComma = true)
		{
			var details = string.Empty;

			if (result != null)
			{
				if (!result.IsInstantaneous)
				{
					details = GetJobDetails(result.TestId, result.MonitorTypeValue, result.ReportTimestamp, applyTrailingComma);
				}
				else
				{
					details = string.Format(CultureInfo.InvariantCulture, "inst={0}, m={1}, d={2}{3}",
						result.InstantaneousId, (int)result.MonitorTypeValue, result.DivisionId, applyTrailingComma ? ", " : string.Empty);
				}
			}

			return details;
		}
		internal static string GetJobDetails(long testId, AvailableMonitorType monitorType, DateTime reportTimestamp, 
			bool applyTrailingComma = true)
		{
			return string.Format(CultureInfo.InvariantCulture, "id={0}, m={1}, w={2}{3}",
				testId, (int)monitorType, DateTimeUtility.GetString(reportTimestamp, DateTimeUtility.Format.DefaultSortString), applyTrailingComma ? ", " : string.Empty);
		}

		protected static void MemoizeHttpRequestHeaders()
		{
			_httpHeaderIdentifiers = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier();
			// The MAC-address identifier is derived from the token, so it must be rebuilt whenever
			// the token changes; a null token is passed as "".
			_httpHeaderIdentifiers += HttpHeaderUtility.CreateSimpleEncryptedHeaderMACAddressIdentifier(_httpHeaderActivationToken ?? "");
		}

		protected override string GetNextWebRequestHeaders()
		{
			string httpHeaderId = null;
			var utcNow = StartRequestTimeUtc;
			var utcMinute = utcNow.Minute;

			//if it is expired then create new info
			lock (_lockHttpHeaderIdentifiers)
			{
				// Minutes fall into buckets of five, e.g. 12 and 14 share bucket 2 and reuse the
				// cached value, while 15 moves to bucket 3 and rebuilds it. Only the minute is
				// compared, so a request in the same bucket of a later hour also reuses it. Since
				// _prevUtcMinute starts at 0, a first request in minutes 0–4 uses the value built
				// by the static constructor.
				if (utcMinute / MemoizeMinutes != _prevUtcMinute / MemoizeMinutes)
				{
					_prevUtcMinute = utcMinute;
					MemoizeHttpRequestHeaders();
				}

				httpHeaderId = _httpHeaderIdentifiers;
			}
			return httpHeaderId;
		}

		protected override bool ValidateResponseData(byte[] responseData)
		{
			UpdateActivationTokenFromResponseHeaders();
			return true;
		}

		protected void UpdateActivationTokenFromResponseHeaders()
		{
			var statusString = WinHttpObject.GetResponseHeader("CPS");
			if (statusString != null)
			{
				// Skips the "CPS" prefix plus one separator character; int.Parse throws if the
				// rest is not an integer.
				var statusCode = (AvailableSchedulerStatusCode)int.Parse(statusString.Substring("CPS".Length + 1).Trim());
				Log?.Warn("CPS Status: " + new ScheduleServerException(statusCode).Message);
			}

			var activationToken = WinHttpObject.GetResponseHeader("CPT");
			// The value must be longer than the prefix plus separator, so that a non-empty token
			// remains.
			if (!string.IsNullOrEmpty(activationToken) && "CPT".Length + 1 < activationToken.Length)
			{
				activationToken = activationToken.Substring("CPT".Length + 1).Trim();
				lock (_lockHttpHeaderIdentifiers)
				{
					// The token is persisted and the headers rebuilt only when it differs from the
					// cached token.
					if (activationToken != _httpHeaderActivationToken)
					{
						_httpHeaderActivationToken = activationToken;
						SecurityUtility.WriteCredentialsToRegistryStore(ActivationTokenRegistryKey, activationToken);
						Log?.Info("MostRecentSchedulerToken Updated.");
						MemoizeHttpRequestHeaders();
					}
				}
			}
		}
	}
}
