/*
 * Read-only access to a held activation token.
 */
using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

public interface IActivationTokenHolder
{
    ActivationToken ActivationToken { get; }
}
