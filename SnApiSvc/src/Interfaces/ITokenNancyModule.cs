namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    /// <summary>
    /// Marks the module that serves /token.
    /// </summary>
    public interface ITokenNancyModule
    {
    }
}
