/*
 * Holds include and exclude string lists, settable for filling in and read as IReadOnlyList
 * through ITargetNodesList.
 */
using System.Collections.Generic;

using MivoRia.Agent.Domain.Entities.Locator.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Locator.Models
{
    public class TargetNodesList : ITargetNodesList
    {
        public IList<string> Include { get; set; }
        public IList<string> Exclude { get; set; }

        /// <summary>
        /// Null when unset, or when the assigned list lacks IReadOnlyList.
        /// </summary>
        IReadOnlyList<string> ITargetNodesList.Include => Include as IReadOnlyList<string>;
        IReadOnlyList<string> ITargetNodesList.Exclude => Exclude as IReadOnlyList<string>;
    }
}
