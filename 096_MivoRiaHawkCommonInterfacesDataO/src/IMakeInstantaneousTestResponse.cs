/*
 * Declares a generic handler that takes a test with its exception, success count and UTC time.
 */
using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public interface IMakeInstantaneousTestResponse <TestDefinition>
    {
        void HandleTimeIntervalMetrics(TestDefinition test, Exception exToUse, int successes, DateTime utcNow);
    }
}
