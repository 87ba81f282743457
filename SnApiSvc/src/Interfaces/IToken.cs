/*
 * An issued bearer token held as a Guid, together with its agent information and expiry time.
 */
using System;
using MivoRia.Common.Shared.Core.Utility;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IToken
    {
        AgentInfo AgentInfo { get; set; }
        Guid BearerToken { get; set; }
        DateTime ExpiryTime { get; set; }
    }
}
