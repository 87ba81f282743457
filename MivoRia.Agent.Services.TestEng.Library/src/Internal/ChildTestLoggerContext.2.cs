/*
 * Carries a child test's identifiers as log context under the category "Test". The constructor
 * validates the identifiers, then builds a fixed, read-only property set. In that set the child's
 * own id goes under "ChildTestId" and the primary test's id goes under "TestId".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using static System.Globalization.CultureInfo;
using static System.String;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Foundation.Logging.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Library.Internal
{
	internal sealed class ChildTestLoggerContext : ILoggerContext
	{
		#region Private Members

		private TestId _testId;
		private MonitorSetId _monitorSetId;
		private DateTime _reportWindowTime;
		private string _primaryTestId;
		private string _testMessageId;

		public string Category { get; } = "Test";
		public IReadOnlyDictionary<string, object> Properties { get; }

		#endregion

		public ChildTestLoggerContext(TestId testId, MonitorSetId monitorSetId, DateTime reportWindowTime, string primaryTestId, string testMessageId = null)
		{
			// A null primary id is caught here first with ArgumentNullException, so the later
			// empty-string check only fires for "", which gets ArgumentException instead.
			if (primaryTestId == null) throw new ArgumentNullException(nameof(primaryTestId));
			if (TestId.Invalid == testId) throw new ArgumentException("ChildTestLoggerContext: Invalid TestId", nameof(testId));
			if (MonitorSetId.Invalid == monitorSetId) throw new ArgumentException("ChildTestLoggerContext: Invalid MonitorSetId", nameof(monitorSetId));
			if (IsNullOrEmpty(primaryTestId)) throw new ArgumentException("ChildTestLoggerContext: Invalid Primary Test Id", nameof(primaryTestId));

			_testId = testId;
			_monitorSetId = monitorSetId;
			_reportWindowTime = reportWindowTime;
			_primaryTestId = primaryTestId;
			_testMessageId = testMessageId;
			// The report window time is written at minute precision with the invariant culture, so
			// seconds are dropped and the text does not change with the machine's locale; the
			// monitor set is stored as its byte value.
			var context = new Dictionary<string, object>()
			{
				{ "ChildTestId", testId.ToString() },
				{ "TestId", primaryTestId },
				{ "MonitorSetId", (byte)monitorSetId },
				{ "ReportWindowTime", reportWindowTime.ToString("yyyyMMddHHmm", InvariantCulture) },
			};

			// MessageId is added only for a non-empty message id; null and "" both leave the key
			// out.
			if (!IsNullOrEmpty(testMessageId))
			{
				context["MessageId"] = testMessageId;
			}

			// Wrapping the dictionary stops callers from adding, removing or replacing properties
			// after construction.
			Properties = new System.Collections.ObjectModel.ReadOnlyDictionary<string, object>(context);
		}
	}
}
