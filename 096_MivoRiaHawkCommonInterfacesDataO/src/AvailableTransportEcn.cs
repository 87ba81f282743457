/*
 * Lists ECN and AccECN outcomes for a transport path, with implicit values counting from zero, so
 * an unset value reads as NotSupported.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableTransportEcn
    {
        NotSupported,
        Supported,
        AccEcnSupported,
        AccEcnCongestionDetected,
        AccEcnBleachingDetected,
        CongestionDetected,
        QuicVersionNotSupported,
        BleachedPath,
        AccEcnBleachedPath
    }
}
