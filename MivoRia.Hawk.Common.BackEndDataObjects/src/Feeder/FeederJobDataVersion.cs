namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Data versions written into the DeltaFullFeederFileHeader of the test feeder files.
    /// </summary>
    public enum FeederJobDataVersion : byte
    {
        Test = 2,
        TestFlyweight = 2,
    }
}
