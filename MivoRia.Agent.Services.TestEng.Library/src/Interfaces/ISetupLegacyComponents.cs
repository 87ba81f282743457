namespace MivoRia.Agent.Services.TestEng.Library.Interfaces {
    /// <summary>
    /// This is the interface to the business logic object responsible for setting up the instance of the legacy agent libraries to be used for the lifetime of the TestEng microservice executable.
    /// </summary>
    public interface ISetupLegacyComponents {

        /// <summary>
        /// This must be called once the the microservice program is starting, prior to any test execution
        /// </summary>
        void Initialize();
    }
}
