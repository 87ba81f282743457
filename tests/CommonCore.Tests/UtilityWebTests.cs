using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using Xunit;

namespace CommonCore.Tests;

public class UtilityWebTests
{
    [Fact]
    public void BitArrayStruct_counts_set_bits_from_a_start_bit()
    {
        var bits = new BitArrayStruct(16);
        for (var i = 0; i < 16; i++) bits.Set(i, true);

        // Counting from bit 1 skips bit 0, so 16 set bits give 15.
        Assert.Equal(15, bits.GetCountSet(1));
    }

    [Fact]
    public void ObjectUtility_compares_dictionaries_holding_null_values()
    {
        IDictionary<string, string> a = new Dictionary<string, string> { { "k", null } };
        IDictionary<string, string> b = new Dictionary<string, string> { { "k", null } };
        IDictionary<string, string> c = new Dictionary<string, string> { { "k", "v" } };

        Assert.True(ObjectUtility.Equals(a, b));
        Assert.False(ObjectUtility.Equals(a, c));
    }

    [Fact]
    public void RegularExpressionUtility_builds_a_regex_for_non_latin_text()
    {
        // Matches the text both raw and with ä and ö percent-encoded as single bytes (%E4, %F6),
        // while д stays as it is.
        var regex = RegularExpressionUtility.RegexForEveryEncodeCombination("pässwörд");

        Assert.Matches(regex, "pässwörд");
        Assert.Matches(regex, "p%E4ssw%F6rд");
    }

    [Fact]
    public void HttpHeaderUtility_accepts_a_day_precision_header_from_just_before_midnight()
    {
        var created = new DateTime(2024, 3, 14, 23, 59, 0, DateTimeKind.Utc);
        // Created at 23:59 with day precision; the check two minutes later falls on the next day
        // and must still pass.
        var header = HttpHeaderUtility.CreateSimpleEncryptedHeaderGeoLocationIdentifier(42, created, DateTimeUtility.Format.YYYYMMDD, false);

        Assert.True(HttpHeaderUtility.ValidateGeoLocationIdentifier(created.AddMinutes(2), header, out var senderId, DateTimeUtility.Format.YYYYMMDD));
        Assert.Equal("42", senderId);
    }

    [Fact]
    public void ProcessUtility_runs_a_command_with_more_output_than_a_pipe_holds()
    {
        // Writes 300000 bytes to each of stdout and stderr; both pipes have to be drained, or the
        // child blocks and the 5000 wait runs out.
        Assert.True(ProcessUtility.RunExternalAndWaitForExit("/bin/sh", "-c \"head -c 300000 /dev/zero; head -c 300000 /dev/zero >&2\"", 5000));
    }
}
