/*
 * Declares an IPcapServicesProvider implementation that adds no members of its own.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;


namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class NullPcapProvider : IPcapServicesProvider
    {
    }
}
