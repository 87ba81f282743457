using MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder;
using Xunit;

namespace BackEnd.Tests;

public class FeederRouterHostContainerDataContractTests
{
    [Fact]
    public void Two_empty_containers_are_equal()
    {
        var container = new FeederRouterHostContainerDataContract();

        Assert.True(container.Equals(new FeederRouterHostContainerDataContract()));
    }
}
