/*
 * Contracts for turning an input into a buffer and for creating BufferGenerator instances; the
 * input type is contravariant, the output covariant.
 */
namespace MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Interfaces
{
    using MivoRia.Agent.Monitor.Plugins.FtpTestMonitor.Internal;


    internal interface IBufferGenerator<in TInput, out TOutput>
    {
        TOutput GetBuffer(TInput input);
    }

    internal interface IBufferGeneratorFactory
    {
        BufferGenerator Create();
    }
}
