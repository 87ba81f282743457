/*
 * A node in a singly linked chain of platform-action groups. Constructing a node with a previous
 * node appends it by setting that node's NextLocatorTask. A null previous node starts a new chain.
 */
using MivoRia.Agent.Domain.Entities.Locator.Interfaces;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    internal class LocatorTask : ILocatorTask
    {
        public virtual ILocatorTask NextLocatorTask { get; set; }
        public virtual IEnumerable<IPlatformAction> PlatformActions { get; set; }

        public LocatorTask(IEnumerable<IPlatformAction> platformActions, ILocatorTask previousLocatorTask)
        {
            PlatformActions = platformActions;
            if (previousLocatorTask != null)
            {
                previousLocatorTask.NextLocatorTask = this;
            }
        }
    }
}
