/*
 * Holds one label value: its id, name and version. Read-only and mutable interface views both
 * forward to the same public properties, so a write through either is seen by the other.
 */
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Agent.Domain.Entities.Hawk.Models
{
    internal class FeederLabelValue : IFeederLabelValue, IFeederLabelValueMutable
    {
        public int Id { get; set; }

        int IFeederLabelValue.Id => Id;

        int IFeederLabelValueMutable.Id { get => Id; set => Id = value; }

        public string Name { get; set; }

        string IFeederLabelValue.Name => Name;

        string IFeederLabelValueMutable.Name { get => Name; set => Name = value; }

        public byte Version { get; set; }

        byte IFeederLabelValue.Version => Version;

        byte IFeederLabelValueMutable.Version { get => Version; set => Version = value; }
    }
}
