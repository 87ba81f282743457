/*
 * Holds a settable activation token and offers a method that discards it.
 */
using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public interface IActivationTokenHolderMutable
{
    ActivationToken ActivationToken { get; set; }

    void DiscardActivationToken();
}
