/*
 * Two partition kinds: the zero default is Synthetic, and RealUser is 1.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePartitionType
    {
        Synthetic = 0,
        RealUser = 1,
    }
}
