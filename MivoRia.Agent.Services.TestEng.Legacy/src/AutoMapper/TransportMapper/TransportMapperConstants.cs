/*
 * Maps the result error strings found in step results to AvailablePortTcpErrorCode values and
 * holds two string keys. TransportErrorValueResolver looks up a step's result string in this table
 * to pick a transport error code.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.TransportMapper
{
    internal class TransportMapperConstants
    {
        /// <summary>
        /// Each key's value is spelled the same as its constant name, so changing a value changes
        /// the key that any lookup through the constant uses.
        /// </summary>
        public const string DataCacheProviderKey = "DataCacheProviderKey";
        public const string FileSystemAbstractionKey = "FileSystemAbstractionKey";
        
        /// <summary>
        /// Several strings share one code: both host-name errors give ErrorHostName, the two URL
        /// errors give ErrorInvalidUrl, and three failure strings give ErrorUnknown. Keys match
        /// with the Dictionary default comparer, which is ordinal and case-sensitive, so a string
        /// that differs only in letter case finds nothing. The collection initializer throws during
        /// type initialization if the same key is added twice.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AvailablePortTcpErrorCode> TransportErrorsTable =
            new Dictionary<string, AvailablePortTcpErrorCode>()
            {
                { "common.results.error.max-download-limit-exceeded", AvailablePortTcpErrorCode.ErrorPayload },
                { "common.results.error.connect-timeout", AvailablePortTcpErrorCode.ErrorTimeoutConnect },
                { "common.results.error.dns-resolution-failure", AvailablePortTcpErrorCode.ErrorDns },
                { "common.results.error.host-name-too-long", AvailablePortTcpErrorCode.ErrorHostName },
                { "common.results.error.invalid-host-name", AvailablePortTcpErrorCode.ErrorHostName },
                { "common.results.error.missing-host-name-or-address", AvailablePortTcpErrorCode.ErrorInvalidUrl },
                { "common.results.error.other.invalid-url", AvailablePortTcpErrorCode.ErrorInvalidUrl },
                { "common.results.error.unknown-connect-failure", AvailablePortTcpErrorCode.ErrorConnect },
                { "common.results.error.other-socket-failure", AvailablePortTcpErrorCode.ErrorUnknown },
                { "common.results.error.unknown-failure", AvailablePortTcpErrorCode.ErrorUnknown },
                { "common.results.error.recv-failure", AvailablePortTcpErrorCode.ErrorSocketRecv },
                { "common.results.error.recv-timeout", AvailablePortTcpErrorCode.ErrorTimeoutSocketRecv },
                { "common.results.error.secure-authentication-failure", AvailablePortTcpErrorCode.ErrorTls },
                { "common.results.error.other.tls-handshake-timeout", AvailablePortTcpErrorCode.ErrorTimeoutTls },
                { "common.results.error.send-failure", AvailablePortTcpErrorCode.ErrorSocketSend },
                { "common.results.error.send-timeout", AvailablePortTcpErrorCode.ErrorTimeoutSocketSend },
                { "common.results.error.unknown-internal-failure", AvailablePortTcpErrorCode.ErrorUnknown },
                {
                    "cp-transport.results.error.socket-failure", AvailablePortTcpErrorCode.ErrorMimicTc    // Similar to Socket creation failure
                },
            };
    }
}
