namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Contract ids (CPDataContract) of data objects named by type rather than by number; the value
    /// is the id the same class carries in the other copy of this library.
    /// </summary>
    public enum DataObjectType : ushort
    {
        SyntheticNodeHostCollection = 69,
    }
}
