using Autofac;
using MessagePack;
using MessagePack.Resolvers;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Serializer.Interfaces;
using MivoRia.Agent.Serializer.Internal.MessagePack.AutoMapper;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>
/// The core server's compact MessagePack form (int-keyed maps) against the entities of MivoRia.Agent.Domain.Entities.
/// </summary>
public class SerializerTests
{
    [Fact]
    public void NodeConfiguration_DeserializesFromTheCoreMap()
    {
        // Keys are the core server's int field numbers. Only the fields asserted below are filled;
        // the rest are absent from the map.
        var coreMap = new Dictionary<int, object>
        {
            [0] = 3,                                                        // Version
            [7] = "Example ISP",                                            // IspName
            [14] = "http://127.0.0.1:8081/hawkscheduleserver/sn.ashx",      // ScheduleServerUrl
            [17] = 12,                                                      // SyntheticLocationId
            [18] = "Lab",                                                   // SyntheticLocationName
            [19] = (int)AvailableSyntheticNetworkType.Private,              // SyntheticNetworkType
            [27] = "node-1",                                                // MachineName
        };
        // ContractlessStandardResolver writes the Dictionary<int, object> as a plain int-keyed
        // map, the form the serializer reads.
        var payload = MessagePackSerializer.Serialize(coreMap, ContractlessStandardResolver.Options);

        Agent.InScope(scope =>
        {
            var serializer = scope.Resolve<ISyntheticNodeConfigurationDataSerializer>();
            var config = serializer.Deserialize(payload);

            Assert.Equal("Example ISP", config.IspName);
            Assert.Equal("http://127.0.0.1:8081/hawkscheduleserver/sn.ashx", config.ScheduleServerUrl);
            // Key 17 is written as an int but the entity holds it as a short.
            Assert.Equal((short)12, config.SyntheticLocationId);
            Assert.Equal("Lab", config.SyntheticLocationName);
            Assert.Equal("node-1", config.MachineName);

            // The entity-to-map direction is not implemented in the serializer (by design).
            Assert.Throws<NotImplementedException>(() => serializer.Serialize(config));
            // Assert.Throws matches the exact type, so an unreadable payload must surface as
            // InvalidOperationException itself.
            Assert.Throws<InvalidOperationException>(() => serializer.Deserialize(new byte[] { 0xc1 }));
        });
    }

    [Fact]
    public void TestList_RoundTripsThroughTheSerializer_AndMapsToTestEntities()
    {
        // Builds one test row in the core map form. TestId is a long, and the flags are widened to
        // long under key 43.
        IReadOnlyDictionary<int, object> Test(long id, string url, AvailableMonitorTypeFlags monitor) => new Dictionary<int, object>
        {
            [79] = id,                       // TestId
            [28] = 2,                        // GroupNumber
            [43] = (long)monitor,            // MonitorTypeBitFlags
            [59] = $"test {id}",             // TestName
            [62] = url,                      // Url
        };

        Agent.InScope(scope =>
        {
            var serializer = scope.Resolve<ISerializer>();
            // The maps come back in the order given, so maps[1] is test 102.
            var payload = serializer.Serialize(new[]
            {
                Test(101, "tcp://127.0.0.1:22", AvailableMonitorTypeFlags.SyntheticNodePortTcp),
                Test(102, "http://127.0.0.1:8080/", AvailableMonitorTypeFlags.SyntheticNodeSingleObject),
            });

            var maps = serializer.Deserialize(payload);
            Assert.Equal(2, maps.Count);
            Assert.Equal("http://127.0.0.1:8080/", maps[1][62]);

            var mapper = scope.Resolve<ICoreDataMapper>();
            // GroupNumber is written as int 2 and mapped to a byte on the entity.
            var tests = maps.Select(mapper.MapData<ISyntheticNodeTest>).ToList();
            Assert.Equal(101L, tests[0].TestId);
            Assert.Equal("tcp://127.0.0.1:22", tests[0].Url);
            Assert.Equal(AvailableMonitorTypeFlags.SyntheticNodeSingleObject, tests[1].MonitorTypeBitFlags);
            Assert.Equal((byte)2, tests[1].GroupNumber);
            Assert.Equal("test 102", tests[1].TestName);
        });
    }
}
