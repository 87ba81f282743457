/*
 * Instant test request errors grouped by numeric range: 1–7 for missing or unusable request
 * fields, 10–13 for site or division state, 20–21 for usage limits, 100–106 for server and
 * transport failures, and 255 for unknown.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableGlimpseEndpointInstantTestError
    {
        None                        = 0,
        NoData                      = 1,
        NoUniqueId                  = 2,
        NoSiteId                    = 3,
        NoUrl                       = 4,
        NoValidMonitorTypes         = 5,
        NoTargetedDevices           = 6,
        NoTargetedDevicesValid      = 7,
        InvalidSiteInactive         = 10,
        InvalidSiteNonSonar         = 11,
        InvalidSiteNonInstantTest   = 12,
        InvalidDivisionInactive     = 13,
        InstantTestAlreadyInUse     = 20,
        TooManyInstantTestsPerSite  = 21,

        /// <summary>
        /// The numbering jumps to 100 here, leaving codes 8–9, 14–19 and 22–99 unused.
        /// </summary>
        NotInitializedProperly      = 100,
        InactiveMachine             = 101,
        InvalidRequesterMachine     = 102,
        DataTooBig                  = 103,
        ConnectionFailure           = 104,
        ResponseFailure             = 105,
        InvalidResponseData         = 106,
        Unknown = 255,
    }
}
