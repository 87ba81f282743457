using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederSyntheticMonitorPackageTests
{
    [Fact]
    public void Monitor_set_ids_survive_a_data_contract_round_trip()
    {
        var package = new FeederSyntheticMonitorPackage(3) { Name = "default", IsActive = true };
        package.ListMonitorSetIds.Add(7);
        package.ListMonitorSetIds.Add(9);

        var read = BinaryFileUtility.FromBinary<FeederSyntheticMonitorPackage>(BinaryFileUtility.ToBinary(package));

        Assert.Equal(new[] { 7, 9 }, read.ListMonitorSetIds);
        Assert.Equal(2, read.CountMonitorSets);
    }
}
