namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Stored as a byte, with zero undefined.
    /// </summary>
    public enum StackMapIssueSourceType : byte
    {
        StackMap = 1,
        InternetSonarService = 2, // Referenced in the ISD (is-down) section 
        IsDown = 3,
        InternetSonarIsp = 4,
    }
}
