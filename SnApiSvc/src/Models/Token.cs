/*
 * Pairs agent information with a GUID bearer token and the time the token expires.
 */
using System;
using MivoRia.Common.Shared.Core.Utility;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class Token : Interfaces.IToken
    {
        public AgentInfo AgentInfo { get; set; }
        public Guid BearerToken { get; set; }
        public DateTime ExpiryTime { get; set; }
    }
}
