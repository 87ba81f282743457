using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Net;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>Value types through their TypeConverters, the way policy settings are read.</summary>
public class ValueTypeTests
{
    /// <summary>
    /// The ! only silences nullability. For a struct T, a null result would fail on unboxing.
    /// </summary>
    private static T FromText<T>(string text) => (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text)!;
    private static string ToText<T>(T value) => TypeDescriptor.GetConverter(typeof(T)).ConvertToInvariantString(value)!;

    [Fact]
    public void TestId_ConvertsToAndFromItsPrefixedText()
    {
        // The M prefix gives a Manual id whose first two parts are 0; the number after the prefix
        // is its long value.
        var manual = FromText<TestId>("M7");
        Assert.Equal(new TestId(0, 0, 7), manual);
        Assert.Equal(TestIdType.Manual, manual.IdType);
        Assert.Equal(7L, (long)manual);
        Assert.Equal("I42", ToText(new TestId(10, 42)));
        // Invalid needs a text form that the converter reads back to Invalid.
        Assert.Equal(TestId.Invalid, FromText<TestId>(ToText(TestId.Invalid)));
    }

    [Theory]
    [InlineData("X5")]   // unknown prefix
    [InlineData("Sabc")] // not a number
    [InlineData("A5")]   // a kind no TestId holds
    public void TestId_InvalidTextTakesFormatError(string text)
    {
        Assert.Throws<FormatException>(() => FromText<TestId>(text));
    }

    [Fact]
    public void MonitorSetId_And_InternetPort_ConvertThroughTheIntegralConverter()
    {
        Assert.Equal(new MonitorSetId(255), FromText<MonitorSetId>("255"));
        Assert.Equal("0", ToText(new MonitorSetId(0)));
        // Zero is a real id. Invalid is a separate value with its own text, read below.
        Assert.NotEqual(MonitorSetId.Invalid, new MonitorSetId(0));
        Assert.Equal(MonitorSetId.Invalid, FromText<MonitorSetId>("<MonitorSetId.Invalid>"));
        // 256 does not fit the id's range (255 does), so the integral converter throws instead of
        // wrapping.
        Assert.Throws<OverflowException>(() => FromText<MonitorSetId>("256"));

        Assert.Equal(InternetPort.Https, FromText<InternetPort>("443"));
        // 70000 is outside the port range and is rejected at construction.
        Assert.Throws<ArgumentOutOfRangeException>(() => new InternetPort(70000));
    }

    [Fact]
    public void GlobalVariables_RoundTripAsJson_AndRejectBadText()
    {
        var vars = FromText<GlobalVariables>("{\"host\":\"a\",\"port\":\"80\"}");
        Assert.Equal(2, vars.Count);
        Assert.Equal("a", vars["host"]);
        // Keys keep their insertion order and values stay strings, so the text matches the input
        // exactly.
        Assert.Equal("{\"host\":\"a\",\"port\":\"80\"}", ToText(vars));
        // Invalid reads back as the very same instance, not an equal copy.
        Assert.Same(GlobalVariables.Invalid, FromText<GlobalVariables>(ToText(GlobalVariables.Invalid)));
        Assert.Throws<FormatException>(() => FromText<GlobalVariables>("{not json"));
    }
}
