using System.Text;
using Autofac;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Foundation.Security;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>Test secrets are stored in plain text here; the services register the real provider.</summary>
public class PlainEncryptionProvider : IEncryptionProvider
{
    public (byte[], byte[]) Encrypt(string plainText) => (Encoding.UTF8.GetBytes(plainText), Array.Empty<byte>());
    public void Encrypt(string plainText, string outputDatFile, string keyFile) => throw new NotSupportedException();
    public string Decrypt(byte[] encryptedData, byte[] key) => Encoding.UTF8.GetString(encryptedData);
    public string Decrypt(string inputDatFile, string keyFile) => throw new NotSupportedException();
}

/// <summary>Hawk test definitions mapped to the agent's typed test models (IDto / IEntityDataMapper).</summary>
public class DtoTests
{
    private const string Config = """
        { "components": [ {
            "type": "AgentDomain.Tests.PlainEncryptionProvider, AgentDomain.Tests",
            "services": [ { "type": "MivoRia.Agent.Foundation.Security.IEncryptionProvider, MivoRia.Agent.Dto" } ] } ] }
        """;

    private static ISyntheticNodeTest HawkTest(ILifetimeScope scope, long id, AvailableMonitorTypeFlags monitor, string url)
    {
        var test = scope.Resolve<ISyntheticNodeTest>();
        var mutable = (ISyntheticNodeTestMutable)test;
        mutable.TestId = id;
        mutable.GroupNumber = 9;
        mutable.MonitorTypeBitFlags = monitor;
        mutable.TestName = $"test {id}";
        mutable.Url = url;
        mutable.SyntheticLocationId = 12;
        return test;
    }

    [Fact]
    public void PortAndHttpTests_MapToTheirTypedModels()
    {
        Agent.InScope(scope =>
        {
            var dto = scope.Resolve<IDto>();

            var (port, portError) = dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(
                HawkTest(scope, 101, AvailableMonitorTypeFlags.SyntheticNodePortTcp, "tcp://127.0.0.1:22"));
            Assert.Null(portError);
            Assert.IsAssignableFrom<IPortTest>(port);
            Assert.Equal("cp-transport-tcp", port.Test.Urls.Single().Scheme);
            Assert.Equal(new TestId(101, 0), port.Test.TestId);
            Assert.Equal(9, port.TestManagement.GroupNumber);
            Assert.Equal(new LocationId(12), port.TestManagement.NodeLocationId);

            var (http, httpError) = dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(
                HawkTest(scope, 102, AvailableMonitorTypeFlags.SyntheticNodeSingleObject, "http://127.0.0.1:8080/index.html"));
            Assert.Null(httpError);
            Assert.IsAssignableFrom<ISingleObjectTest>(http);
            Assert.Equal(TestIdType.Scheduled, http.Test.TestId.IdType);
            Assert.Contains(http.Test.Urls, u => u.Host == "127.0.0.1" && u.Port == 8080);
        }, Config);
    }

    [Fact]
    public void UnknownMonitorType_IsRejected()
    {
        Agent.InScope(scope =>
        {
            var dto = scope.Resolve<IDto>();
            var test = HawkTest(scope, 103, AvailableMonitorTypeFlags.Nprobe, "http://127.0.0.1/");
            Assert.ThrowsAny<Exception>(() => dto.MapEntity<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>(test));
        }, Config);
    }
}
