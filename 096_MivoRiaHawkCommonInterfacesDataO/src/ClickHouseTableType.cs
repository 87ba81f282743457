/*
 * Lists ClickHouse table kinds with implicit values counting up from None at zero, so inserting or
 * reordering members shifts every later number.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum ClickHouseTableType
    {
        None,
        InternetPulseSingleObject,
        RumMobileError,
        RumMobileRequest,
        RumMobileScreen,
        RumWeb,
        SonarSynthetic,
        SyntheticBgp,
        SyntheticBgpPeerStatus,
        SyntheticHttp,
        SyntheticPing,
        SyntheticSignalDetectionData
    }
}
