/*
 * Byte-sized lookup reference kinds with explicit values 0–2, so reordering the lines changes
 * nothing.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableInternetServiceLookupReferenceType : byte
    {
        None = 0,
        InternetServiceDetails = 1,
        AssociatedInternetServiceOverride = 2,
    }
}
