namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Binary layout versions of the feeder records that later moved to BSON; counted from zero.
    /// </summary>
    public enum DataVersion : byte
    {
        First = 0,
        Second = 1,
        Third = 2
    }
}
