namespace MivoRia.Agent.Services.Messages
{
    /// <summary>
    /// Provides a microservice directory from which any interprocess communication between microservices
    /// are issued, addressed, routed, and dispatched.
    /// </summary>
    public interface IMicroserviceDirectory
    {
        /// <summary>
        /// Gets the address of the common engine microservice.
        /// </summary>
        MicroserviceAddress CommEng { get; }
        
        /// <summary>
        /// Gets the address of the data engine microservice.
        /// </summary>
        MicroserviceAddress DataEng { get; }
        
        /// <summary>
        /// Gets the address of the log engine microservice.
        /// </summary>
        MicroserviceAddress LogEng { get; }
        
        /// <summary>
        /// Gets the address of the test engine microservice.
        /// </summary>
        MicroserviceAddress TestEng { get; }
        
        /// <summary>
        /// Gets the address of the results engine microservice.
        /// </summary>
        MicroserviceAddress TxEng { get; }
    }
}
