/*
 * Byte-sized association check results: Valid is 0 and the default, the Invalid reasons are 1–3,
 * and Unknown, New and Conflict are 4–6.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableStackMapServiceAssociationStatus : byte
    {
        Valid                           = 0,
        InvalidSourceSameAsDestination  = 1,
        InvalidCreatesCycle             = 2,
        InvalidTooManyAssociations      = 3,
        Unknown                         = 4,
        New                             = 5,
        Conflict                        = 6,
    }
}
