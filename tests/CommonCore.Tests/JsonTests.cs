/*
 * xUnit checks of the core JSON and serialization helpers. They cover parsing a negative number
 * under a culture with another minus sign, building JSON from a list holding a ulong, skipping a
 * MessagePack extension value, and round-tripping IP addresses. They also check that
 * serialization-code generation gets past a contract it cannot build.
 */
using System.Collections;
using System.Globalization;
using System.Net;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using Xunit;

namespace CommonCore.Tests;

public class JsonTests
{
    [Fact]
    public void JsonObject_parses_a_negative_integer_under_a_culture_with_another_minus_sign()
    {
        // CurrentCulture stays set on the running thread, so the finally block puts the saved
        // value back and later tests on that thread are not affected.
        var saved = CultureInfo.CurrentCulture;
        try
        {
            // If the parse took its minus sign from the current culture's number format, the ASCII
            // "-" in "-12" would not be read as a sign here.
            CultureInfo.CurrentCulture = new CultureInfo("fa-IR");
            var json = new JsonObject();
            json.Parse("{\"n\":-12}");
            Assert.Equal(-12, json["n"].IntegerObject);
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
    }

    [Fact]
    public void JsonSerializationBuilder_writes_a_ulong_above_long_MaxValue_in_a_list()
    {
        var builder = JsonSerializationBuilder.Create();
        // The cast picks the non-generic ICollection overload. ulong.MaxValue is above
        // long.MaxValue, so it fits only in an unsigned 64-bit value.
        builder.AddEntryForce("list", (ICollection)new List<ulong> { ulong.MaxValue });
        Assert.Equal(ulong.MaxValue, builder.JsonObject["list"][0].UnsignedIntegerObject);
    }

    [Fact]
    public void ReadMessagePackSkip_steps_over_a_whole_fixext_value()
    {
        // fixext 1 (0xd4), ext type 1, one data byte 0x2a, then the positive fixint 5.
        using var stream = new MemoryStream(new byte[] { 0xd4, 0x01, 0x2a, 0x05 });
        var reader = new BinaryReader(stream);
        JsonObject.ReadMessagePackSkip(reader);
        // If the skip stopped short of the extension's data byte, this read would return 0x2a
        // instead of 0x05.
        Assert.Equal(0x05, reader.ReadByte());
    }

    [Fact]
    public void SerializationManager_reads_back_the_IP_addresses_it_writes_and_still_reads_address_bytes()
    {
        var address = IPAddress.Parse("192.168.1.20");
        Assert.Equal(address, SerializationManager.Deserialize<IPAddress>(SerializationManager.Serialize(address, false)));
        var addressStruct = IPAddressStruct.Parse("2001:db8::7");
        Assert.Equal(addressStruct, SerializationManager.Deserialize<IPAddressStruct>(SerializationManager.Serialize(addressStruct, false)));
        // A JsonObject built straight from the four IPv4 address bytes must also deserialize to
        // the same IPAddress, not only the form Serialize writes.
        Assert.Equal(address, SerializationManager.Deserialize<IPAddress>(new JsonObject(address.GetAddressBytes())));
    }

    [CPDataContract(901)]
    public class ContractThatCannotBeBuilt
    {
        /// <summary>
        /// This member has a getter and no setter, which is what makes the contract one that
        /// generation cannot build.
        /// </summary>
        [CPMember(1)]
        public int ReadOnly { get { return 0; } }
    }

    [CPDataContract(902)]
    public class ContractAfterTheBrokenOne
    {
        [CPMember(1)]
        public int Value { get; set; }
    }

    [Fact]
    public void CreateSerializationCode_skips_a_contract_that_fails_and_still_writes_the_ones_after_it()
    {
        // Generates code for the contracts in this namespace of the test assembly. The later
        // contract's name must still appear even though an earlier one failed.
        string code = SerializationManager.CreateSerializationCode("CommonCore.Tests", typeof(JsonTests).Assembly.FullName);
        Assert.Contains(nameof(ContractAfterTheBrokenOne), code);
    }
}
