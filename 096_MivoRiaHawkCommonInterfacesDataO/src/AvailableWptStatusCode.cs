/*
 * Defines the status codes used for WPT test queueing, result upload, instant tests and asset
 * downloads, and each value's trailing comment gives the HTTP status it goes with. The
 * InternalsVisibleTo attribute below applies to the whole assembly. It opens this assembly's
 * internal members to MivoRia.Stage.Common.Test, even though the enum itself is public.
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MivoRia.Stage.Common.Test")]

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    /// <summary>
    /// Values run without gaps from 0 to 42 and then jump to Unknown at 255, so 43 through 254 are
    /// unassigned. The underlying type is int, so a cast from any other integer still compiles and
    /// yields an unnamed value.
    /// </summary>
    public enum AvailableWptStatusCode
    {
        /// <summary>
        /// As zero, None is what default(AvailableWptStatusCode) and any unassigned field of this
        /// type hold, not Unknown.
        /// </summary>
        None                                             = 0, // Not defined in the enum, except as an improper value catch

        // 10 or lower are status 200's (ie. not an error)
        NoTestData                                       = 01, // 200

        // Status 401
        InvalidPriority                                  = 02, // 401
        NoNodeProvided                                   = 03, // 401
        InvalidNodeProvided                              = 04, // 401
        ServerInactive                                   = 05, // 401
        NodeNotWpt                                       = 06, // 401
        WrongPopulation                                  = 07, // 401
        InvalidHeader                                    = 08, // 401
        NoTestKeyProvided                                = 09, // 401
        NoPriorityProvided                               = 10, // 401
        NoUpdateCodeProvided                             = 11, // 401
        InvalidUpdateCode                                = 12, // 401
        NoMachineNameProvided                            = 13, // 401
        QueueIsEmpty                                     = 14, // 401
        TestAlreadyInQueue                               = 15, // 401
        InconsistentState                                = 16, // 401
        ImproperlyFormattedParameters                    = 17, // 401
        JsonParsingError                                 = 18, // 401
        PayloadIsTooBig                                  = 19, // 401
        InvalidTestKeyProvided                           = 20, // 401
        TestDoesNotExist                                 = 21, // 401
        TestAlreadyUploaded                              = 22, // 401
        InternalError                                    = 23, // 401

        // Status 403

        TestNotInQueue                                   = 24, // 403

        // Status 500
        TestResultsMissingSaasTestId                     = 25, // 500
        TestResultsMissingSaasDeviceTypeId               = 26, // 500
        TestResultsMissingTimestamp                      = 27, // 500
        TestResultsSaasTestInvalidOrInactive             = 28, // 500
        TestResultsSaasTestProductInvalid                = 29, // 500
        TestResultsSaasTestDivisionInvalid               = 30, // 500
        TestResultsErrorParsingContent                   = 31, // 500
        TestResultsOtherError                            = 32, // 500
        MachineNotReady                                  = 33, // 500

        // Status 500, for Instant Tests
        TestResultsMissingInstantTestId                  = 34, // 500
        TestResultsMissingInstantDivisionId              = 35, // 500
        TestResultsInstantTestDivisionInvalid            = 36, // 500
        QueueInstantTestMissingValidDivisionId           = 37, // 500
        QueueInstantTestMissingInstantTestId             = 38, // 500

        // Status 400, for downloads
        DownloadAssetInvalidChecksum                     = 39, // 400
        DownloadAssetCannotStoreLocally                  = 40, // 400
        DownloadAssetUnrecognized                        = 41, // 400

        /// <summary>
        /// ServerShutdown is the only value mapped to 419, and it sits outside the grouped
        /// sections.
        /// </summary>
        ServerShutdown                                   = 42, // 419

        /// <summary>
        /// Unknown at 255 is a named member, so Enum.IsDefined returns true for it, unlike the
        /// values 43 through 254.
        /// </summary>
        Unknown                                          = 255 // Not defined in the enum, except as a default
        
    }
}
