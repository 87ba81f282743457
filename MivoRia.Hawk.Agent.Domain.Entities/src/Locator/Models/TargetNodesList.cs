/*
 * Two string lists, Include and Exclude, exposed read-only through ITargetNodesList.
 */
using MivoRia.Hawk.Agent.Domain.Entities.Locator.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Locator.Models
{
    public class TargetNodesList : ITargetNodesList
    {
        public IList<string> Include { get; set; }

        public IList<string> Exclude { get; set; }

        /// <summary>
        /// Null is returned here if the assigned list does not implement IReadOnlyList.
        /// </summary>
        IReadOnlyList<string> ITargetNodesList.Include { get => Include as IReadOnlyList<string>; }

        IReadOnlyList<string> ITargetNodesList.Exclude { get => Exclude as IReadOnlyList<string>; }
    }
}
