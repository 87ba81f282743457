namespace MivoRia.Agent.Services.TestEng.Library.Interfaces
{
    /// <summary>
    /// Sets up legacy components before they are used.
    /// </summary>
    public interface ISetupLegacyComponents
    {
        /// <summary>
        /// Initialize Legacy Components
        /// </summary>
        void Initialize();
    }
}
