/*
 * Checks that a websocket raw record's transaction command failure text survives conversion to a
 * byte array and back.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using Xunit;

namespace BackEnd.Tests;

public class SyntheticNodeWebSocketRawDataTests
{
    [Fact]
    public void A_binary_round_trip_keeps_the_transaction_command_failure()
    {
        var raw = new SyntheticNodeWebSocketRawData { TransactionCommandFailure = "Element not found" };

        // The record is converted to bytes and straight back in one expression, so the binary
        // utility's own format is all that is exercised.
        var read = BinaryFileUtility.ConvertFromByteArray<SyntheticNodeWebSocketRawData>(BinaryFileUtility.ConvertToByteArray(raw, 256));

        Assert.Equal("Element not found", read.TransactionCommandFailure);
    }
}
