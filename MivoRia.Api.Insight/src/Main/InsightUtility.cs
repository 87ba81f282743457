/*
 * Holds the process-wide configuration for Insight handling as static fields and offers a
 * reversible hex encoding for strings. SetupParameters stores the root directory and logger,
 * builds a private parameter container over a copy of the caller's name-value pairs, registers the
 * settings through AddParameters and reads them with GetValues. It then hands the caller any
 * setting it lacks. Each registered parameter carries an OnSetValue handler that writes its value
 * into the matching static field, which the read-only properties expose. Encrypt and Decrypt share
 * a version prefix computed once in the static constructor and two 256-entry byte tables.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;
using MivoRia.Api.Insight.Core;

using ILogger = MivoRia.Common.Interfaces.Core.ILogger;

namespace MivoRia.Api.Insight.Main
{
	public static class InsightUtility
	{
		#region Members

		public const string SubDirectory = "insight";

		/// <summary>
		/// Version tag written in front of every encoded string; the static constructor turns it
		/// into the text prefix that Decrypt later skips.
		/// </summary>
		private const byte CurrentVersion = 1;
		/// <summary>
		/// Not a const because string.Format with the invariant culture is a runtime call; Decrypt
		/// skips exactly CurrentVersionStringLength characters.
		/// </summary>
		private static readonly string CurrentVersionString;
		private static readonly int CurrentVersionStringLength;

		private const string ParameterActive = "InsightActive";
		private const string ParameterActiveDescription = "Specifies whether or not to activate 'Insight' handling.";
		private const bool ParameterActiveDefault = true;

		private const string ParameterAllowRequestFlagsOverride = "InsightAllowRequestFlagsOverride";
		private const string ParameterAllowRequestFlagsOverrideDescription = "Specifies whether or not to allow 'Insight' request flags to override the default request flags.";
		private const bool ParameterAllowRequestFlagsOverrideDefault = true;

		private const string ParameterBackgroundJobActive = "InsightBackgroundJobActive";
		private const string ParameterBackgroundJobActiveDescription = "Specifies whether to activate the 'Insight' background job, which is used for periodically capturing the latest process, machine and drive information.";
		private const bool ParameterBackgroundJobActiveDefault = true;

		private const string ParameterBackgroundJobRunFreqSec = "InsightBackgroundJobRunFreqSec";
		private const string ParameterBackgroundJobRunFreqSecDescription = "Specifies the frequency (in seconds) of how often to run the 'Insight' background job'.";
		/// <summary>
		/// Each limits object supplies DefaultInt, which seeds the backing field below so the
		/// property has a value even before SetupParameters runs.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterBackgroundJobRunFreqSecLimits = new ConfigParameterIntegerLimits(60, 15, 900);

		private const string ParameterBackgroundJobRunFreqSecFlexPublish = "InsightBackgroundJobRunFreqSecFlexPublish";
		private const string ParameterBackgroundJobRunFreqSecFlexPublishDescription = "Specifies the frequency (in seconds) of how often to the 'InsightBackgroundJob' should publish general process/machine data to 'Glimpse-Flex' (via the 'InsightFlexPublishJob').";
		private static readonly ConfigParameterIntegerLimits ParameterBackgroundJobRunFreqSecFlexPublishLimits = new ConfigParameterIntegerLimits(300, 15, 3600);

		private const string ParameterDefaultRequestFlags = "InsightDefaultRequestFlags";
		private const string ParameterDefaultRequestFlagsDescription = "Specifies the default request-flags to use for 'Insight' response data.";
		private static readonly ConfigParameterIntegerLimits ParameterDefaultRequestFlagsLimits = new ConfigParameterIntegerLimits(25918, 0, 65535);

		private const string ParameterEncryptAll = "InsightEncryptAll";
		private const string ParameterEncryptAllDescription = "Specifies whether or not to force encryption of every 'Insight' response, irrespective of whether the incoming request desires encryption or not.";

		private const string ParameterFlexPublishJobMaxQueueSize = "InsightFlexPublishJobMaxQueueSize";
		private const string ParameterFlexPublishJobMaxQueueSizeDescription = "Specifies the max-#-of-publish-data to queue before preventing the publish job from running.";
		/// <summary>
		/// These limits are internal rather than private, so other code in the assembly can read
		/// them directly.
		/// </summary>
		internal static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobMaxQueueSizeLimits = new ConfigParameterIntegerLimits(1000, 10, 10000);

		private const string ParameterFlexPublishJobMaxRetries = "InsightFlexPublishJobMaxRetries";
		private const string ParameterFlexPublishJobMaxRetriesDescription = "Specifies the max-#-of-times to retry publishing a data element before throwing it out.";
		internal static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobMaxRetriesLimits = new ConfigParameterIntegerLimits(5, 0, 50);

		private const string ParameterFlexPublishJobMaxStorageSec = "InsightFlexPublishJobMaxStorageSec";
		private const string ParameterFlexPublishJobMaxStorageSecDescription = "Specifies the max-#-of-seconds to keep a data element before throwing it out.";
		internal static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobMaxStorageSecLimits = new ConfigParameterIntegerLimits(900, 0, 3600);

		private const string ParameterFlexPublishJobLogServerUrl = "InsightFlexPublishJobLogServerUrl";
		private const string ParameterFlexPublishJobLogServerUrlDescription = "The URL of a LogServer where application status data are published in Flex.";
		private const string ParameterFlexPublishJobLogServerUrlDefault = "http://localhost/hawklogserver/f.p";

		private const string ParameterFlexPublishJobSiteId = "InsightFlexPublishJobSiteId";
		private const string ParameterFlexPublishJobSiteIdDescription = "The site id for the Glimpse Flex data.  If set to zero, it'll deactivate publishing the data.";
		/// <summary>
		/// The site id doubles as the on/off switch: FlexPublishJobActive is true only for a value
		/// above zero.
		/// </summary>
		private static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobSiteIdLimits = new ConfigParameterIntegerLimits(0, 0, int.MaxValue);

		private const string ParameterRespondAll = "InsightRespondAll";
		private const string ParameterRespondAllDescription = "Specifies whether or not to send 'Insight' response data to all incoming requests, irrespective of whether the request is explicitly requesting 'Insight' response data.";

		/// <summary>
		/// These starting values match the true defaults passed to their parameters, so the
		/// properties answer the same way when SetupParameters is never called.
		/// </summary>
		private static bool _active = true;
		private static bool _allowRequestFlagsOverride = true;
		private static bool _backgroundJobActive = true;
		/// <summary>
		/// Private container built by SetupParameters; it owns the parameter objects whose handlers
		/// update the fields below.
		/// </summary>
		private static MivoRia.Api.Insight.Core.ConfigParameterContainer _parameters;
		private static ILogger _log;
		private static InsightRequestFlags _defaultRequestFlags = (InsightRequestFlags) ParameterDefaultRequestFlagsLimits.DefaultInt;
		private static int _backgroundJobRunFreqSec = ParameterBackgroundJobRunFreqSecLimits.DefaultInt;
		private static int _backgroundJobRunFreqSecFlexPublish = ParameterBackgroundJobRunFreqSecFlexPublishLimits.DefaultInt;
		private static int _flexPublishJobMaxQueueSize = ParameterFlexPublishJobMaxQueueSizeLimits.DefaultInt;
		private static int _flexPublishJobMaxRetries = ParameterFlexPublishJobMaxRetriesLimits.DefaultInt;
		private static int _flexPublishJobMaxStorageSec = ParameterFlexPublishJobMaxStorageSecLimits.DefaultInt;
		private static int _flexPublishJobSiteId = ParameterFlexPublishJobSiteIdLimits.DefaultInt;
		private static string _flexPublishJobLogServerUrl = ParameterFlexPublishJobLogServerUrlDefault;
		/// <summary>
		/// _encryptAll and _respondAll start as false, matching the false defaults their parameters
		/// receive in AddParameters.
		/// </summary>
		private static bool _encryptAll;
		private static bool _respondAll;
		private static string _rootDirectory;

		// Placeholder: supply the 256-entry substitution table.
		private static readonly byte[] EncryptArray = new byte[256];

		// Placeholder: supply the inverse of the substitution table.
		private static readonly byte[] DecryptArray = new byte[256];

		#endregion

		#region Properties

		public static bool Active
		{
			get { return _active; }
		}

		public static bool AllowRequestFlagsOverride
		{
			get { return _allowRequestFlagsOverride; }
		}

		public static bool BackgroundJobActive
		{
			get { return _backgroundJobActive; }
		}

		public static int BackgroundJobRunFreqSec
		{
			get { return _backgroundJobRunFreqSec; }
		}

		public static int BackgroundJobRunFreqSecFlexPublish
		{
			get { return _backgroundJobRunFreqSecFlexPublish; }
		}

		public static InsightRequestFlags DefaultRequestFlags
		{
			get { return _defaultRequestFlags; }
		}

		public static bool EncryptAll
		{
			get { return _encryptAll; }
		}

		public static bool FlexPublishJobActive
		{
			// Derived on every read rather than stored: a site id of 0 gives false, 42 gives true.
			get { return (0 < _flexPublishJobSiteId); }
		}

		public static int FlexPublishJobMaxQueueSize
		{
			get { return _flexPublishJobMaxQueueSize; }
		}

		public static int FlexPublishJobMaxRetries
		{
			get { return _flexPublishJobMaxRetries; }
		}

		public static int FlexPublishJobMaxStorageSec
		{
			get { return _flexPublishJobMaxStorageSec; }
		}

		public static int FlexPublishJobSiteId
		{
			get { return _flexPublishJobSiteId; }
		}

		public static string FlexPublishJobLogServerUrl
		{
			get { return _flexPublishJobLogServerUrl; }
		}

		/// <summary>
		/// Also assigned by SetupParameters; setting it afterwards replaces the logger for every
		/// caller of this static class.
		/// </summary>
		public static ILogger Log
		{
			get { return _log; }
			set { _log = value; }
		}

		public static bool RespondAll
		{
			get { return _respondAll; }
		}

		/// <summary>
		/// Set by SetupParameters or directly; nothing here checks the path.
		/// </summary>
		public static string RootDirectory
		{
			get { return _rootDirectory; }
			set { _rootDirectory = value; }
		}
		#endregion

		#region Initialization

		static InsightUtility()
		{
			// For version 1 this yields the prefix "1," with length 2, which Encrypt writes and
			// Decrypt skips.
			CurrentVersionString = string.Format(CultureInfo.InvariantCulture, "{0},", CurrentVersion);
			CurrentVersionStringLength = CurrentVersionString.Length;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Expects a non-null container whose NameValues holds the raw configuration; rootDirectory
		/// and log are stored as given. Calling it again builds a fresh private container and
		/// re-reads every setting into the static fields.
		/// </summary>
		public static void SetupParameters(string rootDirectory, ILogger log, MivoRia.Common.Interfaces.Core.IConfigParameterContainer parameters)
		{
			_rootDirectory = rootDirectory;
			_log = log;

			_parameters = new MivoRia.Api.Insight.Core.ConfigParameterContainer(MivoRia.Api.Insight.Core.ConfigParameterContainer.Options.None, MivoRia.Api.Insight.Core.ConfigParameter.InputTypes.All);
			// Copies the caller's pairs into a new collection, so the private container reads the
			// same settings without sharing the caller's collection instance.
			_parameters.NameValues = new NameValueCollection(parameters.NameValues);

			// The parameters and their OnSetValue handlers have to be in place before GetValues
			// runs, or no configured value would reach the static fields.
			AddParameters(_parameters);

			_parameters.GetValues();

			// Nothing is copied to the caller when no parameter was registered.
			if (0 < _parameters.Parameters.Count)
			{
				// Copy our own parameters over to the given container, unless it already holds them...

				// Step 1: Create a set of the given parameter names (that were passed in from the parent)...
				HashSet<string> parameterNames = new HashSet<string>();
				// Collecting the names first makes the check below a hash lookup instead of a scan
				// of the parent for every parameter.
				foreach (MivoRia.Common.Interfaces.Core.IConfigParameter parameter in parameters.Parameters)
					parameterNames.Add(parameter.Name);

				// Step 2: If a given parameter doesn't exist in the parent container, copy it over...
				foreach (MivoRia.Common.Interfaces.Core.IConfigParameter parameter in _parameters.Parameters)
				{
					// A name the caller already holds is left alone, so the caller's own parameter
					// wins and no duplicate is added. For example, if the caller already has
					// InsightActive, only the other parameters are copied.
					if (false == parameterNames.Contains(parameter.Name))
						parameters.Add(parameter);
				}
			}
		}

		/// <summary>
		/// Public so a caller can register the same settings on its own container. Whichever
		/// container raises OnSetValue, every handler writes to this class's static fields.
		/// </summary>
		public static void AddParameters(MivoRia.Common.Interfaces.Core.IConfigParameterContainer parameters)
		{
			MivoRia.Api.Insight.Core.ConfigParameter parameter;

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterActive, ParameterActiveDescription, ParameterActiveDefault);
			// The handler reads the new value from sender cast back to ConfigParameter. Each
			// setting below repeats this, choosing ValueBool, ValueInt or ValueString to match its
			// field.
			parameter.OnSetValue += (sender, e) => { _active = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueBool; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterBackgroundJobActive, ParameterBackgroundJobActiveDescription, ParameterBackgroundJobActiveDefault);
			parameter.OnSetValue += (sender, e) => { _backgroundJobActive = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueBool; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterBackgroundJobRunFreqSec, ParameterBackgroundJobRunFreqSecDescription, ParameterBackgroundJobRunFreqSecLimits);
			parameter.OnSetValue += (sender, e) => { _backgroundJobRunFreqSec = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterBackgroundJobRunFreqSecFlexPublish, ParameterBackgroundJobRunFreqSecFlexPublishDescription, ParameterBackgroundJobRunFreqSecFlexPublishLimits);
			parameter.OnSetValue += (sender, e) => { _backgroundJobRunFreqSecFlexPublish = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterAllowRequestFlagsOverride, ParameterAllowRequestFlagsOverrideDescription, ParameterAllowRequestFlagsOverrideDefault);
			parameter.OnSetValue += (sender, e) => { _allowRequestFlagsOverride = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueBool; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterDefaultRequestFlags, ParameterDefaultRequestFlagsDescription, ParameterDefaultRequestFlagsLimits);
			// The integer is cast straight to InsightRequestFlags, so any value the limits admit
			// becomes a flags value bit for bit.
			parameter.OnSetValue += (sender, e) => { _defaultRequestFlags = (InsightRequestFlags) ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueInt; };
			parameters.Add(parameter);

			// False is passed inline as the default, so these two booleans start off unless
			// configuration turns them on.
			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterEncryptAll, ParameterEncryptAllDescription, false);
			parameter.OnSetValue += (sender, e) => { _encryptAll = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueBool; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterFlexPublishJobLogServerUrl, ParameterFlexPublishJobLogServerUrlDescription, ParameterFlexPublishJobLogServerUrlDefault);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobLogServerUrl = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueString; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterFlexPublishJobMaxQueueSize, ParameterFlexPublishJobMaxQueueSizeDescription, ParameterFlexPublishJobMaxQueueSizeLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobMaxQueueSize = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterFlexPublishJobMaxRetries, ParameterFlexPublishJobMaxRetriesDescription, ParameterFlexPublishJobMaxRetriesLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobMaxRetries = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterFlexPublishJobMaxStorageSec, ParameterFlexPublishJobMaxStorageSecDescription, ParameterFlexPublishJobMaxStorageSecLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobMaxStorageSec = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterFlexPublishJobSiteId, ParameterFlexPublishJobSiteIdDescription, ParameterFlexPublishJobSiteIdLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobSiteId = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new MivoRia.Api.Insight.Core.ConfigParameter(ParameterRespondAll, ParameterRespondAllDescription, false);
			parameter.OnSetValue += (sender, e) => { _respondAll = ((MivoRia.Api.Insight.Core.ConfigParameter) sender).ValueBool; };
			parameters.Add(parameter);
		}

		/// <summary>
		/// Maps each UTF-8 byte through EncryptArray and writes it as two lowercase hex digits
		/// after the version prefix. For example, "Hi" is 2 bytes and yields "1," plus 4 hex
		/// characters, 6 in all.
		/// </summary>
		internal static string Encrypt(string data)
		{
			// Non-ASCII characters become several bytes, so the output length follows the byte
			// count, not the character count.
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			int count = bytes.Length;

			// The capacity of 2 + 2 × count fits the two-character prefix plus two hex digits per
			// byte exactly, so the builder never grows.
			StringBuilder builder = new StringBuilder(2 + (count * 2));
			builder.Append(CurrentVersionString);

			for (int index = 0; index < count; ++index)
				builder.Append(EncryptArray[bytes[index]].ToString("x2", CultureInfo.InvariantCulture));

			return builder.ToString();
		}

		/// <summary>
		/// Reverses Encrypt: it drops the prefix by length, parses the hex back to bytes, maps each
		/// byte through DecryptArray and decodes UTF-8. The prefix is skipped, not compared, so any
		/// leading characters of that length are accepted.
		/// </summary>
		internal static string Decrypt(string data)
		{
			// Input no longer than the prefix, such as "" or "1,", returns null. So an empty
			// original string encodes to "1," but decodes to null, not "".
			if (CurrentVersionStringLength >= data.Length)
				return null;

			byte[] bytes = StringUtility.ConvertHexStringToByteArray(data.Substring(CurrentVersionStringLength));
			int count = bytes.Length;
			// Bytes are replaced in place, reusing the array returned by the hex parser.
			for (int index = 0; index < count; ++index)
				bytes[index] = DecryptArray[bytes[index]];

			return Encoding.UTF8.GetString(bytes);
		}
		#endregion
	}
}
