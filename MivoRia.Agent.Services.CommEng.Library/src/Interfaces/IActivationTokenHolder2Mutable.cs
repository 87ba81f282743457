/*
 * Obsolete mutable extension that adds a settable machine id and name. It derives from the mutable
 * holder, not from IActivationTokenHolder2.
 */
using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

[Obsolete("Will be removed by AZU199458. Mutability form is TBD by that US.")]
public interface IActivationTokenHolder2Mutable : IActivationTokenHolderMutable
{
    MachineId MachineId { get; set; }

    string MachineName { get; set; }
}
