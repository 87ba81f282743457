/*
 * Obsolete extension of the token holder that also exposes a machine id and a machine name.
 */
using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

[Obsolete("Will be removed by AZU199458. Instead, use INodePolicy3.")]
public interface IActivationTokenHolder2 : IActivationTokenHolder
{
    MachineId MachineId { get; }

    string MachineName { get; }
}
