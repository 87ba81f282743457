using Xunit;

namespace CommonServer.Tests;

/// <summary>The cities reader, with its resilient reading path callable.</summary>
public class ResilientCityFeederJob : CityFeederJob
{
    public ResilientCityFeederJob(string dir) : base(dir, false) { }
    /// <summary>
    /// Opens the protected resilient reading path to the test.
    /// </summary>
    public bool ReadResilient() => DoWorkResilientReading();
}

public class DictionaryFeederJobTests
{
    [Fact]
    public void DoWorkResilientReading_keeps_the_loaded_data_when_the_file_is_corrupt_and_has_no_backup()
    {
        string root = Path.Combine(Path.GetTempPath(), "feeder-" + Guid.NewGuid().ToString("N"));
        string producerDir = Path.Combine(root, "producer"), consumerDir = Path.Combine(root, "consumer");
        Directory.CreateDirectory(Path.Combine(producerDir, "working"));
        Directory.CreateDirectory(Path.Combine(consumerDir, "working"));
        var producer = new CityFeederJob(producerDir, true);
        Assert.True(producer.DoWork());

        var consumer = new ResilientCityFeederJob(consumerDir);
        // The file goes straight into the consumer's working folder, which is where the resilient
        // read takes it from.
        File.Copy(producer.DirectoryOutputFileName, consumer.DirectoryWorkingFileName);
        Assert.True(consumer.ReadResilient());
        Assert.Equal(3, consumer.GetDictionaryKeys().Count());

        // A damaged file with no ".bak" beside it leaves the cities already loaded in place.
        File.WriteAllText(consumer.DirectoryWorkingFileName, "damaged");
        // The result is not checked: the test asserts only that the three cities already loaded
        // survive.
        consumer.ReadResilient();
        Assert.Equal(new long[] { 1, 2, 3 }, consumer.GetDictionaryKeys().OrderBy(k => k));
    }
}
