using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using Xunit;

namespace AgentDomain.Tests;

/// <summary>A value struct built from char data through its StringValueObjectConverter.</summary>
public class StringValueObjectConverterTests
{
    [Fact]
    public void FromCharArray_GivesTheValueType()
    {
        // The converter must accept char[] as well as string, and the result must equal one built
        // from the same text.
        var converter = TypeDescriptor.GetConverter(typeof(TestUserName));

        Assert.True(converter.CanConvertFrom(typeof(char[])));
        Assert.Equal(new TestUserName("probe"), converter.ConvertFrom("probe".ToCharArray()));
    }
}
