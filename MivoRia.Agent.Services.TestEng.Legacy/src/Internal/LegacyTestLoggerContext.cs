/*
 * Supplies a logging context of category "Test" whose read-only property bag holds a test id, a
 * monitor set id and a report window time, built once in the constructor.
 */
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    internal sealed class LegacyTestLoggerContext: ILoggerContext
    {
        private TestId _testId;
        private MonitorSetId _monitorSetId;
        private DateTime _reportWindowTime;

        public String Category => "Test";

        public IReadOnlyDictionary<string, object> Properties { get; }

        public LegacyTestLoggerContext(TestId testId, MonitorSetId monitorSetId, DateTime reportWindowTime)
        {
            // Both ids are rejected when they equal their Invalid value, so every constructed
            // context carries real identifiers.
            if (TestId.Invalid == testId) throw new ArgumentException("LegacyTestLoggerContext: Invalid TestId", nameof(testId));
            if (MonitorSetId.Invalid == monitorSetId) throw new ArgumentException("LegacyTestLoggerContext: Invalid MonitorSetId", nameof(monitorSetId));

            _testId = testId;
            _monitorSetId = monitorSetId;
            _reportWindowTime = reportWindowTime;

            // TestId is stored as its string form and MonitorSetId as a byte. The time becomes
            // twelve invariant-culture digits, year through minute, so seconds and the DateTime
            // kind are lost.
            var dictionary = new Dictionary<string, object>
            {
                { "TestId", testId.ToString() },
                { "MonitorSetId", (byte) monitorSetId },
                { "ReportWindowTime", reportWindowTime.ToString("yyyyMMddHHmm" ,CultureInfo.InvariantCulture)}
            };

            this.Properties = new ReadOnlyDictionary<string, object>(dictionary);
        }
    }
}
