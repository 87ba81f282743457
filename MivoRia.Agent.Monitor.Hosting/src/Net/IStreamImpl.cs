/*
 * Exposes the underlying Stream of an implementing object, within this assembly only.
 */
using System.IO;

namespace MivoRia.Agent.Monitor.Hosting.Net
{
    internal interface IStreamImpl
    {
        Stream Stream { get; }
    }
}
