/*
 * Checks that cloning a version 1 unique-string measurement after one aggregation gives a copy
 * that writes exactly the same bytes.
 */
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using Xunit;

namespace BackEnd.Tests;

public class UniqueStringMeasurementTests
{
    /// <summary>
    /// Writes a measurement into a memory stream and returns the bytes, so two measurements can be
    /// compared byte for byte.
    /// </summary>
    static byte[] Bytes(Measurement measurement)
    {
        var stream = new MemoryStream();
        measurement.Write(new BinaryWriter(stream));
        return stream.ToArray();
    }

    [Fact]
    public void A_clone_of_a_version_1_measurement_writes_the_same_record()
    {
        // The version is set explicitly to 1, so the clone must carry it over for the written
        // records to match.
        var measurement = new UniqueStringMeasurement { Version = 1 };
        measurement.Aggregate("a");

        var copy = (UniqueStringMeasurement)measurement.Clone();

        Assert.Equal(Bytes(measurement), Bytes(copy));
    }
}
