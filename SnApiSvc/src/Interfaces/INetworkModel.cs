/*
 * Offers the same network settings and change transaction calls as INetworkMediator. Each call
 * returns an IResults, which carries result values alongside any ErrorEntry errors.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
	public interface INetworkModel
	{
        IResults GetNetworkSettings();
        IResults BeginNetworkSettingsChangeTransaction(IDictionary<string, object> requestBody);
        IResults AbortNetworkSettingsChangeTransaction(string changeId);
        IResults GetNetworkChangeTransactionSettings(string changeId);
        IResults CommitNetworkSettingsChangeTransaction(string changeId);
	}
}
