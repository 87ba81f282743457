/*
 * Supplies a fixed logging category and a read-only set of properties that tag log entries for a
 * child test with its own id, its primary test id, its monitor set and its report window. The
 * constructor checks its inputs and builds the property map once, and nothing changes the map
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal
{
    internal sealed class ChildTestLoggerContext : ILoggerContext
    {
        #region Members

        private TestId _testId;
        private MonitorSetId _monitorSetId;
        private DateTime _reportWindowTime;
        private string _primaryTestId;
        private string _testMessageId;

        #endregion

        #region ILoggerContext

        public string Category => "Test";

        public IReadOnlyDictionary<string, object> Properties { get; }

        #endregion

        #region c'tor

        public ChildTestLoggerContext(TestId testId, MonitorSetId monitorSetId, DateTime reportWindowTime, string primaryTestId, string testMessageId = null)
        {
            // A null primary id throws ArgumentNullException here, while an empty one gets past
            // this line and is rejected below with ArgumentException.
            ArgumentNullException.ThrowIfNull(primaryTestId);
            if (TestId.Invalid == testId)
                throw new ArgumentException("ChildTestLoggerContext: Invalid TestId", nameof(testId));

            if (MonitorSetId.Invalid == monitorSetId)
                throw new ArgumentException("ChildTestLoggerContext: Invalid MonitorSetId", nameof(monitorSetId));

            if (string.IsNullOrEmpty(primaryTestId))
                throw new ArgumentException("ChildTestLoggerContext: Invalid Primary Test Id", nameof(primaryTestId));

            _testId = testId;
            _monitorSetId = monitorSetId;
            _reportWindowTime = reportWindowTime;
            _primaryTestId = primaryTestId;
            _testMessageId = testMessageId;

            // The child's own id goes under ChildTestId while TestId holds the primary id. The
            // window time is written as twelve digits at minute precision, year first, so any
            // seconds are dropped.
            var propertiesDictionary = new Dictionary<string, object>
            {
                ["ChildTestId"]     = testId.ToString(),
                ["TestId"]          = primaryTestId,
                ["MonitorSetId"]    = (byte)monitorSetId,
                ["ReportWindowTime"] = reportWindowTime.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture)
            };

            // MessageId is added only when a non-empty id was given, so the map holds either four
            // or five entries.
            if (!string.IsNullOrEmpty(testMessageId))
            {
                propertiesDictionary["MessageId"] = testMessageId;
            }

            Properties = new ReadOnlyDictionary<string, object>(propertiesDictionary);
        }

        #endregion
    }
}
