/*
 * Accumulates test statistics per monitor type and hands them out in batches. For a type's first
 * result, Add creates an entry through the factory; for later results it increments that entry's
 * counters. GetCurrentStatsAndReset atomically swaps in an empty dictionary and returns the old
 * one. Each read therefore yields only what was added since the previous read, and a second read
 * with no Adds in between returns an empty dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Foundation.Tasks;
using MivoRia.Agent.Services.CommEng.Library.Interfaces;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Entities;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.Harvesters;
using MivoRia.Agent.Services.CommEng.Library.Internal.Entities;

namespace MivoRia.Agent.Services.CommEng.Library.Internal.Harvesters
{
    internal class TestMonitorStatsHarvester : ITestMonitorStatsHarvester
    {
        protected ITestMonitorStatsFactory TestMonitorStatsFactory { get; }

        public IReadOnlyDictionary<AvailableMonitorType, ITestMonitorStats> GetCurrentStatsAndReset
        {
            get
            {
                var result = Interlocked.Exchange(ref _currentMonitorStats, new ConcurrentDictionary<AvailableMonitorType, ITestMonitorStats>());
                return result;
            }
        }

        private ConcurrentDictionary<AvailableMonitorType, ITestMonitorStats> _currentMonitorStats = new ConcurrentDictionary<AvailableMonitorType, ITestMonitorStats>();

        public TestMonitorStatsHarvester(ITestMonitorStatsFactory testMonitorStatsFactory)
        {
            TestMonitorStatsFactory = testMonitorStatsFactory ?? throw new ArgumentNullException(nameof(testMonitorStatsFactory));
        }

        public virtual void Add(AvailableMonitorType monitorType, TestId testId, Milliseconds testTime, bool hasFailure, bool hasPageFailure)
        {
            _currentMonitorStats.AddOrUpdate(
                monitorType,
                key => TestMonitorStatsFactory.Create(monitorType, hasFailure, hasPageFailure, testTime),
                (key, existingEntry) =>
                {
                    // Entries must implement ITestMonitorStatsMutable, or this cast throws
                    // InvalidCastException.
                    var testMonitorStatsEntry = (ITestMonitorStatsMutable)existingEntry;

                    // For example, once an entry exists, an Add with hasFailure true,
                    // hasPageFailure false and 120 ms raises runs by 1, errors by 1, page errors
                    // by 0 and total time by 120.
                    testMonitorStatsEntry.IncrementTestRuns(1);
                    testMonitorStatsEntry.IncrementErrors((uint)(hasFailure ? 1 : 0));
                    testMonitorStatsEntry.IncrementPageErrors((uint)(hasPageFailure ? 1 : 0));
                    testMonitorStatsEntry.IncrementTotalTestTime((uint)(long)testTime);

                    return existingEntry;
                });
        }
    }
}
