using System.Collections.Generic;
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces
{
    /// <summary>
    /// One link of the chain of platform actions built from a locator script.
    /// </summary>
    public interface ILocatorTask
    {
        ILocatorTask NextLocatorTask { get; set; }
        IEnumerable<IPlatformAction> PlatformActions { get; }
    }
}
