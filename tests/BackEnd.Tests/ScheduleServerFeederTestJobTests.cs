/*
 * Checks that asking the scheduler job for a single synthetic node test returns one with the
 * requested monitor type and group number zero, even though the stored test's flags name only a
 * different type. The private location job field is set by reflection and the test dictionary is
 * replaced, so the lookup runs without full initialization.
 */
using System.Reflection;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class ScheduleServerFeederTestJobTests
{
    [Fact]
    public void The_single_test_node_lookup_runs_the_requested_monitor_type_and_keeps_group_number_zero()
    {
        // The singleton may already exist from another test; either way it is cast to the concrete
        // job type.
        var job = (ScheduleServerFeederTestJob)(ScheduleServerFeederTestJob.Instance ?? ScheduleServerFeederTestJob.Init());
        // Initialize needs every feeder singleton; the lookup itself only reads the location job.
        typeof(ScheduleServerFeederTestJob).GetField("_feederSyntheticLocationJob", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(job, FeederSyntheticLocationJob.Instance ?? FeederSyntheticLocationJob.Init(false));
        // Test 7 has only the emulated monitor type bit set, which is not the single-object type
        // requested below.
        job.SetDictionaryForUnitTest(new Dictionary<long, ScheduleServerFeederTest>
        {
            [7] = new ScheduleServerFeederTest { Id = 7, MonitorTypeBitFlags = 1L << (byte)AvailableMonitorType.SyntheticNodeEmulated },
        });

        // The id 7 matches the dictionary key set above.
        var nodeTest = job.GetSyntheticNodeTest(DateTime.UtcNow, 7, (byte)AvailableMonitorType.SyntheticNodeSingleObject, 3, null);

        Assert.Equal((byte)AvailableMonitorType.SyntheticNodeSingleObject, nodeTest.MonitorTypeId);
        Assert.Equal(0, nodeTest.GroupNumber);
    }
}
