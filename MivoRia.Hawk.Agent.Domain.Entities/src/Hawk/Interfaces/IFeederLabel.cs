/*
 * A label key with a list of values; one key can carry several values, and the list may repeat
 * them.
 */
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederLabel
    {
        string LabelKeyName { get; }
        IReadOnlyList<string> LabelValues { get; }
    }

    public interface IFeederLabelMutable
    {
        string LabelKeyName { get; set; }
        IList<string> LabelValues { get; set; }
    }
}
