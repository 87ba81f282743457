namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    /// <summary>
    /// Marks the module that serves /tests.
    /// </summary>
    public interface ITestsNancyModule
    {
    }
}
