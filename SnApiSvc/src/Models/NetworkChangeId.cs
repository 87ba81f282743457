/*
 * Network change identifier holding a Guid; NewInstance maps a null input to a null reference and
 * otherwise passes the long to the constructor.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class NetworkChangeId : INetworkChangeId
    {
        public Guid Value { get; internal set; }

        public static NetworkChangeId NewInstance(long? value)
        {
            return value == null ? default(NetworkChangeId) : new NetworkChangeId(value.Value);
        }

        public NetworkChangeId( long value )
        {
        }
    }
}
