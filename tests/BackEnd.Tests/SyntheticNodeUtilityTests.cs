using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeUtilityTests
{
    [Fact]
    public void The_ssl_monitor_type_gets_ssl_raw_data()
    {
        Assert.IsType<SyntheticNodeSslRawData>(SyntheticNodeUtility.CreateRawDataViaDelegate(AvailableMonitorType.SyntheticNodeSsl));
    }
}
