/*
 * Builds request messages for Core servers and makes sure every endpoint's header set carries a
 * machine-name header and a machine MAC-address header. Create copies the caller's headers,
 * appends each header only to the sets that lack it, and hands the result to the inner message
 * factory. Header values come from policy overrides when those are set; otherwise they come from
 * the global activation token holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;
using MivoRia.Agent.Services.CommEng.Library.Internal.Workers.Messages;
using MivoRia.Agent.Services.Messages.Interfaces.CommEng;

namespace MivoRia.Agent.Services.CommEng.Library.Internal
{
    internal class CoreServerRequestContentMessageFactory
        : ICoreServerRequestContentMessageFactory
    {
        protected virtual IActivationTokenHolder2 GlobalActivationToken { get; }

        protected virtual IHttpHeaderUtility HeaderUtility { get; }

        protected virtual IRequestContentMessageFactory MessageFactory { get; }

        protected virtual ICoreServerRequestContentMessageFactoryPolicy Policy { get; }

        /// <summary>
        /// Trailing carriage return and line feed characters are stripped from generated header
        /// values.
        /// </summary>
        private static readonly char[] HeaderValueEndTrimChars =
            new[] { '\r', '\n' };

        public CoreServerRequestContentMessageFactory(IActivationTokenHolder globalActivationToken,
            IHttpHeaderUtility headerUtility,
            IRequestContentMessageFactory messageFactory,
            ICoreServerRequestContentMessageFactoryPolicy policy)
        {
            // The holder must also implement IActivationTokenHolder2, which supplies the MachineId
            // and MachineName used below; otherwise this cast throws.
            GlobalActivationToken = (IActivationTokenHolder2)globalActivationToken;
            HeaderUtility = headerUtility;
            MessageFactory = messageFactory;
            Policy = policy;
        }

        public IRequestContentMessage Create(Uri[] providerEndpoints,
            KeyValuePair<string, string>[][] providerEndpointHeaders,
            IReadOnlyList<IReadOnlyList<byte>> providerEndpointSendData)
        {
            var providerEndpointMutableHeaders = AppendCoreHeaders(providerEndpointHeaders);
            var request = MessageFactory.Create(providerEndpoints, providerEndpointMutableHeaders, providerEndpointSendData);

            return request;
        }

        protected virtual KeyValuePair<string, string>[][] AppendCoreHeaders(KeyValuePair<string, string>[][] providerEndpointHeaders)
        {
            // A null input becomes one empty header set, so the result then holds a single array
            // with just the two added headers. Non-null input is copied into new lists, so the
            // caller's arrays are not modified.
            var headers = (providerEndpointHeaders == null)
                ? new List<List<KeyValuePair<string, string>>>() { new List<KeyValuePair<string, string>>() }
                : providerEndpointHeaders.Select(hdrArray_ => hdrArray_.ToList()).ToList();

            AppendHeaderIfMissing(
                headers,
                HeaderUtility.HeaderNameMachineName,
                () => GetMachineNameHeaderValue());

            AppendHeaderIfMissing(
                headers,
                HeaderUtility.HeaderNameMachineMacAddress,
                () => GetMachineMacAddressHeaderValue());

            var updatedProviderEndpointHeaders = headers.Select(hdrList_ => hdrList_.ToArray())
                .ToArray();

            return updatedProviderEndpointHeaders;
        }

        /// <summary>
        /// The name match is case-sensitive. The value function runs once per set that lacks the
        /// header; for example, with three sets where one already has it, it is called twice.
        /// </summary>
        protected virtual void AppendHeaderIfMissing(List<List<KeyValuePair<string, string>>> headers, string headerName, Func<string> createHeaderValueFn)
        {
            foreach (var header in headers)
            {
                var alreadyHasHeader = header
                    .Any(kvp_ => (string.Compare(kvp_.Key, headerName, StringComparison.InvariantCulture) == 0));

                if (alreadyHasHeader) continue;

                var headerValue = createHeaderValueFn();

                header.Add(
                    new KeyValuePair<string, string>(
                        headerName,
                        headerValue.TrimEnd(HeaderValueEndTrimChars)));
            }
        }

        protected virtual string GetMachineMacAddressHeaderValue()
        {
            // Policy values override the holder's values unless they equal Invalid.
            string agentMachineToken = (Policy.AgentMachineToken == ActivationToken.Invalid)
                ? (string)GlobalActivationToken.ActivationToken
                : (string)Policy.AgentMachineToken;

            string agentMachineMacAddress = (Policy.AgentMachineMacAddress == MachineId.Invalid)
                ? (string)GlobalActivationToken.MachineId
                : (string)Policy.AgentMachineMacAddress;

            var tokenHeader = HeaderUtility.CreateMachineMacAddressHeader(
                agentMachineToken, agentMachineMacAddress);

            return tokenHeader.Value;
        }

        protected virtual string GetMachineNameHeaderValue()
        {
            // A null, empty or whitespace policy host name falls back to the holder's machine
            // name.
            var agentMachineHostName = (!string.IsNullOrWhiteSpace(Policy.AgentMachineHostName)
                ? Policy.AgentMachineHostName
                : GlobalActivationToken.MachineName);

            var headerValue = HeaderUtility.CreateMachineNameHeader(agentMachineHostName);

            return headerValue.Value;
        }
    }
}
