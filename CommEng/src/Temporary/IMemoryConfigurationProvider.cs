/*
 * Gives callers a Microsoft.Extensions.Configuration root to read configuration values through.
 */
using Microsoft.Extensions.Configuration;

namespace MivoRia.Agent.Services.CommEng.Internal.Temporary
{
    internal interface IMemoryConfigurationProvider
    {
        IConfigurationRoot ConfigurationRoot { get;  }
    }
}
