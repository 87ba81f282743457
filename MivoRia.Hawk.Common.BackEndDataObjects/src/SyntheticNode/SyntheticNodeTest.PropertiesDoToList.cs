/*
 * Presents the settings of one synthetic test as typed properties over a few backing stores. Most
 * boolean "Do..." switches have no field of their own. Each one reads and writes either the
 * monitor-type store, through HasMonitorType and SetMonitorType, or the test-flag store, through
 * HasTestFlag and SetTestFlag. The other members wrap private fields, and a few clamp or validate
 * a value on the way in or out. The "Is..." and "Has..." members compute read-only answers from
 * the test type, the ids, the stored strings and the alert list. Several getters also check
 * IsHtmlContentTest, so their result depends on the test type as well as on their own flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public partial class SyntheticNodeTest : BaseVersionedData, ICloneable, IComparable<SyntheticNodeTest>, IDataValidator, IEquatable<SyntheticNodeTest>, IInstantTestDefinition, IJsonReaderWriter, IJsonRequestReader, IJsonReaderWriterByteDictionary, IKey, IRandomize
    {
        #region - Properties -

        ///////////
        /// Bits //////////////////////////////////////////////////////////////////
        ///

        #region > DoDnsExperience <

        [IgnoreDataMember]
        public bool DoDnsExperience
        {
            get
            {
                // The value comes from the monitor-type store, not from a field. IgnoreDataMember
                // keeps this boolean view out of data-contract serialization.
                return HasMonitorType(AvailableMonitorType.NodeDnsExperience);
            }
            set
            {
                // Passing value straight through lets the same call both set and clear the
                // NodeDnsExperience monitor type.
                SetMonitorType(AvailableMonitorType.NodeDnsExperience, value);
            }
        }
        #endregion

        #region > DoDnsExperienceBiasTowardsBest <

        [IgnoreDataMember]
        public bool DoDnsExperienceBiasTowardsBest
        {
            get
            {
                // This getter reads the test-flag store, not the monitor-type store that
                // DoDnsExperience reads, so the two are held in separate places.
                return HasTestFlag(AvailableTestFlag.DoDnsExperienceBiasTowardsBest);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoDnsExperienceBiasTowardsBest, value);
            }
        }
        #endregion

        #region > DoDnsExperienceCacheTopLevelDomain <

        [IgnoreDataMember]
        public bool DoDnsExperienceCacheTopLevelDomain
        {
            get
            {
                // Like the other DNS options below it, this is a test flag held apart from the DNS
                // monitor types.
                return HasTestFlag(AvailableTestFlag.DoDnsExperienceCacheTopLevelDomain);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoDnsExperienceCacheTopLevelDomain, value);
            }
        }
        #endregion

        #region > DoDnsHostNameBind <
        /// <summary>
        /// Force the Client to be bound to the given IP the Host name resolves to.
        /// </summary>    
        [IgnoreDataMember]
        public bool DoDnsHostNameBind
        {
            get
            {
                // The summary above describes the intended effect; this property only stores and
                // reads the DoDnsHostNameBind test flag.
                return HasTestFlag(AvailableTestFlag.DoDnsHostNameBind);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoDnsHostNameBind, value);
            }
        }
        #endregion

        #region > DoDnsNameServerId <

        [IgnoreDataMember]
        public bool DoDnsNameServerId
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoDnsNameServerId);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoDnsNameServerId, value);
            }
        }
        #endregion

        #region > DoDnsNoRecursion <
        /// <summary>
        /// Indicate we don't want the given DNS Server(s) to recursively query the requested domain.  
        /// The flag is simply sent in the Dns Query we send out and is ignored if the given DNS Server(s) ignore this flag.
        /// </summary>   
        [IgnoreDataMember]
        public bool DoDnsNoRecursion
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoDnsNoRecursion);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoDnsNoRecursion, value);
            }
        }
        #endregion

        #region > DoDnsTryNextNameServerUponFailure <

        [IgnoreDataMember]
        public bool DoDnsTryNextNameServerUponFailure
        {
            get
            {
                // This is a test flag, not a monitor type, so reading it says nothing about
                // whether any DNS monitor type is selected.
                return HasTestFlag(AvailableTestFlag.DoDnsTryNextNameServerUponFailure);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoDnsTryNextNameServerUponFailure, value);
            }
        }
        #endregion

        #region > DoDnsTrace <

        [IgnoreDataMember]
        public bool DoDnsTrace
        {
            get
            {
                // Maps to NodeDnsTrace. DoTraceRoute further down maps to NodeTrace, so the two
                // properties use different monitor types.
                return HasMonitorType(AvailableMonitorType.NodeDnsTrace);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeDnsTrace, value);
            }
        }
        #endregion

        #region > DoDnsViaTcp <

        [IgnoreDataMember]
        public bool DoDnsViaTcp
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoDnsViaTcp);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoDnsViaTcp, value);
            }
        }
        #endregion

        #region > DoEnableAdblock <

        [IgnoreDataMember]
        public bool DoEnableAdblock
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoEnableAdblock);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoEnableAdblock, value);
            }
        }
        #endregion

        #region > DoEnableDnssec <

        [IgnoreDataMember]
        public bool DoEnableDnssec
        {
            get
            {
                // DNSSEC, adblock and the pinning options below are all test flags; none of them
                // reads the monitor-type store.
                return HasTestFlag(AvailableTestFlag.DoEnableDnssec);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoEnableDnssec, value);
            }
        }
        #endregion

        #region > DoEnforceCertificatePinning <

        [IgnoreDataMember]
        public bool DoEnforceCertificatePinning
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoEnforceCertificatePinning);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoEnforceCertificatePinning, value);
            }
        }
        #endregion

        #region > DoEnforcePublicKeyPinning <

        [IgnoreDataMember]
        public bool DoEnforcePublicKeyPinning
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoEnforcePublicKeyPinning);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoEnforcePublicKeyPinning, value);
            }
        }
        #endregion

        #region > DoEmulatedApi <

        [IgnoreDataMember]
        public bool DoEmulatedApi
        {
            get
            {
                // Maps to the plain Node monitor type rather than to a Node-prefixed variant. No
                // other property in this file uses that member.
                return HasMonitorType(AvailableMonitorType.Node);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.Node, value);
            }
        }
        #endregion

        #region > DoFtp <

        [IgnoreDataMember]
        public bool DoFtp
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeFtp);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeFtp, value);
            }
        }
        #endregion

        #region > DoHostCollection <

        [IgnoreDataMember]
        public bool DoHostCollection
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoHostCollection);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoHostCollection, value);
            }
        }
        #endregion

        #region > DoIgnoreNodeProxySetting <

        [IgnoreDataMember]
        public bool DoIgnoreNodeProxySetting
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoIgnoreNodeProxySetting);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoIgnoreNodeProxySetting, value);
            }
        }
        #endregion

        #region > DoIgnoreResponseCodeFailures <

        [IgnoreDataMember]
        public bool DoIgnoreResponseCodeFailures
        {
            get
            {
                // A test flag that the setter stores unchanged; it is independent of
                // DoIgnoreSslErrors and DoIgnoreRedirections, which have their own flags.
                return HasTestFlag(AvailableTestFlag.DoIgnoreResponseCodeFailures);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoIgnoreResponseCodeFailures, value);
            }
        }
        #endregion

        #region > DoIgnoreSslErrors <
        /// <summary>
        /// If previously set on the URL, skip the certificate validation check and don’t fail the URL if there is a certificate failure.
        /// </summary>
        [IgnoreDataMember]
        public bool DoIgnoreSslErrors
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoIgnoreSslErrors);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoIgnoreSslErrors, value);
            }
        }

        #endregion

        #region > DoImap <

        [IgnoreDataMember]
        public bool DoImap
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeImap);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeImap, value);
            }
        }
        #endregion

        #region > DoImplicitFtpsSslNegotiation <

        [IgnoreDataMember]
        public bool DoImplicitFtpsSslNegotiation
        {
            get
            {
                // A test flag kept apart from DoFtp and DoSftp, which select monitor types.
                return HasTestFlag(AvailableTestFlag.DoImplicitFtpsSslNegotiation);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoImplicitFtpsSslNegotiation, value);
            }
        }

        #endregion

        #region > DoMqtt <

        [IgnoreDataMember]
        public bool DoMqtt
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeMqtt);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeMqtt, value);
            }
        }
        #endregion

        #region > DoNtp <

        [IgnoreDataMember]
        public bool DoNtp
        {
            get
            {
                // Like most monitor-type switches here, it has no test-type exclusion; only the
                // ping and port getters and DoVerifyOnError check IsHtmlContentTest.
                return HasMonitorType(AvailableMonitorType.NodeNtp);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeNtp, value);
            }
        }

        #endregion

        #region > DoPing <

        [IgnoreDataMember]
        public bool DoPing
        {
            get
            {
                // The stored flag is combined with !IsHtmlContentTest, so an ApiHtml test reads
                // false even after DoPing = true. Example: with _testTypeId equal to ApiHtml,
                // setting DoPing to true stores the flag but DoPing returns false. If _testTypeId
                // later holds ApiUrl, the same stored flag reads true with no new assignment.
                return HasMonitorType(AvailableMonitorType.NodePing) && !IsHtmlContentTest;
            }
            set
            {
                // The setter never checks the test type. For an HTML content test, reading the
                // property and writing the result back assigns false and clears a flag that was
                // set.
                SetMonitorType(AvailableMonitorType.NodePing, value);
            }
        }
        #endregion

        #region > DoPingAny <

        /// <summary>
        /// Read-only, and unlike its neighbours it carries no IgnoreDataMember attribute.
        /// </summary>
        public bool DoPingAny
        {
            get
            {
                // Tests the raw _monitorTypeBitFlags against the
                // MonitorTypeBitFlagsAnySyntheticPing mask in a single SyntheticUtility call. It
                // then applies the same ApiHtml exclusion that DoPing uses.
                return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticPing, _monitorTypeBitFlags) && !IsHtmlContentTest;
            }
        }
        #endregion

        #region > DoPingTcp <

        [IgnoreDataMember]
        public bool DoPingTcp
        {
            get
            {
                // Same rule as DoPing: the flag is stored regardless of test type, but it reads
                // false for an HTML content test.
                return HasMonitorType(AvailableMonitorType.NodePingTcp) && !IsHtmlContentTest;
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodePingTcp, value);
            }
        }
        #endregion

        #region > DoPingUdp <

        [IgnoreDataMember]
        public bool DoPingUdp
        {
            get
            {
                // The UDP ping follows the same ApiHtml exclusion as the TCP and plain variants.
                return HasMonitorType(AvailableMonitorType.NodePingUdp) && !IsHtmlContentTest;
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodePingUdp, value);
            }
        }

        #endregion

        #region > DoSyntheticNodeEdge <

        [IgnoreDataMember]
        public bool DoSyntheticNodeEdge
        {
            get
            {
                // Maps to the NodeEdge monitor type with no test-type check.
                return HasMonitorType(AvailableMonitorType.NodeEdge);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeEdge, value);
            }
        }
        #endregion

        #region > DoPortTcp <

        [IgnoreDataMember]
        public bool DoPortTcp
        {
            get
            {
                // Port checks are suppressed for HTML content tests in the same way as the ping
                // checks, and DoPortUdp below does the same.
                return HasMonitorType(AvailableMonitorType.NodePortTcp) && !IsHtmlContentTest;
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodePortTcp, value);
            }
        }
        #endregion

        #region > DoPortUdp <

        [IgnoreDataMember]
        public bool DoPortUdp
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodePortUdp) && !IsHtmlContentTest;
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodePortUdp, value);
            }
        }
        #endregion

        #region > DoIgnoreRedirections <

        [IgnoreDataMember]
        public bool DoIgnoreRedirections
        {
            get
            {
                // A test flag read and written unchanged, with no dependence on the test type.
                return HasTestFlag(AvailableTestFlag.DoIgnoreRedirections);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoIgnoreRedirections, value);
            }
        }
        #endregion

        #region > DoRunPageSpeed <

        [IgnoreDataMember]
        public bool DoRunPageSpeed
        {
            get
            {
                // A test flag stored independently of the stop and capture options below.
                return HasTestFlag(AvailableTestFlag.DoRunPageSpeed);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoRunPageSpeed, value);
            }
        }
        #endregion

        #region > DoSelfVersusThirdPartyZones <

        [IgnoreDataMember]
        public bool DoSelfVersusThirdPartyZones
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoSelfVersusThirdPartyZones);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoSelfVersusThirdPartyZones, value);
            }
        }
        #endregion

        #region > DoSftp <

        [IgnoreDataMember]
        public bool DoSftp
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeSftp);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeSftp, value);
            }
        }
        #endregion

        #region > DoShellScript <

        [IgnoreDataMember]
        public bool DoShellScript
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeShellScript);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeShellScript, value);
            }
        }
        #endregion

        #region > DoSmtp <

        [IgnoreDataMember]
        public bool DoSmtp
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeSmtp);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeSmtp, value);
            }
        }
        #endregion

        #region > DoSsh <

        [IgnoreDataMember]
        public bool DoSsh
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeSsh);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeSsh, value);
            }
        }
        #endregion

        #region > DoSsl <

        [IgnoreDataMember]
        public bool DoSsl
        {
            get
            {
                // DoSsl selects a monitor type. DoIgnoreSslErrors and the two pinning switches are
                // test flags, so each group is held in its own store.
                return HasMonitorType(AvailableMonitorType.NodeSsl);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeSsl, value);
            }
        }
        #endregion

        #region > DoStopOnDocumentComplete <

        [IgnoreDataMember]
        public bool DoStopOnDocumentComplete
        {
            get
            {
                // Both stop options are separate test flags, and each setter touches only its own
                // flag.
                return HasTestFlag(AvailableTestFlag.DoStopOnDocumentComplete);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoStopOnDocumentComplete, value);
            }
        }
        #endregion

        #region > DoStopOnDomContentLoaded <

        [IgnoreDataMember]
        public bool DoStopOnDomContentLoaded
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoStopOnDomContentLoaded);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoStopOnDomContentLoaded, value);
            }
        }
        #endregion

        #region > DoStoreCaptureDataInCloud <
        /// <summary>
        /// Deprecated, we will no longer be storing Capture Data in the cloud.
        /// </summary>
        [IgnoreDataMember, Obsolete]
        public bool DoStoreCaptureDataInCloud
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoStoreCaptureDataInCloud);
            }
            set
            {
                // The assigned value is ignored. Every assignment, true or false, passes false, so
                // assigning can only clear the flag. The getter still returns true if the
                // test-flag store already holds the flag.
                SetTestFlag(AvailableTestFlag.DoStoreCaptureDataInCloud, false);
            }
        }
        #endregion

        #region > DoTracing <

        [IgnoreDataMember]
        public bool DoTracing
        {
            get
            {
                return HasTestFlag(AvailableTestFlag.DoTracing);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoTracing, value);
            }
        }
        #endregion

        #region > DoUploadCapturesToDataCenterCaptureServer <

        [IgnoreDataMember]
        public bool DoUploadCapturesToDataCenterCaptureServer
        {
            get
            {
                // A test flag read and written unchanged, next to the obsolete cloud-storage
                // switch above.
                return HasTestFlag(AvailableTestFlag.DoUploadCapturesToDataCenterCaptureServer);
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoUploadCapturesToDataCenterCaptureServer, value);
            }
        }
        #endregion

        #region > DoStreaming <

        [IgnoreDataMember]
        public bool DoStreaming
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeStreaming);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeStreaming, value);
            }
        }

        #endregion

        #region > DoTraceRoute <

        [IgnoreDataMember]
        public bool DoTraceRoute
        {
            get
            {
                // Maps to NodeTrace, which is separate from the TCP, UDP, QUIC and Sack
                // trace-route monitor types below.
                return HasMonitorType(AvailableMonitorType.NodeTrace);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeTrace, value);
            }
        }
        #endregion

        #region > DoTraceRouteAny <

        public bool DoTraceRouteAny
        {
            get
            {
                // Uses the same one-call mask test as DoPingAny, here against
                // MonitorTypeBitFlagsAnySyntheticTraceRoute. It has no ApiHtml exclusion, so it
                // can read true for an HTML content test, which DoPingAny never does.
                return SyntheticUtility.AreAnyMonitorTypeBitFlagsTargeted(SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute, _monitorTypeBitFlags);
            }
        }
        #endregion

        #region > DoTraceRouteSack <

        [IgnoreDataMember]
        public bool DoTraceRouteSack
        {
            get
            {
                // Each trace-route variant has its own monitor type, so several can be selected at
                // once.
                return HasMonitorType(AvailableMonitorType.NodeTraceRouteSack);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeTraceRouteSack, value);
            }
        }
        #endregion
        #region > DoTraceRouteTcp <

        [IgnoreDataMember]
        public bool DoTraceRouteTcp
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeTraceRouteTcp);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeTraceRouteTcp, value);
            }
        }
        #endregion

        #region > DoTraceRouteUdp <

        [IgnoreDataMember]
        public bool DoTraceRouteUdp
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeTraceRouteUdp);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeTraceRouteUdp, value);
            }
        }
        #endregion

        #region > DoTraceRouteQuic <

        [IgnoreDataMember]
        public bool DoTraceRouteQuic
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeTraceRouteQuic);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeTraceRouteQuic, value);
            }
        }
        #endregion



        #region > DoVerifyOnError <

        [IgnoreDataMember]
        public bool DoVerifyOnError
        {
            get
            {
                // The only test-flag property in this file with the ApiHtml exclusion. Every other
                // such check applies to monitor types.
                return HasTestFlag(AvailableTestFlag.DoVerifyOnError) && !IsHtmlContentTest;
            }
            set
            {
                SetTestFlag(AvailableTestFlag.DoVerifyOnError, value);
            }
        }
        #endregion

        #region > DoWebSocket <

        [IgnoreDataMember]
        public bool DoWebSocket
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeWebSocket);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeWebSocket, value);
            }
        }
        #endregion

        #region > DoWifi <

        [IgnoreDataMember]
        public bool DoWifi
        {
            get
            {
                return HasMonitorType(AvailableMonitorType.NodeWifi);
            }
            set
            {
                SetMonitorType(AvailableMonitorType.NodeWifi, value);
            }
        }
        #endregion

        /// <summary>
        /// When trying to emulate a UserAgent as specified by the EmulatedPlus MonitorType,
        /// use this UserAgent Type.
        /// <para/>
        /// If set to AvailableUserAgentType.Custom, the EmulatedPlusUserAgentString must be 
        /// given.
        /// </summary>    
        [CPMember((byte)24), DataMember]
        public AvailableUserAgentType EmulatedPlusUserAgentType
        {
            get
            {
                // The value is stored exactly as given; this accessor does not check
                // EmulatedPlusUserAgentString, even when the type is Custom.
                return _emulatedPlusUserAgentType;
            }
            set
            {
                _emulatedPlusUserAgentType = value;
            }
        }

        /// <summary>
        /// Holds the user-agent text used alongside EmulatedPlusUserAgentType. It is stored as
        /// given, and null is accepted.
        /// </summary>
        [CPMember((byte)65), DataMember]
        public string EmulatedPlusUserAgentString
        {
            get
            {
                return _emulatedPlusUserAgentString;
            }
            set
            {
                _emulatedPlusUserAgentString = value;
            }
        }


        #region > ExpectedRunTime <

        /// <summary>
        /// Expected run time must be specified for instantaneous tests so the client closes
        /// after all tests are complete.
        /// </summary>   
        [CPMember((byte)25), DataMember]
        public DateTime ExpectedRuntime
        {
            // Stored as given; this accessor does not compare it with the current time or with
            // IsInstantaneousTest.
            get
            {
                return _expectedRuntime;
            }
            set
            {
                _expectedRuntime = value;
            }
        }
        #endregion

        #region > FtpTestBitFlags <

        /// <summary>
        /// Held as an int so any combination of flags fits. The attribute ties it to
        /// AvailableFtpTestFlag with flag semantics.
        /// </summary>
        [CPMember((byte)26, TypeOverride = typeof(AvailableFtpTestFlag), IsTypeOverrideFlags = true), DataMember]
        public int FtpTestBitFlags
        {
            get
            {
                return _ftpTestBitFlags;
            }
            set
            {
                _ftpTestBitFlags = value;
            }
        }
        #endregion

        #region > FtpTestUploadFileSize <

        [CPMember((byte)27), DataMember]
        public int FtpTestUploadFileSize
        {
            get
            {
                // The value is clamped only on read. A stored value below
                // FtpTestUploadFileSizeLimits.MinInt reads back as that minimum, while
                // _ftpTestUploadFileSize keeps the raw number the setter received.
                return Math.Max(FtpTestUploadFileSizeLimits.MinInt, _ftpTestUploadFileSize);
            }
            set
            {
                _ftpTestUploadFileSize = value;
            }
        }
        #endregion

        #region > HasApiPostUrlRealTime <

        public bool HasApiPostUrlRealTime
        {
            get
            {
                // All three conditions must hold: real-time summary enabled, a non-empty post URL,
                // and a format type other than None. Any one failing gives false.
                return DoApiRealTimeSummary && !String.IsNullOrEmpty(_apiPostUrlRealTime) && _apiPostUrlRealTimeFormatType != AvailableApiPostFormatType.None;
            }
        }
        #endregion

        #region > HasAuthenticationPasswordKey <

        public bool HasAuthenticationPasswordKey
        {
            get
            {
                // Both null and zero-length count as having no key.
                return _authenticationPasswordKey != null && _authenticationPasswordKey.Length > 0;
            }
        }
        #endregion

        #region > HasAuthenticationUserNamePassword <

        public bool HasAuthenticationUserNamePassword
        {
            get
            {
                // DecryptPassword runs on every read, but only when the user name is non-empty,
                // because && stops early. Example: a user name "x" with a password that decrypts
                // to an empty string gives false.
                return !String.IsNullOrEmpty(_authenticationUserName) && !String.IsNullOrEmpty(DecryptPassword());
            }
        }
        #endregion

        #region > HasCertificateData <

        public bool HasCertificateData
        {
            get
            {
                // Certificate data counts only when non-null and longer than zero.
                return _certificateData != null && _certificateData.Length > 0;
            }
        }
        #endregion

        #region > HasCertificateThumbprint <

        public bool HasCertificateThumbprint
        {
            get
            {
                // Only null is checked here, so an empty thumbprint still counts as present.
                // HasCertificateData, by contrast, also checks the length.
                return _certificateThumbprint != null;
            }
        }
        #endregion

        #region > HasPublicKeyThumbprint <

        public bool HasPublicKeyThumbprint
        {
            get
            {
                // Same null-only rule as HasCertificateThumbprint.
                return _publicKeyThumbprint != null;
            }
        }
        #endregion

        #region > HasTreatAsFailureAlerts <

        [DataMember]
        public bool HasTreatAsFailureAlerts
        {
            get
            {
                bool hasFailureFeederAlertGroupItem = false;

                // CountAlertGroupItems sets the loop bound. Indexing _listAlertGroupItems relies
                // on that count not exceeding the list's length.
                int countAlerts = CountAlertGroupItems;
                // A count of zero or less skips the loop, so the result is false.
                if (0 < countAlerts)
                {
                    for (int x = 0; x < countAlerts; x++)
                    {
                        if (_listAlertGroupItems[x].DoTreatAsPageFailure)
                        {
                            hasFailureFeederAlertGroupItem = true;
                            // Stops at the first item with DoTreatAsPageFailure, because one match
                            // is enough for true.
                            break;
                        }
                    }
                }

                return hasFailureFeederAlertGroupItem;
            }
            // The empty setter accepts and discards any assigned value, including one read from a
            // serialized copy. The result is always recomputed from the list.
            set { }
        }
        #endregion

        #region > HasEncryptedUsername <

        public bool HasEncryptedUserName
        {
            get
            {
                return _hasEncryptedUserName;
            }
        }

        #endregion

        #region > Height <

        [CPMember((byte)29, Min = 300, Max = 2000), DataMember]
        public Int16 Height
        {
            get
            {
                return _height;
            }
            set
            {
                // Every assignment goes through ParameterViewPortHeightLimits.Validate, so _height
                // holds whatever that returns rather than the raw input.
                _height = SyntheticNodeUtility.ParameterViewPortHeightLimits.Validate(value);
            }
        }
        #endregion

        #region > HttpMethodTypeId <

        /// <summary>
        /// Stored as a byte; the attribute links it to WinHttpMethod.
        /// </summary>
        [CPMember((byte)30, TypeOverride = typeof(WinHttpMethod)), DataMember]
        public byte HttpMethodTypeId
        {
            get
            {
                return _httpMethodTypeId;
            }
            set
            {
                _httpMethodTypeId = value;
            }
        }
        #endregion

        #region > HttpSettingsId <

        /// <summary>
        /// An auto-property with a compiler-generated field, unlike its neighbours, which use
        /// explicit private fields.
        /// </summary>
        [CPMember((byte)82, TypeOverride = typeof(AvailableHttpTestSettings)), DataMember]
        public byte HttpSettingsId { get; set; }
        #endregion

        #region > InstantaneousId <

        [CPMember((byte)31), DataMember]
        public long InstantaneousId
        {
            get
            {
                return _instantaneousId;
            }
            set
            {
                _instantaneousId = value;
            }
        }
        #endregion

        #region > IsAsync <

        [IgnoreDataMember]
        public bool IsAsync
        {
            get
            {
                // Marked IgnoreDataMember, so data-contract serialization does not write this
                // value.
                return _isAsync;
            }
            set
            {
                _isAsync = value;
            }
        }
        #endregion

        #region > IsUsingCloudStorageOverride <

        [CPMember((byte)34), DataMember]
        public bool IsUsingCloudStorageOverride
        {
            get
            {
                return _isUsingCloudStorageOverride;
            }
            set
            {
                _isUsingCloudStorageOverride = value;
            }
        }
        #endregion

        #region > IsMivoRia <

        [CPMember((byte)32, DefaultValue = true), DataMember]
        public bool IsMivoRia
        {
            get
            {
                // Always returns true, and the setter discards its input. Any assigned or
                // deserialized value is lost, which matches DefaultValue = true in the attribute.
                return true;
            }
            set { }
        }

        #endregion

        #region > IsEmulatedPlus <

        public bool IsEmulatedPlus
        {
            get
            {
                // Computed from the monitor-type flags by SyntheticUtility and has no setter of
                // its own.
                return SyntheticUtility.HasMonitorTypeEmulatedPlus(_monitorTypeBitFlags);
            }
        }
        #endregion

        #region > IsHtmlContentTest <
        public bool IsHtmlContentTest
        {
            get
            {
                // The test-type check used by the ping, port and verify-on-error getters above to
                // suppress their flags.
                return _testTypeId == (int)AvailableSyntheticTestType.ApiHtml;
            }
        }
        #endregion

        #region > IsHtmlContentTestWithRequestPostData <

        public bool IsHtmlContentTestWithRequestPostData
        {
            get
            {
                // Only null is checked, so empty post data still makes this true for an ApiHtml
                // test.
                return _testTypeId == (int)AvailableSyntheticTestType.ApiHtml && _requestPostData != null;
            }
        }
        #endregion

        #region > IsInstantaneousTest <

        public bool IsInstantaneousTest
        {
            get
            {
                // An id of zero or less means the test is not instantaneous.
                return _instantaneousId > 0;
            }
        }
        #endregion

        #region > IsManual <

        [IgnoreDataMember]
        public bool IsManualTest
        {
            // An instantaneous test is never manual. Otherwise a test with no id (_testId 0) is
            // manual regardless of _isManual. Example: _instantaneousId 5 with _isManual true
            // gives false, and _instantaneousId 0 with _testId 0 gives true even when _isManual is
            // false.
            get { return !IsInstantaneousTest && (_testId == 0 || _isManual); }
            // Writes only _isManual, so reading back can differ from what was assigned, for
            // example false for an instantaneous test.
            set { _isManual = value; }
        }
        #endregion

        #region > IsNodeToNodeTest <

        public bool IsNodeToNodeTest
        {
            get
            {
                return _testTypeId == (int)AvailableSyntheticTestType.ApiNodeToNode;
            }
        }
        #endregion

        #region > IsScheduledTest <

        public bool IsScheduledTest
        {
            get
            {
                // Not exclusive with IsManualTest. With _testId 7, _isManual true and
                // _instantaneousId 0, both return true.
                return _testId > 0;
            }
        }
        #endregion

        /// <summary>
        /// If true, the $$SelfZone$$ ZonePattern will be regex interpreted.
        /// </summary>   
        [CPMember((byte)33), DataMember]
        public bool IsSelfZonePatternInRegexFormat
        {
            get
            {
                return _isSelfZonePatternInRegexFormat;
            }
            set
            {
                _isSelfZonePatternInRegexFormat = value;
            }
        }

        #region > IsSingleUrlTest <

        public bool IsSingleUrlTest
        {
            get
            {
                return _testTypeId == (int)AvailableSyntheticTestType.ApiUrl;
            }
        }
        #endregion

        #region > IsSingleUrlTestWithWaitForNoRequestOverride <

        public bool IsSingleUrlTestWithWaitForNoRequestOverride
        {
            get
            {
                // Requires an ApiUrl test type and a strictly positive override; zero or a
                // negative value gives false.
                return IsSingleUrlTest && 0 < _waitForNoRequestOverride;
            }
        }
        #endregion

        #region > IsTransactionalTest <

        public bool IsTransactionalTest
        {
            get
            {
                return _testTypeId == (int)AvailableSyntheticTestType.ApiTransactional;
            }
        }
        #endregion

        #region > IsTransactionalTestWithRequestPostData <

        public bool IsTransactionalTestWithRequestPostData
        {
            get
            {
                // Same null-only rule as the HTML variant: empty post data still counts.
                return IsTransactionalTest && _requestPostData != null;
            }
        }
        #endregion

        #region > ListAlertGroupItems <

        [CPMember((byte)35, IsNullable = true), DataMember]
        public List<FeederAlertGroupItem> ListAlertGroupItems
        {
            get
            {
                return _listAlertGroupItems;
            }
            set
            {
                // Assigns the field through the out parameter inside
                // AssignListAlertGroupItemsInternal. This list passes false as the last argument,
                // while the real-time summary list passes true.
                AssignListAlertGroupItemsInternal(out _listAlertGroupItems, value, true, false);
            }
        }
        #endregion

        #region > ListApiRealTimeSummaryAlertGroupItems <

        /// <summary>
        /// Carries a CPMember id, but IgnoreDataMember keeps it out of data-contract serialization,
        /// unlike ListAlertGroupItems.
        /// </summary>
        [CPMember((byte)37, IsNullable = true), IgnoreDataMember]
        public List<FeederAlertGroupItem> ListApiRealTimeSummaryAlertGroupItems
        {
            get
            {
                return _listApiRealTimeSummaryAlertGroupItems;
            }
            set
            {
                AssignListAlertGroupItemsInternal(out _listApiRealTimeSummaryAlertGroupItems, value, true, true);
            }
        }
        #endregion

        #region > ListApiRealTimeSummaryRequestHeaders <

        [CPMember((byte)36, IsNullable = true), DataMember]
        public List<FeederAssociatedRequestHeaderFlyweight> ListApiRealTimeSummaryRequestHeaders
        {
            get
            {
                return _listApiRealTimeSummaryRequestHeaders;
            }
            set
            {
                // The caller's list instance is stored by reference, so later changes to that list
                // show through this property. Null is accepted.
                _listApiRealTimeSummaryRequestHeaders = value;
            }
        }
        #endregion

        #region > ListCustomTestDataElements <

        [CPMember((byte)38, IsNullable = true), DataMember]
        public List<FeederCustomTestDataElementFlyweight> ListCustomTestDataElements
        {
            get
            {
                return _listCustomTestDataElements;
            }
            set
            {
                // Same as the request headers: the list reference is kept as given, and null is
                // allowed.
                _listCustomTestDataElements = value;
            }
        }
        #endregion

        #endregion
    }
}
