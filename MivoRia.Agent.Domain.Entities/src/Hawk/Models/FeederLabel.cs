/*
 * Describes a label key by id and name, together with its list of values and a version. A
 * read-only and a mutable interface share the same backing properties.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederLabel : IFeederLabel, IFeederLabelMutable
    {
        public int LabelKeyId { get; set; }

        int IFeederLabel.LabelKeyId => LabelKeyId;

        int IFeederLabelMutable.LabelKeyId { get => LabelKeyId; set => LabelKeyId = value; }

        public string LabelKeyName { get; set; }

        string IFeederLabel.LabelKeyName => LabelKeyName;

        string IFeederLabelMutable.LabelKeyName { get => LabelKeyName; set => LabelKeyName = value; }

        public IList<IFeederLabelValue> Values { get; set; }

        /// <summary>
        /// The list is cast, not copied, so the stored list must also implement IReadOnlyList, as
        /// List&lt;T&gt; and arrays do, or this getter throws InvalidCastException. A null list is
        /// returned as null.
        /// </summary>
        IReadOnlyList<IFeederLabelValue> IFeederLabel.Values => (IReadOnlyList<IFeederLabelValue>)Values;

        IList<IFeederLabelValue> IFeederLabelMutable.Values { get => Values; set => Values = value; }

        public byte Version { get; set; }

        byte IFeederLabel.Version => Version;

        byte IFeederLabelMutable.Version { get => Version; set => Version = value; }
    }
}
