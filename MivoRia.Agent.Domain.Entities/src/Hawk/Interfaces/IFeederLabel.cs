/*
 * Exposes a get-only label: its key id and key name plus the list of values under that key.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederLabel
    {
        int LabelKeyId { get; }
        string LabelKeyName { get; }
        IReadOnlyList<IFeederLabelValue> Values { get; }
        byte Version { get; }
    }
}
