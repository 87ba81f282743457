/*
 * Factory contract: Initialize, given a bearer token, parameters and an async flag, returns the
 * factory so CreateActor can follow in one chain.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IActorFactory
    {
        bool _WantMockupData { get; }

        IActor CreateActor(string bearerToken);
        IActorFactory Initialize(string bearerToken, IDictionary<string, string> parameters, bool isAsync);
    }
}
