/*
 * Settable twin of the label; its values form an IList of the get-only label value type.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederLabelMutable
    {
        int LabelKeyId { get; set; }
        string LabelKeyName { get; set; }
        IList<IFeederLabelValue> Values { get; set; }
        byte Version { get; set; }
    }
}
