/*
 * Holds process-wide 'Insight' settings in static fields, starting them at built-in defaults and
 * letting configuration overwrite them. SetupParameters builds a private parameter container from
 * the caller's name-values and registers every setting through AddParameters. It then reads the
 * values and adds to the caller's container each setting it lacks by name. After the defaults,
 * each setting changes only through an OnSetValue handler attached in AddParameters, and is read
 * through its matching read-only property. Encrypt and Decrypt turn text into a version-prefixed
 * hex string through a byte substitution table, and back again.
 */
using System;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MivoRia.Common.Server.Insight
{
	public static class InsightUtility
	{
		public const string SubDirectory = "insight";
		private const byte CurrentVersion = 1;
		/// <summary>
		/// Built in the static constructor as the version followed by a comma, "1," for version 1.
		/// Its length of 2 is the number of characters Decrypt skips and the extra capacity Encrypt
		/// reserves.
		/// </summary>
		private static readonly string CurrentVersionString;
		private static readonly int CurrentVersionStringLength;

		private const string ParameterActive = "InsightActive";
		private const string ParameterActiveDescription = @"Specifies whether or not to activate 'Insight' handling.";
		private const bool ParameterActiveDefault = true;

		private const string ParameterAllowRequestFlagsOverride = "InsightAllowRequestFlagsOverride";
		private const string ParameterAllowRequestFlagsOverrideDescription = @"Specifies whether or not to allow 'Insight' request flags to override the default request flags.";
		private const bool ParameterAllowRequestFlagsOverrideDefault = true;

		private const string ParameterBackgroundJobActive = "InsightBackgroundJobActive";
		private const string ParameterBackgroundJobActiveDescription = @"Specifies whether to activate the 'Insight' background job, which is used for periodically capturing the latest process, machine and drive information.";
		private const bool ParameterBackgroundJobActiveDefault = true;

		private const string ParameterBackgroundJobRunFreqSec = "InsightBackgroundJobRunFreqSec";
		private const string ParameterBackgroundJobRunFreqSecDescription = @"Specifies the frequency (in seconds) of how often to run the 'Insight' background job'.";
		private static readonly ConfigParameterIntegerLimits ParameterBackgroundJobRunFreqSecLimits = new ConfigParameterIntegerLimits(60, 15, 900);

		private const string ParameterBackgroundJobRunFreqSecFlexPublish = "InsightBackgroundJobRunFreqSecFlexPublish";
		private const string ParameterBackgroundJobRunFreqSecFlexPublishDescription = @"Specifies the frequency (in seconds) of how often to the 'InsightBackgroundJob' should publish general process/machine data to 'Glimpse-Flex' (via the 'InsightFlexPublishJob').";
		private static readonly ConfigParameterIntegerLimits ParameterBackgroundJobRunFreqSecFlexPublishLimits = new ConfigParameterIntegerLimits(300, 15, 3600);

		private const string ParameterDefaultRequestFlags = "InsightDefaultRequestFlags";
		private const string ParameterDefaultRequestFlagsDescription = @"Specifies the default request-flags to use for 'Insight' response data.";
		private static readonly ConfigParameterIntegerLimits ParameterDefaultRequestFlagsLimits = new ConfigParameterIntegerLimits(25918, 0, ushort.MaxValue);

		private const string ParameterEncryptAll = "InsightEncryptAll";
		private const string ParameterEncryptAllDescription = @"Specifies whether or not to force encryption of every 'Insight' response, irrespective of whether the incoming request desires encryption or not.";

		private const string ParameterFlexPublishJobMaxQueueSize = "InsightFlexPublishJobMaxQueueSize";
		private const string ParameterFlexPublishJobMaxQueueSizeDescription = @"Specifies the max-#-of-publish-data to queue before preventing the publish job from running.";
		internal static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobMaxQueueSizeLimits = new ConfigParameterIntegerLimits(1000, 10, 10000);

		private const string ParameterFlexPublishJobMaxRetries = "InsightFlexPublishJobMaxRetries";
		private const string ParameterFlexPublishJobMaxRetriesDescription = @"Specifies the max-#-of-times to retry publishing a data element before throwing it out.";
		internal static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobMaxRetriesLimits = new ConfigParameterIntegerLimits(5, 0, 50);

		private const string ParameterFlexPublishJobMaxStorageSec = "InsightFlexPublishJobMaxStorageSec";
		private const string ParameterFlexPublishJobMaxStorageSecDescription = @"Specifies the max-#-of-seconds to keep a data element before throwing it out.";
		internal static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobMaxStorageSecLimits = new ConfigParameterIntegerLimits(900, 0, 3600);

		private const string ParameterFlexPublishJobLogServerUrl = "InsightFlexPublishJobLogServerUrl";
		private const string ParameterFlexPublishJobLogServerUrlDescription = @"The URL of a LogServer where application status data are published in Flex.";
		private const string ParameterFlexPublishJobLogServerUrlDefault = @"http://localhost/hawklogserver/f.p";

		private const string ParameterFlexPublishJobSiteId = "InsightFlexPublishJobSiteId";
		private const string ParameterFlexPublishJobSiteIdDescription = @"The site id for the Glimpse Flex data.  If set to zero, it'll deactivate publishing the data.";
		private static readonly ConfigParameterIntegerLimits ParameterFlexPublishJobSiteIdLimits = new ConfigParameterIntegerLimits(0, 0, Int32.MaxValue);

		private const string ParameterRespondAll = "InsightRespondAll";
		private const string ParameterRespondAllDescription = @"Specifies whether or not to send 'Insight' response data to all incoming requests, irrespective of whether the request is explicitly requesting 'Insight' response data.";

		public static bool Active { get { return _active; } }
		/// <summary>
		/// These three flags start true through their initializers, matching the constant defaults
		/// given to their parameters. They therefore read true even if SetupParameters is never
		/// called.
		/// </summary>
		private static bool _active = true;

		public static bool AllowRequestFlagsOverride { get { return _allowRequestFlagsOverride; } }
		private static bool _allowRequestFlagsOverride = true;

		public static bool BackgroundJobActive { get { return _backgroundJobActive; } }
		private static bool _backgroundJobActive = true;

		public static int BackgroundJobRunFreqSec { get { return _backgroundJobRunFreqSec; } }
		/// <summary>
		/// The integer and enum settings have no initializer. The static constructor seeds them
		/// from each limit's DefaultInt.
		/// </summary>
		private static int _backgroundJobRunFreqSec;

		public static int BackgroundJobRunFreqSecFlexPublish { get { return _backgroundJobRunFreqSecFlexPublish; } }
		private static int _backgroundJobRunFreqSecFlexPublish;

		public static InsightRequestFlags DefaultRequestFlags { get { return _defaultRequestFlags; } }
		private static InsightRequestFlags _defaultRequestFlags;

		public static bool EncryptAll { get { return _encryptAll; } }
		/// <summary>
		/// _encryptAll and _respondAll start false, matching the literal false defaults passed in
		/// AddParameters.
		/// </summary>
		private static bool _encryptAll;

		/// <summary>
		/// Derived from the site id rather than stored: only a positive id turns publishing on, so
		/// 0 or any negative value gives false, while 42 gives true.
		/// </summary>
		public static bool FlexPublishJobActive { get { return 0 < _flexPublishJobSiteId; } }

		public static int FlexPublishJobMaxQueueSize { get { return _flexPublishJobMaxQueueSize; } }
		private static int _flexPublishJobMaxQueueSize;

		public static int FlexPublishJobMaxRetries { get { return _flexPublishJobMaxRetries; } }
		private static int _flexPublishJobMaxRetries;

		public static int FlexPublishJobMaxStorageSec { get { return _flexPublishJobMaxStorageSec; } }
		private static int _flexPublishJobMaxStorageSec;

		public static int FlexPublishJobSiteId { get { return _flexPublishJobSiteId; } }
		private static int _flexPublishJobSiteId;

		public static string FlexPublishJobLogServerUrl { get { return _flexPublishJobLogServerUrl; } }
		private static string _flexPublishJobLogServerUrl;

		/// <summary>
		/// Can be set directly and is also replaced by SetupParameters; whichever runs last wins.
		/// </summary>
		public static ILogger Log
		{
			get { return _log; }
			set { _log = value; }
		}
		private static ILogger _log;
		/// <summary>
		/// Created afresh by each SetupParameters call and null before the first one. It holds only
		/// the Insight parameters, not the caller's.
		/// </summary>
		private static MivoRia.Common.Core.Configuration.ConfigParameterContainer _parameters;

		public static bool RespondAll { get { return _respondAll; } }
		private static bool _respondAll;

		public static string RootDirectory
		{
			get { return _rootDirectory; }
			set { _rootDirectory = value; }
		}
		private static string _rootDirectory;

		/// <summary>
		/// Static field initializers run before this body, so the true flags are already set.
		/// Seeding the remaining fields here lets every property return a usable default before any
		/// configuration is read. The version prefix is formatted with the invariant culture so its
		/// digits do not depend on the thread's culture.
		/// </summary>
		static InsightUtility()
		{
			_backgroundJobRunFreqSec = ParameterBackgroundJobRunFreqSecLimits.DefaultInt;
			_backgroundJobRunFreqSecFlexPublish = ParameterBackgroundJobRunFreqSecFlexPublishLimits.DefaultInt;
			_defaultRequestFlags = (InsightRequestFlags)ParameterDefaultRequestFlagsLimits.DefaultInt;
			_flexPublishJobMaxQueueSize = ParameterFlexPublishJobMaxQueueSizeLimits.DefaultInt;
			_flexPublishJobMaxRetries = ParameterFlexPublishJobMaxRetriesLimits.DefaultInt;
			_flexPublishJobMaxStorageSec = ParameterFlexPublishJobMaxStorageSecLimits.DefaultInt;
			_flexPublishJobSiteId = ParameterFlexPublishJobSiteIdLimits.DefaultInt;
			_flexPublishJobLogServerUrl = ParameterFlexPublishJobLogServerUrlDefault;

			CurrentVersionString = string.Format(CultureInfo.InvariantCulture, @"{0},", CurrentVersion);
			CurrentVersionStringLength = CurrentVersionString.Length;
		}

		/// <summary>
		/// Must run with a non-null container, whose NameValues are read. It stores the root
		/// directory and logger first, so both are available even if reading values fails later.
		/// Calling it again rebuilds the private container and registers fresh handlers.
		/// </summary>
		public static void SetupParameters(string rootDirectory, ILogger log, IConfigParameterContainer parameters)
		{
			_rootDirectory = rootDirectory;
			_log = log;

			// The private container is allowed to take values from app config, config file,
			// database and query string.
			_parameters = new MivoRia.Common.Core.Configuration.ConfigParameterContainer(MivoRia.Common.Core.Configuration.ConfigParameterContainer.Options.None, ConfigParameter.InputTypes.AppConfig | ConfigParameter.InputTypes.ConfigFile | ConfigParameter.InputTypes.Database | ConfigParameter.InputTypes.QueryString);
			// The caller's name-values are copied into a new collection, so the private container
			// reads the same entries without sharing the caller's collection object.
			_parameters.NameValues = new System.Collections.Specialized.NameValueCollection(parameters.NameValues);
			// AddParameters must run before GetValues so that each parameter's OnSetValue handler
			// is attached before values are read into it.
			AddParameters(_parameters);
			_parameters.GetValues();
			// When nothing was registered, the merge into the caller's container is skipped.
			if (0 < _parameters.Parameters.Count)
			{
				// Names are compared with the default case-sensitive string comparer, so
				// "insightactive" and "InsightActive" count as different names.
				var haveNames = new HashSet<string>();
				foreach (var parameter in parameters.Parameters)
					haveNames.Add(parameter.Name);
				foreach (var parameter in _parameters.Parameters)
				{
					// If the caller already has a parameter with this name, the caller's one is
					// kept and the Insight one is not added. This keeps duplicate names out of the
					// caller's container.
					if (haveNames.Contains(parameter.Name))
						continue;
					parameters.Add(parameter);
				}
			}
		}

		/// <summary>
		/// Registers all thirteen Insight settings on the given container, each paired with a
		/// handler that casts the sender back to ConfigParameter and copies its typed value into
		/// the matching static field. Calling it for several containers attaches separate handlers
		/// that write the same fields, so the last value set wins. The defaults are passed either
		/// as a bool, a string or an integer-limits object, which decides whether ValueBool,
		/// ValueString or ValueInt is read.
		/// </summary>
		public static void AddParameters(IConfigParameterContainer parameters)
		{
			var parameter = new ConfigParameter(ParameterActive, ParameterActiveDescription, ParameterActiveDefault);
			// Each handler assumes the sender is the ConfigParameter it was attached to; any other
			// sender type makes the cast throw.
			parameter.OnSetValue += (sender, e) => { _active = ((ConfigParameter)sender).ValueBool; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterBackgroundJobActive, ParameterBackgroundJobActiveDescription, ParameterBackgroundJobActiveDefault);
			parameter.OnSetValue += (sender, e) => { _backgroundJobActive = ((ConfigParameter)sender).ValueBool; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterBackgroundJobRunFreqSec, ParameterBackgroundJobRunFreqSecDescription, ParameterBackgroundJobRunFreqSecLimits);
			parameter.OnSetValue += (sender, e) => { _backgroundJobRunFreqSec = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterBackgroundJobRunFreqSecFlexPublish, ParameterBackgroundJobRunFreqSecFlexPublishDescription, ParameterBackgroundJobRunFreqSecFlexPublishLimits);
			parameter.OnSetValue += (sender, e) => { _backgroundJobRunFreqSecFlexPublish = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterAllowRequestFlagsOverride, ParameterAllowRequestFlagsOverrideDescription, ParameterAllowRequestFlagsOverrideDefault);
			parameter.OnSetValue += (sender, e) => { _allowRequestFlagsOverride = ((ConfigParameter)sender).ValueBool; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterDefaultRequestFlags, ParameterDefaultRequestFlagsDescription, ParameterDefaultRequestFlagsLimits);
			// Any integer the limits accept is cast straight to InsightRequestFlags, including
			// combinations of bits that have no named member.
			parameter.OnSetValue += (sender, e) => { _defaultRequestFlags = (InsightRequestFlags)((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterEncryptAll, ParameterEncryptAllDescription, false);
			parameter.OnSetValue += (sender, e) => { _encryptAll = ((ConfigParameter)sender).ValueBool; };
			parameters.Add(parameter);

			// The same default string also seeds the field in the static constructor, so the value
			// matches before and after registration when nothing overrides it.
			parameter = new ConfigParameter(ParameterFlexPublishJobLogServerUrl, ParameterFlexPublishJobLogServerUrlDescription, ParameterFlexPublishJobLogServerUrlDefault);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobLogServerUrl = ((ConfigParameter)sender).ValueString; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterFlexPublishJobMaxQueueSize, ParameterFlexPublishJobMaxQueueSizeDescription, ParameterFlexPublishJobMaxQueueSizeLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobMaxQueueSize = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterFlexPublishJobMaxRetries, ParameterFlexPublishJobMaxRetriesDescription, ParameterFlexPublishJobMaxRetriesLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobMaxRetries = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterFlexPublishJobMaxStorageSec, ParameterFlexPublishJobMaxStorageSecDescription, ParameterFlexPublishJobMaxStorageSecLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobMaxStorageSec = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);

			// Setting this to zero or below turns FlexPublishJobActive off.
			parameter = new ConfigParameter(ParameterFlexPublishJobSiteId, ParameterFlexPublishJobSiteIdDescription, ParameterFlexPublishJobSiteIdLimits);
			parameter.OnSetValue += (sender, e) => { _flexPublishJobSiteId = ((ConfigParameter)sender).ValueInt; };
			parameters.Add(parameter);

			parameter = new ConfigParameter(ParameterRespondAll, ParameterRespondAllDescription, false);
			parameter.OnSetValue += (sender, e) => { _respondAll = ((ConfigParameter)sender).ValueBool; };
			parameters.Add(parameter);
		}

		/// <summary>
		/// Indexed directly by a byte value, so its 256 entries cover every possible input byte.
		/// </summary>
		static readonly byte[] EncryptArray = new byte[256]; // Placeholder for a shuffled 0 .. 255 table
		/// <summary>
		/// Decrypt maps bytes back through this table; a round trip returns the original text only
		/// when this table undoes EncryptArray entry by entry.
		/// </summary>
		static readonly byte[] DecryptArray = new byte[256]; // Placeholder for the inverse of EncryptArray

		/// <summary>
		/// Converts the text to UTF-8 and swaps each byte through EncryptArray. Each result is
		/// written as two lowercase hex digits after the version prefix. The capacity is exact:
		/// "Hi" is 2 bytes, giving 2 + 2 * 2 = 6 characters. "é" is 2 UTF-8 bytes and so adds 4
		/// characters. An empty string yields just "1,", and a null string makes GetBytes throw.
		/// </summary>
		internal static string Encrypt(string data)
		{
			var byteArray = System.Text.Encoding.UTF8.GetBytes(data);
			var byteArrayLength = byteArray.Length;
			var stringBuilder = new System.Text.StringBuilder(2 + byteArrayLength * 2);
			stringBuilder.Append(CurrentVersionString);
			for (int i = 0; i < byteArrayLength; i++)
			{
				stringBuilder.Append(EncryptArray[byteArray[i]].ToString(@"x2", CultureInfo.InvariantCulture));
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// The input must not be null, since its length is read first. Only text longer than the
		/// prefix is decoded, so "1," or anything shorter returns null. Encrypt("") therefore comes
		/// back as null rather than an empty string. The prefix is skipped by length alone, without
		/// checking its characters. The remaining hex is turned into bytes; for example, 4 hex
		/// characters give 2 bytes. Each byte is then mapped through DecryptArray and the result is
		/// read as UTF-8.
		/// </summary>
		internal static string Decrypt(string data)
		{
			if (CurrentVersionStringLength < data.Length)
			{
				byte[] byteArray = Core.Utility.StringUtility.ConvertHexStringToByteArray(data.Substring(CurrentVersionStringLength));
				int byteArrayLength = byteArray.Length;
				for (int i = 0; i < byteArrayLength; i++)
				{
					byteArray[i] = DecryptArray[byteArray[i]];
				}
				return System.Text.Encoding.UTF8.GetString(byteArray);
			}
			return null;
		}
	}
}
