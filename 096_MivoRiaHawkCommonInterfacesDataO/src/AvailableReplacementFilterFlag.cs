namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Each value is a single bit, but there is no [Flags], so with both set the value is 3 and
    /// ToString prints 3.
    /// </summary>
    public enum AvailableReplacementFilterFlag
    {
        None = 0,
        UsePattern = 0x00000001, // determines whether to replace by pattern instead of just first occurence
        UseGroup =  0x00000002, // determines whether to replace by group instead of whole match
    }
}
