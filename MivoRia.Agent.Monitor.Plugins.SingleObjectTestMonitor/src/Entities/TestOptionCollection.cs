/*
 * Keeps test options in two lists, step-level and transaction-level, and answers typed lookups in
 * which a step value overrides a transaction value of the same name. Options enter through
 * AddToStep and AddToTransaction. ConsolidateStepLevelData promotes step options to Applicable,
 * and ClearPreviousStepData drops or promotes them again; most getters read only Applicable
 * entries. Values are stored as strings and converted on read to bool, int, a byte limit or
 * decoded Base64. A malformed value therefore throws when it is looked up, not when it is added.
 */
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using Bytes = MivoRia.Agent.Domain.ValueTypes.General.Bytes;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Entities
{
    /// <summary>
    /// Visibility state of a step option: New entries are pending and skipped by default lookups,
    /// while Applicable entries are read.
    /// </summary>
    internal enum OptionType
    {
        New = 0,
        Applicable = 1
    }

    internal class TestOptionCollection : ITestOptionCollection
    {
        #region Private Properties
        /// <summary>
        /// Order matters here, because lookups take the last matching entry, so a later add with
        /// the same name wins.
        /// </summary>
        private List<TestOption> StepTestOptions { set; get; } = new List<TestOption>();
        /// <summary>
        /// Consulted only when the step list has no match. Lookups here match Applicable entries
        /// only, so an option added with the constructor's default New state is never found.
        /// </summary>
        private List<TestOption> TransactionTestOptions { set; get; } = new List<TestOption>();
        #endregion

        public void AddToStep(TestOption testOption)
        {
            StepTestOptions.Add(testOption);
        }

        public void AddToTransaction(TestOption testOption)
        {
            TransactionTestOptions.Add(testOption);
        }

        /// <summary>
        /// Removes the entries that are already Applicable first, then promotes every remaining New
        /// entry. Example: [A Applicable, B New] becomes [B Applicable]. Running the two steps the
        /// other way round would delete every entry.
        /// </summary>
        public void ClearPreviousStepData()
        {
            StepTestOptions.RemoveAll(option => option.OptionType == OptionType.Applicable);

            foreach (var stepTestOption in StepTestOptions)
            {
                stepTestOption.OptionType = OptionType.Applicable;
            }
        }

        public void ClearTransactionLevelData()
        {
            TransactionTestOptions.Clear();
        }

        /// <summary>
        /// Promotes each New step option to Applicable, except those named reservedOptionName
        /// (compared case-insensitively), which stay New. A later ClearPreviousStepData keeps those
        /// and promotes them. Entries that are already Applicable are left untouched.
        /// </summary>
        public void ConsolidateStepLevelData(string reservedOptionName)
        {
            foreach (var testOption in StepTestOptions.Where(opt =>
                         opt.OptionType == OptionType.New &&
                         !opt.Name.Equals(reservedOptionName, StringComparison.InvariantCultureIgnoreCase)))
            {
                testOption.OptionType = OptionType.Applicable;
            }
        }

        #region Public Methods
        public int? GetConnectTimeout()
        {
            return GetIntegerValue("common.test.web.connect-timeout");
        }

        public bool? GetIgnore4xx5xxErrorsFlag()
        {
            return GetBooleanValue("test.web.flags.ignore-response-code-failures");
        }
        
        public bool? UseIpv6()
        {
            return GetBooleanValue("test.common.use-ipv6");
        }

        /// <summary>
        /// The only getter that reads New step entries, so it sees the child flag before
        /// consolidation; its transaction fallback still reads Applicable entries.
        /// </summary>
        public bool? GetIsChildFlag()
        {
            return GetBooleanValue("common.test.flag.get-child", OptionType.New);
        }

        public bool? GetHstsFlag()
        {
            return GetBooleanValue("common.test.web.enforce-hsts");
        }

        /// <summary>
        /// String getters all follow the same rule: the step value if one exists, otherwise the
        /// transaction value, otherwise null. An empty string is returned as it is.
        /// </summary>
        public string GetHttpMethod()
        {
            return StepTestOptions.GetOptionValue("common.test.web.http-request-method") ?? TransactionTestOptions.GetOptionValue("common.test.web.http-request-method");
        }

        public string GetAuthenticationSchemes()
        {
            return StepTestOptions.GetOptionValue("test.common.authentication-method") ?? TransactionTestOptions.GetOptionValue("test.common.authentication-method");
        }

        public string GetDnsAddressSelectionStrategy()
        {
            return StepTestOptions.GetOptionValue("common.test.dns-addr-select-strategy") ?? TransactionTestOptions.GetOptionValue("common.test.dns-addr-select-strategy");
        }

        public bool? GetIgnoreRedirectionFlag()
        {
            return GetBooleanValue("test.web.flags.ignore-redirections");
        }

        public bool? GetIgnoreSslErrorsFlag()
        {
            return GetBooleanValue("common.test.flag.ignore-ssl-errors");
        }

        public int? GetHttpVersion()
        {
            return GetIntegerValue("test.web.flags.http-protocol-version");
        }

        /// <summary>
        /// No option gives null. A negative value such as -1 becomes Bytes.Invalid and is reported
        /// as int.MaxValue. Any other value is cast back from Bytes to int.
        /// </summary>
        public int? GetMaxBytesPerUrl()
        {
            Bytes? limit = GetBytesValue( "common.test.max-bytes-request" );

            if( limit == null )
            {
                return null;
            }

            if( limit == Bytes.Invalid )
            {
                return int.MaxValue;
            }

            return (int)limit.Value;
        }

        public int? GetMaxBytesPerTest()
        {
            Bytes? limit = GetBytesValue( "common.test.max-downloads-bytes" );

            if( limit == null )
            {
                return null;
            }

            if( limit == Bytes.Invalid )
            {
                return int.MaxValue;
            }

            return (int)limit.Value;
        }

        public int? GetMaxLogDumpLength()
        {
            return GetIntegerValue("common.test.max-log-dump-length");
        }

        public int? GetMaxRedirectionsAllowed()
        {
            return GetIntegerValue("common.test.web.max-redirections-allowed");
        }

        public int? GetMaxResponseHeaderLengthAllowed()
        {
            return GetIntegerValue("common.test.web.max-response-header-length");
        }

        public int? GetMaxStepTime()
        {
            return GetIntegerValue("common.test.max-step-time");
        }

        public int? GetBypassRegexTimeout()
        {
            return GetIntegerValue("test.proxy.bypass-regex-timeout");
        }

        public string GetPassword()
        {
            return StepTestOptions.GetOptionValue("common.test.auth-password") ?? TransactionTestOptions.GetOptionValue("common.test.auth-password");
        }

        public string GetProxyPassword()
        {
            return StepTestOptions.GetOptionValue("test.proxy.password") ?? TransactionTestOptions.GetOptionValue("test.proxy.password");
        }

        public string GetFixedProxyHttp()
        {
            return StepTestOptions.GetOptionValue("test.proxy.http") ?? TransactionTestOptions.GetOptionValue("test.proxy.http");
        }

        public string GetFixedProxyHttps()
        {
            return StepTestOptions.GetOptionValue("test.proxy.https") ?? TransactionTestOptions.GetOptionValue("test.proxy.https");
        }

        public string GetPacUrl()
        {
            return StepTestOptions.GetOptionValue("test.proxy.pacfile-url") ?? TransactionTestOptions.GetOptionValue("test.proxy.pacfile-url");
        }

        public string GetDomain()
        {
            return StepTestOptions.GetOptionValue("test.proxy.domain") ?? TransactionTestOptions.GetOptionValue("test.proxy.domain");
        }

        public string GetBypassList()
        {
            return StepTestOptions.GetOptionValue("test.proxy.bypass-list") ?? TransactionTestOptions.GetOptionValue("test.proxy.bypass-list");
        }

        /// <summary>
        /// Step values take precedence. A step value that is not valid Base64 throws
        /// FormatException rather than falling back to the transaction value.
        /// </summary>
        public byte[] GetPostData()
        {
            var optionValue = StepTestOptions.GetOptionValue("common.test.send-data-bytes");

            if (optionValue != null)
            {
                return Convert.FromBase64String(optionValue);
            }

            optionValue = TransactionTestOptions.GetOptionValue("common.test.send-data-bytes");

            return optionValue == null ? null : Convert.FromBase64String(optionValue);
        }

        public string GetUserAgent()
        {
            return StepTestOptions.GetOptionValue("common.test.web.user-agent") ?? TransactionTestOptions.GetOptionValue("common.test.web.user-agent");
        }

        public string GetUserName()
        {
            return StepTestOptions.GetOptionValue("common.test.auth-username") ?? TransactionTestOptions.GetOptionValue("common.test.auth-username");
        }

        public string GetProxyUserName()
        {
            return StepTestOptions.GetOptionValue("test.proxy.username") ?? TransactionTestOptions.GetOptionValue("test.proxy.username");
        }

        /// <summary>
        /// Removes the flag from the step list whatever its state. Transaction entries with that
        /// name stay, so GetIsChildFlag can still answer from them.
        /// </summary>
        public void RemoveIsChildFlag()
        {
            StepTestOptions.RemoveAll(option => option.Name.Equals("common.test.flag.get-child", StringComparison.InvariantCultureIgnoreCase));
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// optionType filters only the step lookup; the transaction fallback matches Applicable
        /// entries. Convert.ToBoolean accepts "true" or "false" in any case, with surrounding
        /// whitespace, and throws FormatException on anything else, such as "1".
        /// </summary>
        private bool? GetBooleanValue(string optionName, OptionType optionType = OptionType.Applicable )
        {
            var optionValue = StepTestOptions.GetOptionValue(optionName, optionType );

            if ( optionValue != null )
            {
                return Convert.ToBoolean(optionValue);
            }

            optionValue = TransactionTestOptions.GetOptionValue(optionName);

            return optionValue == null ? default(bool?) : Convert.ToBoolean(optionValue);
        }

        /// <summary>
        /// Null stays null, a negative number becomes Bytes.Invalid, and zero or more becomes new
        /// Bytes(n). So 0 yields a zero Bytes value, not null.
        /// </summary>
        private Bytes? GetBytesValue(string optionName)
        {
            Bytes? value = null;
            int? intOptionValue = GetIntegerValue(optionName);

            if (intOptionValue != null)
            {
                int tempOptionValue = intOptionValue.Value;
                if (tempOptionValue < 0)
                {
                    value = Bytes.Invalid;
                }
                else
                {
                    value = new Bytes(tempOptionValue);
                }
            }

            return value;
        }

        /// <summary>
        /// Convert.ToInt32 parses with the current culture. It throws FormatException for
        /// non-numeric text and OverflowException outside the Int32 range, for example
        /// "3000000000".
        /// </summary>
        private int? GetIntegerValue(string optionName)
        {
            var optionValue = StepTestOptions.GetOptionValue(optionName);

            if (optionValue != null)
            {
                return Convert.ToInt32(optionValue);
            }

            optionValue = TransactionTestOptions.GetOptionValue(optionName);

            return optionValue == null ? default(int?) : Convert.ToInt32(optionValue);
        }
        #endregion
    }
}
