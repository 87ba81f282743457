/*
 * Settable twin of the label value, with id, name and version.
 */
using System;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces
{
    public interface IFeederLabelValueMutable
    {
        int Id { get; set; }
        string Name { get; set; }
        byte Version { get; set; }
    }
}
