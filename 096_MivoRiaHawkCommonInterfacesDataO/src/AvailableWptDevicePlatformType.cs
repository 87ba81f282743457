/*
 * Lists device platforms; Unknown at zero is what an unset value reads.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableWptDevicePlatformType
    {
        Unknown = 0,
        Desktop = 1,
        Mobile = 2,
        Tablet = 3,
    }
}
