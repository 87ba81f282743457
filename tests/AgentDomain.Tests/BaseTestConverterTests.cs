using Autofac;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Dto.Interfaces;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>
/// One Hawk test mapped to its pair of typed test and error (BaseTestConverter through IDto).
/// </summary>
public class BaseTestConverterTests
{
    [Fact]
    public void TestWithNoMonitorFlags_YieldsItsErrorInsteadOfThrowing()
    {
        Agent.InScope(scope =>
        {
            var dto = scope.Resolve<IDto>();
            var test = scope.Resolve<ISyntheticNodeTest>();
            var mutable = (ISyntheticNodeTestMutable)test;
            mutable.TestId = 104;
            mutable.GroupNumber = 9;
            mutable.MonitorTypeBitFlags = (AvailableMonitorTypeFlags)0;
            mutable.Url = "http://127.0.0.1/";

            var (converted, error) = dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(test);

            Assert.Null(converted);
            Assert.NotNull(error);
        });
    }
}
