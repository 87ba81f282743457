/*
 * Checks how an application parameter value attached to a sonar group is applied to devices. A
 * device in that group gets the value, and a device in another group gets none, even when its own
 * id equals the group id.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

public class FeederGlimpseSonarDeviceJobTests
{
    [Fact]
    public void A_parameter_set_on_a_sonar_group_reaches_the_devices_of_that_group_only()
    {
        // The parameter is an integer bounded 1 to 60, so the value "30" lies inside its range and
        // Add is expected to accept it.
        var data = new FeederGlimpseSonarDeviceJob.EndpointAppParamData(new ApplicationParameter
            { ParameterKey = "interval", ApplicationParameterTypeId = (byte)AvailableApplicationParameterType.Int, MinValue = 1, MaxValue = 60 });
        Assert.True(data.Add(new AssociatedApplicationParameter { ObjectTypeId = (byte)AvailableObjectType.GlimpseSonarGroup, ObjectId = 5, ParameterValue = "30" }));

        var inGroup = new FeederGlimpseSonarDevice(7) { GlimpseSonarGroupId = 5 };
        var otherGroup = new FeederGlimpseSonarDevice(5) { GlimpseSonarGroupId = 9 }; // its device id equals the group id

        Assert.True(data.Apply(inGroup));
        Assert.Equal("30", Assert.Single(inGroup.ListParameters).Value);
        // Apply returns false and the device gets no parameters, which shows that matching uses
        // the device's group id and not its own id.
        Assert.False(data.Apply(otherGroup));
        Assert.Equal(0, otherGroup.CountParameters);
    }
}
