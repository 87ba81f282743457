using System;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    /// <summary>
    /// Runtime state of a test; arrays allow several concurrent instances of one test.
    /// </summary>
    public interface ITestExecution
    {
        /// <summary>
        /// Id responsible for storing/ referencing the executing test
        /// </summary>
        TestId TestExecutionId { get; set; }

        /// <summary>
        /// Start time of the test
        /// </summary>
        DateTime StartTime { get; set; }

        /// <summary>
        /// End time of the test
        /// </summary>
		DateTime EndTime { get; set; }

        /// <summary>
        /// The output of the test
        /// </summary>
		string[] JsonResults { get; set; }

        /// <summary>
        /// Path to the test to use when spawning the process
        /// </summary>
        string TestPath { get; set; }

        /// <summary>
        /// Ids of the processes executing the test
        /// </summary>
        int[] ProcessIds { get; set; }
    }
}
