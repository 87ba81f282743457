/*
 * Declares the contract that maps a destination and PAC script location to a proxy address.
 */
using System;

namespace MivoRia.Agent.Services.MicroserviceProcess.Interfaces.Proxy
{
    public interface IPacProcessor
    {
        Uri GetProxy(Uri destination, Uri pacUrl);
    }
}
