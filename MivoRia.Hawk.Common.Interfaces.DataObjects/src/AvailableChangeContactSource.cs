namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
/// <summary>
/// Lists the sources of a contact that made a tracked change.
/// </summary>
public enum AvailableChangeContactSource
{
/// <summary>
/// Only member, so every zero value reads as HawkContact.
/// </summary>
HawkContact = 0
}
}
