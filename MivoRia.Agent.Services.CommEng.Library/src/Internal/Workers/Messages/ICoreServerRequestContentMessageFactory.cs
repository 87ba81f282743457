namespace MivoRia.Agent.Services.CommEng.Library.Internal.Workers.Messages;

/// <summary>
/// The name the workers use for the Core request factory (Interfaces.Messages); one implementation
/// serves both.
/// </summary>
internal interface ICoreServerRequestContentMessageFactory : Interfaces.Messages.ICoreServerRequestContentMessageFactory
{
}
