/*
 * Abstracts a web host that callers start asynchronously. The interface has no stop member.
 */
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal interface IServiceWebHost
    {
        Task StartAsync();
    }
}
