namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
[System.Flags]
public enum AvailableDataViewFlags
{
/// <summary>
/// IsDistributed is the only bit so far.
/// </summary>
None = 0,

/// <summary>
/// This indicates that the database server side should produce the data from this report in a distributed fashion,
/// which will then have to be summarized after query complete.
/// </summary>
IsDistributed = 1
}
}
