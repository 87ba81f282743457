/*
 * Checks that a reachability score written to a JSON object, and separately into a byte-keyed
 * dictionary of JSON objects, reads back as the same "numerator/denominator" text in both forms.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using Xunit;

namespace BackEnd.Tests;

public class BgpDataItemReachabilityScoreTests
{
    [Theory]
    [InlineData(5, 3)]
    [InlineData(5, 0)]
    public void Json_round_trip_keeps_the_stored_denominator(byte numerator, byte denominator)
    {
        new BgpDataItemReachabilityScore(numerator, denominator).Write(out JsonObject json);
        var bytes = new Dictionary<byte, JsonObject>();
        // This overload fills the given dictionary, where the one above hands back a single JSON
        // object through its out parameter.
        new BgpDataItemReachabilityScore(numerator, denominator).Write(bytes);

        var read = new BgpDataItemReachabilityScore();
        read.Read(json);
        var readBytes = new BgpDataItemReachabilityScore();
        readBytes.Read(bytes);

        // The 5 and 0 case expects "5/0", so a zero denominator must come back unchanged from both
        // formats.
        Assert.Equal($"{numerator}/{denominator}", read.ToString());
        Assert.Equal($"{numerator}/{denominator}", readBytes.ToString());
    }
}
