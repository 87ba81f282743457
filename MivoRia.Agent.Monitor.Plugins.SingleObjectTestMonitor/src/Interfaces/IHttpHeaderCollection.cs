/*
 * Header store with step and transaction levels and the same lifecycle methods as
 * TestOptionCollection, using HeaderType as the New or Applicable state. Value lookups take a
 * HostLevel and a host name or address, in the same way as the host-aware option lookup.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Http;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface IHttpHeaderCollection
    {
        bool AddHostHeader(string value);

        void AddToStep(HttpHeader httpHeader);

        void AddToTransaction(HttpHeader httpHeader);

        void ClearPreviousStepData();

        void ClearTransactionLevelData();

        void ConsolidateStepLevelData();

        List<HttpHeader> GetAllHeaders(HostLevel hostLevel, NonHttpHeaders nonHttpHeaders);

        string GetHeaderValue(string headerName, HostLevel hostLevel, string hostNameOrAddress);

        /// <summary>
        /// Takes the SafeRegex Regex type, not the System.Text.RegularExpressions Regex that
        /// TestOption uses.
        /// </summary>
        HttpHeader GetStepHeader(string headerName, MivoRia.Common.Shared.SafeRegex.Regex childRegex , HeaderType headerType);

        HttpHeader GetTransactionHeader(string headerName, MivoRia.Common.Shared.SafeRegex.Regex childRegex, HeaderType headerType);

        bool RemoveHostHeader();
    }
}
