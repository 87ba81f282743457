/*
 * xUnit checks of the Hawk interface data objects. They cover frequency enum conversions in both
 * directions, localized resource strings looked up by their manifest name, and the port recorded
 * for an application type.
 */
using System.Resources;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace HawkData.Tests;

public class InterfacesDataObjectsTests
{
    [Fact]
    public void DisplayFrequenciesMirrorTheStoredRunMinuteFlags()
    {
        // Each direction maps to the matching member of the other enum.
        Assert.Equal(AvailableTestFrequency.TwoHours, EnumConversion.ToTestFrequency(AvailableDisplayTestFrequency.Hours2));
        Assert.Equal(AvailableDisplayTestFrequency.Minutes15, EnumConversion.ToTestDisplayFrequency(AvailableTestFrequency.FifteenMinutes));
        // continuous runs have no stored frequency
        Assert.Equal(AvailableTestFrequency.None, EnumConversion.ToTestFrequency(AvailableDisplayTestFrequency.Continuous200ms));
    }

    [Fact]
    public void LocalizedStringsResourcesShipUnderTheNameTheirManagerReads()
    {
        // The base name must match the embedded resource's name, or GetString finds nothing for
        // these keys.
        var manager = new ResourceManager("MivoRia.Hawk.Common.Interfaces.LocalizedStrings", typeof(EnumConversion).Assembly);
        Assert.Equal("Screen Resolution", manager.GetString("ScreenResolution"));
        Assert.Equal("ASN", manager.GetString("Asn"));
    }

    [Fact]
    public void AppTuplesFindThePartitionReportServicePort()
    {
        Assert.True(ApplicationPorts.AppTuples.TryGetValue(AvailableApplicationType.PartitionReportService, out var tuple));
        // Item2 of the tuple holds the port.
        Assert.Equal(50106, tuple.Item2);
    }
}
