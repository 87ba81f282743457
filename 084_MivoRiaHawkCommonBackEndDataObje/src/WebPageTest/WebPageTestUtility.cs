/*
 * Provides a configuration switch for WPT waterfall storage and a generator for unique test keys.
 * AddParameters registers the switch so that a config value updates ActivateWaterfallStorage
 * through the callback. GenerateUniqueTestKey combines a readable time prefix with a hash of the
 * test identity.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using System;
using System.Text;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
    /// <summary>
    /// WebPageTestUtility is a library monitor utility mainly used by shared code and classes.
    /// </summary>
    public static class WebPageTestUtility
    {
        /// <summary>
        /// Whether to activate WPT waterfall storage.
        /// </summary>
        public static bool ActivateWaterfallStorage { get; set; } = true;
        private static readonly EncryptUtility EncryptHashMD5 = new EncryptUtility(EncryptUtility.Choice.MD5);

        private const string ParameterActivateWaterfallStorage = "WebPageTestUtility.ActivateWaterfallStorage";
        private const string ParameterActivateWaterfallStorageDescription = "If set, it'll activate storing JSON waterfall data in the WPT results.";
        private const bool ParameterActivateWaterfallStorageDefault = true;

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            parameters.Add(new BoolConfigParameter(ParameterActivateWaterfallStorage, ParameterActivateWaterfallStorageDescription, ParameterActivateWaterfallStorageDefault, x => ActivateWaterfallStorage = x));
        }

        private static string SAAS_PREFIX = "SaaS";

        public static string GenerateUniqueTestKey(DateTime utcTimestamp, int nodeId, int wptTestId, Int64 testId, Int64 deviceTypeId)
        {
            // The key is the UniqueMinute timestamp string minus its first two characters, then
            // "_SaaS_", then the hex MD5 of node, WPT test, test and device type ids plus the full
            // tick count. The prefix has minute resolution, while the ticks make the hash input
            // differ for any two distinct instants.
            var key = new StringBuilder();

            string timestampString = DateTimeUtility.GetString(utcTimestamp, DateTimeUtility.Format.UniqueMinute);
            key.Append(timestampString.Substring(2));
            key.Append("_");
            key.Append(SAAS_PREFIX);
            key.Append("_");

            String utcTime = $"{nodeId}/{wptTestId}/{testId}/{deviceTypeId}/{utcTimestamp.Ticks}";
            byte[] hash = EncryptHashMD5.Encrypt(utcTime);
            key.Append(StringUtility.ConvertByteArrayToHexString(hash));

            return key.ToString();
        }
    }
}
