using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;

namespace MivoRia.Agent.Services.Messages.Interfaces
{
    /// <summary>
    /// Provides an envelope object that is passed internally through the message bus. This envelope is used to contain
    /// append settings in a dictionary for test processor handling. The Test is standard. TestResults is a new concept
    /// to the old TestEnvelope of the old test engine implementation and will not be a common property across all
    /// test engine implementations (i.e., this is nullable where it is not supported by all engines).
    /// </summary>
    public interface ITestEnvelope
    {
        /// <summary>
        /// Gets the dictionary of context settings carried with the test.
        /// </summary>
        IReadOnlyDictionary<string, string> ContextSettings { get; }
        
        /// <summary>
        /// Gets the test object carried with this envelope.
        /// </summary>
        IBaseTest Test { get; }
        
        /// <summary>
        /// (TEMPORARY) Gets the test results associated with the test. This is an interim value for
        /// post-processing, retries, or post-run storage.
        /// </summary>
        ITestResults TestResults { get; }
    }
}
