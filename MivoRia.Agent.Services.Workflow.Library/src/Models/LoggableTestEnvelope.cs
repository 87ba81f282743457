/*
 * Wraps an existing test envelope so it travels together with a logger, forwarding every envelope
 * member to the wrapped object. The mutable members read and write through to the inner envelope.
 * The read-only ITestEnvelope members are implemented explicitly and adapt the settings dictionary
 * to a read-only view. Construction requires the given envelope to also be mutable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Interfaces;

namespace MivoRia.Agent.Services.Workflow.Library.Models
{
    public class LoggableTestEnvelope : ILoggableTestEnvelope, ITestEnvelopeMutable, ITestEnvelope
    {
        private readonly ITestEnvelopeMutable _testEnvelope;

        public LoggableTestEnvelope(ITestEnvelope testEnvelope, IAgentLogger logger)
        {
            ArgumentNullException.ThrowIfNull(testEnvelope);
            ArgumentNullException.ThrowIfNull(logger);

            // Because the setters write through to the inner envelope, it must also implement
            // ITestEnvelopeMutable. Any other envelope is rejected here instead of failing later
            // on the first write.
            _testEnvelope = testEnvelope as ITestEnvelopeMutable ??
                            throw new InvalidCastException(
                                "INTERNAL INTEGRITY ERROR! Parameter 'testEnvelope' is not mutable!");

            Logger = logger;
        }

        #region IBaseTestEnvelopeMutable Members

        /// <summary>
        /// Returns the inner envelope's dictionary itself, so callers can add or change settings on
        /// it even though the property has no setter.
        /// </summary>
        public IDictionary<string, string> ContextSettings
        {
            get => _testEnvelope.ContextSettings;
        }

        public IBaseTest Test
        {
            get => _testEnvelope.Test;
            set => _testEnvelope.Test = value;
        }

        public ITestResults TestResults
        {
            get => _testEnvelope.TestResults;
            set => _testEnvelope.TestResults = value;
        }

        #endregion

        #region IBaseTestEnvelope Members

        /// <summary>
        /// If the inner dictionary already implements the read-only interface, as
        /// Dictionary&lt;string,string&gt; does, it is returned as is. Otherwise a new
        /// ReadOnlyDictionary wrapper is built on each access, and it still reflects later changes
        /// to the inner dictionary.
        /// </summary>
        IReadOnlyDictionary<string, string> ITestEnvelope.ContextSettings => _testEnvelope.ContextSettings as
                                                                                 IReadOnlyDictionary<string, string> ??
                                                                             new ReadOnlyDictionary<string, string>(
                                                                                 _testEnvelope.ContextSettings);

        IBaseTest ITestEnvelope.Test => _testEnvelope.Test;

        ITestResults ITestEnvelope.TestResults => _testEnvelope.TestResults;

        #endregion

        public IAgentLogger Logger { get; }
    }
}
