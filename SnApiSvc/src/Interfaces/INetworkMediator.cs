/*
 * Offers the same network operations as INetworkModel but returns strings and booleans. It reads
 * the settings and begins a change transaction, which is then inspected, aborted or committed by
 * change id. It also exposes the common HTTP proxy host and port.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
	public interface INetworkMediator
	{
        string GetNetworkSettings();
        string BeginNetworkSettingsChangeTransaction(IDictionary<string, object> requestBody);
        bool AbortNetworkSettingsChangeTransaction(string changeId);
        string GetNetworkChangeTransactionSettings(string changeId);
        bool CommitNetworkSettingsChangeTransaction(string changeId);

        string CommonHttpProxyServerHost { get; }
        string CommonHttpProxyServerHostPort { get; }
	}
}
