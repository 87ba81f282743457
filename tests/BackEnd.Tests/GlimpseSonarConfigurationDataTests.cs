using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using Xunit;

namespace BackEnd.Tests;

public class GlimpseSonarConfigurationDataTests
{
    [Fact]
    public void The_static_diagnostics_frequency_defaults_to_the_limits_default()
    {
        // 300 s is the default of the diagnostics frequency limits (5 * 60)
        Assert.Equal(300, GlimpseSonarConfigurationData.FreqSecDiagnosticsStatic);
    }
}
