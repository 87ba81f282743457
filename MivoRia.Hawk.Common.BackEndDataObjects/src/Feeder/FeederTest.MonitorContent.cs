/*
 * Renders a feeder test as an HTML monitor page by appending key/value table rows to one
 * HtmlWriter, starting with the rows produced by the base class. Light tests add only their test
 * bit flags. Full tests add many optional rows, each guarded by the targeted monitor types, by
 * nullable or non-empty fields, or by sentinel values. Full tests then add four inheritable
 * settings blocks: schedule, advanced, request and custom test data. Each block resolves its
 * settings through FeederInheritableTestSettingsUtility, writes where they came from with
 * WriteInheritanceMonitorInfo, and nests a table of the resolved values. Ids are shown as anchors
 * built by MonitorQuerySingleton.GetMonitorAnchor from the matching job singleton and the id.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using System;
    #region Using Directives
    using System.Collections.Generic;
    using System.Linq;
    using  System.Globalization;
    using System.Text;
    using System.Web;

    using ProtoBuf;

    using MivoRia.Common.Core.Har;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    #endregion Using Directives

    public partial class FeederTest : FeederTestFlyweight
        , IEquatable< FeederTest >
    {
        #region Public Methods

        /// <summary>
        /// Builds the whole page in one pass and returns the writer's text. The format argument is
        /// used in only three places: the base call and the two nested header/content/footer
        /// renderings (Mini-HAR and request headers). Rows come out in the order the statements
        /// run, so moving a block moves its rows on the page.
        /// </summary>
        public override string GetMonitorContent( MonitorFormat format )
        {
            // The one writer shared by every row below. Each Tr/Td opened here must be closed with
            // TdEnd/TrEnd before the next row starts, including the nested tables inside the
            // settings cells.
            var writer = new HtmlWriter();

            // These job singletons are read once and reused inside the id loops. The schedule job
            // serves both schedule anchors, and the custom job serves both the test's own custom
            // element ids and the resolved custom test data settings.
            var scheduleJob  = FeederScheduleJob.Instance;
            var sLocGroupJob = FeederSyntheticLocationGroupJob.Instance;
            var sLocJob      = FeederSyntheticLocationJob.Instance;
            var customJob    = FeederCustomTestDataElementJob.Instance;

            // The base class rows are written first, so the rows below always follow them.
            writer.Append( base.GetMonitorContent( format ) );

            // The stored id is cast to AvailableTestType, so the enum value is passed to the row
            // instead of the raw integer.
            writer.TableKeyValueRecord( "Test-Type", ( AvailableTestType ) this._testTypeId );
            writer.TableKeyValueRecord( "Utilize-Advanced-Setting", this.UtilizeAdvancedSettingTypeId );

            // A light test stops after the bit flags row. Every other row, and all four settings
            // blocks, are written only for non-light tests.
            if( this.IsLight )
            {
                writer.TableKeyValueRecord( "Test-Bit-Flags", this.TestBitFlags );
            }
            else
            {
                writer.TableKeyValueRecord( "Version (full)", this._versionFull );
                writer.TableKeyValueRecord( "Test-Version", this._testVersion );

                // The continuous frequency row appears only when the IsContinuousFrequencyEnabled
                // level flag is set.
                if( this.HasTestLevelFlag( AvailableTestLevelFlag.IsContinuousFrequencyEnabled ) )
                {
                    writer.TableKeyValueRecord( "Continuous-Frequency (msec)", this.ContinuousFrequencyMSec );
                }

                writer.TableKeyValueRecord( "Display-Test-Type", this._displayTestType );
                // Start time always gets a row, formatted as sortable universal time to the
                // second.
                writer.TableKeyValueRecord( "Start-Time (UTC)"
                                          , DateTimeUtility.GetString( this._startTime
                                                                     , DateTimeUtility.Format.SortableUniversalSeconds
                                                                     ) );

                // DateTime.MinValue counts as "no end time". In that case the cell gets a
                // non-breaking space instead of a formatted MinValue.
                writer.TableKeyValueRecord( "End-Time (UTC)"
                                          , this._endTime != DateTime.MinValue
                                                ? DateTimeUtility.GetString( this._endTime
                                                                           , DateTimeUtility.Format
                                                                                            .SortableUniversalSeconds )
                                                : "&nbsp;" );

                // The URL is HTML-encoded because the value goes into the page markup. A null URL
                // gives a non-breaking space so the cell is not empty.
                writer.TableKeyValueRecord( "URL", this._url != null ? HttpUtility.HtmlEncode( this._url ) : "&nbsp;" );

                if( !string.IsNullOrEmpty( this._realUserUrl ) )
                {
                    // Written only when the real-user URL is non-empty. Unlike the URL above, it
                    // is passed through as stored.
                    writer.TableKeyValueRecord( "Real-User-URL", this._realUserUrl );
                }

                // The script type row appears only when the ApiTransaction monitor type is
                // targeted.
                if( this.IsMonitorTypeTargeted( AvailableMonitorType.ApiTransaction ) )
                {
                    writer.TableKeyValueRecord( "Api-Transaction-Script-Type", this._apiTransactionScriptType );
                }

                // count and i are shared scratch variables for the list sections below. Every
                // section sets count again and starts i at zero, so no value carries over between
                // sections.
                int count, i = 0;

                // The heading count comes from the list itself, while the guard uses
                // CountBulkUrls. The URLs are HTML-encoded and then joined with line breaks.
                if( this.CountBulkUrls > 0 )
                {
                    writer.Tr( )
                          .Td( string.Format( "Bulk-URLs ({0})", this._listBulkUrls.Count ) )
                          .Td( string.Join( HtmlUtility.Br( ), this._listBulkUrls.Select( u => HttpUtility.HtmlEncode( u ) ) ) )
                          .TrEnd( );
                }

                // The method and settings ids are cast to their enum types before being written,
                // in the same way as the test type.
                writer.TableKeyValueRecord( "Http-Method", ( WinHttpMethod ) this._httpMethodTypeId );
                writer.TableKeyValueRecord( "Http-Settings", ( AvailableHttpTestSettings ) this.HttpSettingsId );
                // The post data rows appear only for non-empty post data. The text is HTML-encoded
                // first and then each "\n" becomes "<br/>\n". This order keeps the added breaks
                // from being escaped: "a<b\nc" becomes "a&lt;b<br/>\nc".
                if( !string.IsNullOrEmpty( this._requestPostData ) )
                {
                    writer.TableKeyValueRecord( "Request-Post-Data-Format-Type", this._requestPostDataFormatType );
                    writer.TableKeyValueRecord( "Request-Post-Data"
                                                    , HttpUtility.HtmlEncode( this._requestPostData ).Replace( "\n"
                                                                                                             , "<br/>\n" )
                                              );
                }

                // foo holds whether FtpSynthetic is targeted. It decides whether the FTP rows are
                // written and whether their labels get the "S" prefix.
                var foo = this.IsMonitorTypeTargeted( AvailableMonitorType.FtpSynthetic );

                // The FTP rows are written when either Ftp or FtpSynthetic is targeted. If both
                // are targeted, foo is true and the labels get "S".
                if( this.IsMonitorTypeTargeted( AvailableMonitorType.Ftp ) || foo )
                {
                    // The prefix goes in front of the label names. With FtpSynthetic the label is
                    // "SFTP-Test-Bit-Flags"; with only Ftp it is "FTP-Test-Bit-Flags".
                    var syntheticLabel = foo ? "S" : string.Empty;

                    string label = string.Format( CultureInfo.InvariantCulture
                                                , "{0}FTP-Test-Bit-Flags"
                                                , syntheticLabel
                                                );
                    // The FTP flags field is shown as the names of the AvailableFtpTestFlag bits
                    // it contains.
                    writer.TableKeyValueRecord( label
                                              , EnumerationUtility.GetBitFlagsString< AvailableFtpTestFlag >(
                                                                                                             this
                                                                                                                .
                                                                                                                _ftpTestBitFlags
                                                                                                            )
                                              );

                    // The upload file size is shown only for file-based uploads. The invariant
                    // "{0:n0}" format adds digit grouping with no decimals, so 1048576 is shown as
                    // "1,048,576".
                    if( this.HasFtpTestFlag( AvailableFtpTestFlag.IsFtpUploadTypeFileBased ) )
                    {
                        label = string.Format( CultureInfo.InvariantCulture
                                             , "{0}FTP-Test-Upload-File-Size"
                                             , syntheticLabel
                                             );
                        writer.TableKeyValueRecord( label
                                                  , string.Format( CultureInfo.InvariantCulture
                                                                 , "{0:n0}"
                                                                 , this._ftpTestUploadFileSize
                                                                 )
                                                  );
                    }
                }

                // These five trace-route rows appear when at least one of the monitor type bits in
                // SyntheticUtility.MonitorTypeBitFlagsAnySyntheticTraceRoute is targeted.
                if( this.AreAnyMonitorTypeBitFlagsTargeted(
                                                           SyntheticUtility
                                                              .MonitorTypeBitFlagsAnySyntheticTraceRoute
                                                          ) )
                {
                    writer.TableKeyValueRecord( "DSCP-Value", this._dscpValue );
                    writer.TableKeyValueRecord( "ECN-Value", this._ecnValue );
                    writer.TableKeyValueRecord( "Last-Hop-Probe-Count", this._lastHopProbeCount );
                    writer.TableKeyValueRecord( "Pings-Per-Hop", this._pingsPerHop );
                    writer.TableKeyValueRecord( "Threshold-For-Continuous-Failing-Hops"
                                              , this._thresholdForContinuousFailingHops
                                              );
                }

                // Ping-Override needs both a non-null value and the Ping monitor type. The
                // attempts and buffer size rows below depend only on HasValue, whatever monitor
                // types are targeted.
                if( this._pingOverride != null && this.IsMonitorTypeTargeted( AvailableMonitorType.Ping ) )
                {
                    writer.TableKeyValueRecord( "Ping-Override", this._pingOverride );
                }

                if( this._pingAttempts.HasValue )
                {
                    writer.TableKeyValueRecord( "Ping-Attempts", this._pingAttempts.Value );
                }

                if( this._pingBufferSize.HasValue )
                {
                    writer.TableKeyValueRecord( "Ping-Buffer-Size", this._pingBufferSize.Value );
                }

                // The query type row is tied to DnsSynthetic. The DNS attempts and timeout rows
                // below depend only on their own HasValue.
                if( this.IsMonitorTypeTargeted( AvailableMonitorType.DnsSynthetic ) )
                {
                    writer.TableKeyValueRecord( "DNS-Query-Type", this.DnsQueryType );
                }

                if( this.DnsQueryAttempts.HasValue )
                {
                    writer.TableKeyValueRecord( "DNS-Query-Attempts", this.DnsQueryAttempts.Value );
                }

                if( this.DnsQueryTimeout.HasValue )
                {
                    writer.TableKeyValueRecord( "DNS-Query-Timeout", this.DnsQueryTimeout.Value );
                }

                if( this._applicationVersionType.HasValue )
                {
                    // Written only when the version type has a value. The nullable itself is
                    // passed to the row.
                    writer.TableKeyValueRecord( "Application-Version-Type", this._applicationVersionType );
                }

                if( this._applicationVersionId.HasValue )
                {
                    // The version id is written as an anchor built from the application version
                    // job and the id.
                    writer.TableKeyValueRecord( "Application-Version-Id"
                                              , MonitorQuerySingleton.GetMonitorAnchor( FeederApplicationVersionJob
                                                                                       .Instance
                                                                                      , this._applicationVersionId
                                                                                             .Value
                                                                                      )
                                              );
                }

                if( this._fileReferenceId.HasValue )
                {
                    // The file reference id is written as an anchor in the same way, using the
                    // file reference job.
                    writer.TableKeyValueRecord( "File-Reference-Id"
                                              , MonitorQuerySingleton.GetMonitorAnchor( FeederFileReferenceJob
                                                                                       .Instance
                                                                                      , this._fileReferenceId.Value
                                                                                      )
                                              );
                }

                // The endpoint row appears only for an id greater than zero. Zero and negative ids
                // are treated as "no endpoint".
                if( 0 < this.DataWebhookPushApiEndpointId )
                {
                    writer.TableKeyValueRecord( "Data-Webhook-Push-Api-Endpoint-ID"
                                              , MonitorQuerySingleton.GetMonitorAnchor( FeederPushApiEndpointJob
                                                                                           .Instance
                                                                                      , this.DataWebhookPushApiEndpointId
                                                                                      )
                                              );
                }

                // The location group ids are read from the list by position. A Br goes before
                // every item except the first, so ids a, b, c give a, Br, b, Br, c inside one
                // cell.
                count = this.CountSyntheticLocationGroupIds;

                if( 0 < count )
                {
                    // The heading cell shows the count. The second Td is left open so the anchors
                    // can be appended into it, and TdEnd/TrEnd close it after the loop.
                    writer.Tr( )
                          .Td( string.Format( CultureInfo.InvariantCulture
                                            , "Synthetic-Location-Group-Ids ({0})"
                                            , count ) )
                          .Td( );

                    for( i = 0; i < count; i++ )
                    {
                        int id = this._listSyntheticLocationGroupIds[ i ];

                        if( 0 < i )
                        {
                            writer.Br( );
                        }

                        writer.Append( MonitorQuerySingleton.GetMonitorAnchor( sLocGroupJob, id ) );
                    }

                    writer.TdEnd( )
                          .TrEnd( );
                }

                count = this.CountSyntheticLocationIds;

                if( 0 < count )
                {
                    writer.Tr( )
                          .Td( string.Format( CultureInfo.InvariantCulture
                                            , "Synthetic-Location-Ids ({0})"
                                            , count ) )
                          .Td( );

                    // i has to be reset here because foreach does not reset it the way the for
                    // loops do.
                    i = 0;
                    // Only the dictionary keys are written, as location ids. They appear in the
                    // dictionary's enumeration order.
                    foreach( var kvp in this._dictionarySyntheticLocationIds )
                    {
                        int id = kvp.Key;

                        // The post-increment compares first and then counts up. The first key
                        // compares 0 and gets no Br; every later key gets one.
                        if( 0 < i++ )
                        {
                            writer.Br( );
                        }

                        writer.Append( MonitorQuerySingleton.GetMonitorAnchor( sLocJob, id ) );
                    }

                    writer.TdEnd( )
                          .TrEnd( );
                }

                // The targeted population ids use the same Br-separated layout. The population job
                // is read inline instead of being cached with the other jobs.
                count = this._listTargetedPopulationIds.SafeCount( );
                if( count > 0 )
                {
                    writer.Tr( )
                          .Td( string.Format( "Targeted-Population-Ids ({0})", count ) )
                          .Td( );

                    for( i = 0; i < count; i++ )
                    {
                        if( 0 < i )
                        {
                            writer.Br( );
                        }

                        writer.Append( MonitorQuerySingleton.GetMonitorAnchor( FeederSyntheticPopulationJob.Instance
                                                                             , this._listTargetedPopulationIds[ i ]
                                                                             ) );
                    }

                    writer.TdEnd( )
                          .TrEnd( );
                }

                // These are the test's own custom element ids. The Custom-Test-Data-Settings block
                // further down shows the list produced by ResolveCustomTestDataElementIds.
                count = this.CountCustomTestDataElementIds;

                if( 0 < count )
                {
                    writer.Tr( )
                          .Td( string.Format( CultureInfo.InvariantCulture
                                            , "Custom-Test-Data-Element-Ids ({0})"
                                            , count ) )
                          .Td( );

                    for( i = 0; i < count; i++ )
                    {
                        int id = this._listCustomTestDataElementIds[ i ];

                        if( 0 < i )
                        {
                            writer.Br( );
                        }

                        writer.Append( MonitorQuerySingleton.GetMonitorAnchor( customJob, id ) );
                    }

                    writer.TdEnd( )
                          .TrEnd( );
                }

                // A user agent type of zero counts as "not set", and no row is written.
                if( this._emulatedPlusUserAgentType != 0 )
                {
                    writer.TableKeyValueRecord( "Emulated-Plus-User-Agent-Type"
                                              , ( AvailableUserAgentType ) this._emulatedPlusUserAgentType
                                              );
                }

                // The gzipped byte count is written whenever the blob is non-null. If
                // MiniHarObject gives null, only the count row appears and the nested Mini-HAR
                // content is skipped.
                if( this._miniHarGzip != null )
                {
                    writer.TableKeyValueRecord( "Mini-HAR (gzipped bytes)", this._miniHarGzip.Length );

                    MiniHarLog miniHar = this.MiniHarObject;

                    if( null != miniHar )
                    {
                        // The parsed Mini-HAR is rendered with the same format this method
                        // received and placed in a single cell.
                        writer.TableKeyValueRecord( "Mini-HAR"
                                                  , MonitorQuerySingleton
                                                       .GetMonitorHeaderContentFooter< MiniHarLog >( format
                                                                                                   , miniHar
                                                                                                   )
                                                  );
                    }
                }

                // The certificate thumbprint bytes are written as a hex string. The public key
                // thumbprint below is handled the same way.
                if( this._certificateThumbprint != null )
                {
                    writer.TableKeyValueRecord( "Certificate-Thumbprint"
                                              , StringUtility.ConvertByteArrayToHexString( this
                                                                                               ._certificateThumbprint
                                                                                         )
                                              );
                }

                // The real-time API post rows appear only when the post URL is non-null. The URL,
                // the format type and the attempt count are then always written together.
                if( this._apiPostUrlRealTime != null )
                {
                    writer.TableKeyValueRecord( "API-Post-URL-Real-Time", this._apiPostUrlRealTime );
                    writer.TableKeyValueRecord( "API-Post-URL-Real-Time-Format-Type"
                                              , this._apiPostUrlRealTimeFormatType
                                              );

                    // The template anchor appears only when the format is Customized and a
                    // template id is present. Customized with no id writes no template row.
                    if( this._apiPostUrlRealTimeFormatType == AvailableApiPostFormatType.Customized
                        && this._apiPushTemplateRealTimeId.HasValue )
                    {
                        writer.TableKeyValueRecord( "Customized-API-Post-Alerts-ID"
                                                  , MonitorQuerySingleton.GetMonitorAnchor( FeederApiPushTemplateJob
                                                                                           .Instance
                                                                                          , this
                                                                                               ._apiPushTemplateRealTimeId
                                                                                               .Value
                                                                                          )
                                                  );
                    }

                    writer.TableKeyValueRecord( "API-Post-URL-Real-Time-Num-Of-Attempts-Before-Alert"
                                              , this._apiPostUrlRealTimeNumOfAttemptsBeforeAlert
                                              );
                }

                // The topics and the message are HTML-encoded before they are written. The message
                // also gets the newline-to-"<br/>\n" step used for the post data.
                if( !string.IsNullOrEmpty( this._subscribeTopic ) )
                {
                    writer.TableKeyValueRecord( "Subscribe-Topic", HttpUtility.HtmlEncode( this._subscribeTopic ) );
                }

                if( this._publicKeyThumbprint != null )
                {
                    writer.TableKeyValueRecord( "Public-Key-Thumbprint"
                                              , StringUtility.ConvertByteArrayToHexString( this
                                                                                               ._publicKeyThumbprint
                                                                                         )
                                              );
                }

                if( !string.IsNullOrEmpty( this._publishTopic ) )
                {
                    writer.TableKeyValueRecord( "Publish-Topic", HttpUtility.HtmlEncode( this._publishTopic ) );
                }

                if( !string.IsNullOrEmpty( this._publishMessage ) )
                {
                    writer.TableKeyValueRecord( "Publish-Message"
                                              , HttpUtility.HtmlEncode( this._publishMessage ).Replace( "\n"
                                                                                                      , "<br/>\n" )
                                              );
                }

                // The utilize setting row is written first. Then a Schedule-Settings row is opened
                // whose second cell holds the inheritance info and, if settings resolve, a nested
                // table.
                writer.TableKeyValueRecord( "Utilize-Schedule-Setting"
                                          , ( AvailableUtilizeSettingType ) this._utilizeScheduleSettingTypeId );
                writer.Tr( )
                      .Td( "Schedule-Settings" )
                      .Td( );
                    // monitorId and objectType start at zero here and are passed by ref to all
                    // four Resolve calls below. Each WriteInheritanceMonitorInfo call runs right
                    // after its resolve and gets the values that resolve left behind.
                    long monitorId = 0;
                    AvailableObjectType objectType = 0;
                    var settings =
                        FeederInheritableTestSettingsUtility.ResolveScheduleSettings( this
                                                                                      , ref monitorId
                                                                                      , ref objectType
                                                                                      );
                    this.WriteInheritanceMonitorInfo( writer, monitorId, objectType );
                    // When nothing resolves, the nested table is skipped, but the cell and row are
                    // still closed, so the row shows only the inheritance info.
                    if( null != settings )
                    {
                        // A nested table is opened inside the open Td. TableEnd at the end of this
                        // branch must close it before the outer TdEnd.
                        writer.Table( )
                              .TableKeyValueHeader( )
                              .TableKeyValueRecord( "Test-Schedule-ID"
                                                  , MonitorQuerySingleton.GetMonitorAnchor( scheduleJob
                                                                                          
                                                                                               , settings
                                                                                                      .TestScheduleId
                                                                                          )
                                                  )
                              .TableKeyValueRecord( "Maintenance-Schedule-ID"
                                                  , MonitorQuerySingleton.GetMonitorAnchor( scheduleJob
                                                                                            
                                                                                                 , settings
                                                                                                        .MaintenanceScheduleId
                                                                                          )
                                                  );
                        var runSettings = settings.RunSettings;

                        // Shows the amount followed by the type in parentheses. An amount of 3
                        // gives "3 (" plus the type and ")".
                        string roundRobin = string.Format( "{0} ({1})"
                                                         , runSettings.RoundRobinAmount
                                                         , runSettings.RoundRobinType
                                                         );

                        writer.TableKeyValueRecord( "Round-Robin", roundRobin );

                        string crossLevelTestBitFlags = EnumerationUtility
                           .GetBitFlagsString< AvailableCrossLevelTestFlag >( runSettings.CrossLevelTestBitFlags
                                                                            );

                        writer.TableKeyValueRecord( "Cross-Level-Test-Bit-Flags", crossLevelTestBitFlags );

                        // Shows GetRunMinutes' text for the flags, followed by the raw value in
                        // lowercase hex. Flags of 255 end with "[0xff]".
                        string runMinutes = string.Format( "{0} [0x{1:x}]"
                                                         , GetRunMinutes( runSettings.RunMinuteBitFlags )
                                                         , runSettings.RunMinuteBitFlags
                                                         );

                        writer.TableKeyValueRecord( "Run-Minutes", runMinutes );

                        // The network type id is cast to AvailableSyntheticNetworkType and
                        // converted to text. The same call that writes it also closes the nested
                        // table.
                        string syntheticNetworkType = ( ( AvailableSyntheticNetworkType ) runSettings
                                                           .SyntheticNetworkTypeId )
                           .ToString( );

                        writer.TableKeyValueRecord( "Synthetic-Network-Type", syntheticNetworkType )
                              .TableEnd( );
                    }
                // Closes the Schedule-Settings cell and row on both paths, so the next block
                // starts a new row.
                writer.TdEnd( )
                      .TrEnd( );

                // The Advanced-Settings row uses the same layout as the schedule block:
                // inheritance info, then a nested table if settings resolve.
                writer.Tr( )
                      .Td( "Advanced-Settings" )
                      .Td( );
                    var settings2 =
                        FeederInheritableTestSettingsUtility.ResolveAssociatedAdvancedSettings( this
                                                                                               , ref monitorId
                                                                                               , ref objectType
                                                                                               );
                    this.WriteInheritanceMonitorInfo( writer, monitorId, objectType );
                    if( null != settings2 )
                    {
                        writer.Table( )
                              .TableKeyValueHeader( );

                        // objectType here is the value left by ResolveAssociatedAdvancedSettings.
                        // When that is TestSchedule, the additional monitor type flags row is left
                        // out.
                        if( objectType != AvailableObjectType.TestSchedule )
                        {
                            var tmpBitFlags = SyntheticUtility
                               .GetMonitorTypeBitFlagsString( settings2.MonitorTypeBitFlags );
                            writer.TableKeyValueRecord( "Additional-Monitor-Type-Bit-Flags", tmpBitFlags );
                        }

                            // Adjusts the configured test flags for the feeder client and the
                            // product id. The result is used only to mark flags below and to
                            // decide the footnote.
                            var adjustedTestBitFlags =
                                SyntheticNodeTest.AdjustTestBitFlagsViaClientAndProductFeatures( this.GetFeederClient( ),
                                                                                                this.ProductId,
                                                                                                settings2.TestBitFlags
                                                                                                );

                        // Lists each flag set in the configured TestBitFlags, separated by ", ". A
                        // flag missing from the adjusted set gets a trailing "*".
                        string enabledTestBitFlagsStr = EnumerationUtility.GetBitFlagsString<
                            AvailableTestFlag >( settings2.TestBitFlags, false, false, ", ",
                                                 flag =>
                                                 flag.ToString( ) +
                                                 ( SyntheticNodeTest.HasTestFlag( adjustedTestBitFlags, flag )
                                                       ? string.Empty
                                                       : "*" ) );


                        // The footnote is added only when some configured bit is missing after
                        // adjustment. Configured 0b0110 with adjusted 0b0100 gives AND 0b0100,
                        // which is not 0b0110, so the footnote appears. If every configured bit
                        // survives, the AND equals the configured value and nothing is added.
                        writer.TableKeyValueRecord( "Test-Bit-Flags",
                                                    enabledTestBitFlagsStr +
                                                    ( ( settings2.TestBitFlags == ( settings2.TestBitFlags &
                                                                                adjustedTestBitFlags ) )
                                                          ? string.Empty
                                                          : "<br/><br/>* disabled during test run" ) )
                              .TableKeyValueRecord( "Additional-Configuration-Data",
                                                    settings2.AdditionalConfigurationData );

                        // The nullable throttle id becomes its text, or null when absent. The row
                        // is written either way.
                        var valueStr = settings2.BandwidthThrottleSettingsId != null
                                           ? settings2.BandwidthThrottleSettingsId.ToString( )
                                           : null;
                        writer.TableKeyValueRecord( "Inherited-Bandwidth-Throttle-Settings-ID", valueStr );

                        writer.TableKeyValueRecord( "Capture-Snapshot-Film-Strip-Freq",
                                                    settings2.CaptureSnapshotFilmStripFreq.ToString( ) );
                        writer.TableKeyValueRecord( "Height", settings2.Height.ToString( ) );
                        writer.TableKeyValueRecord( "Width", settings2.Width.ToString( ) );
                        writer.TableKeyValueRecord( "Wait-For-No-Request-Override",
                                                    settings2.WaitForNoRequestOverride.ToString( ) );
                        writer.TableKeyValueRecord( "Max-Step-Runtime-Sec-Override",
                                                    settings2.MaxStepRuntimeSecOverride.ToString( ) );
                        writer.TableKeyValueRecord( "Self-Zone-Pattern", settings2.SelfZonePattern );
                        writer.TableKeyValueRecord( "Is-Self-Zone-Pattern-In-Regex-Format",
                                                    settings2.IsSelfZonePatternInRegexFormat.ToString( ) );
                        // The regex flags are shown as the names of their bits when present, and
                        // as null otherwise. Like the other rows here, the row is still written.
                        valueStr = settings2.SelfZoneRegexFlags != null
                                       ? EnumerationUtility.GetBitFlagsString< RegularExpressionUtility.RegexFlags >(
                                                                                                                      settings2.
                                                                                                                      SelfZoneRegexFlags
                                                                                                                          .
                                                                                                                          Value
                                                                                                                    , false
                                                                                                                    )
                                       : null;
                        writer.TableKeyValueRecord( "Self-Zone-Regex-Flags", valueStr );
                        // Unlike the rows above it, Playback-Time gets a row only when it has a
                        // value.
                        if( settings2.PlaybackTime != null )
                        {
                            writer.TableKeyValueRecord( "Playback-Time",
                                                        settings2.PlaybackTime.Value );
                        }

                        // Closes the nested advanced table before the outer cell and row are
                        // closed below.
                        writer.TableEnd( );
                    }
                writer.TdEnd( )
                      .TrEnd( );

                // The request block uses the same pattern: a utilize setting row, then a
                // Request-Settings row with inheritance info and an optional nested table.
                writer.TableKeyValueRecord( "Utilize-Request-Setting"
                                          , ( AvailableUtilizeSettingType ) this._utilizeRequestSettingTypeId );
                writer.Tr( )
                      .Td( "Request-Settings" )
                      .Td( );
                    var settings3 =
                        FeederInheritableTestSettingsUtility.ResolveRequestSettings( this
                                                                                     , ref monitorId
                                                                                     , ref objectType
                                                                                     );
                    this.WriteInheritanceMonitorInfo( writer, monitorId, objectType );
                    if( null != settings3 )
                    {
                        writer.Table( )
                              .TableKeyValueHeader( );
                        IList< FeederAssociatedRequestHeaderFlyweight > list = settings3.ListRequestHeaders;
                        // The header count is guarded against null: a null list gives
                        // "Request-Headers (0)". The list is still passed to the
                        // header/content/footer renderer.
                        var headers =
                            string.Format( "Request-Headers ({0})", list != null ? list.Count : 0 );
                        string requestHeaders =
                            MonitorQuerySingleton
                               .GetMonitorHeaderContentFooter< FeederAssociatedRequestHeaderFlyweight >( format
                                                                                                       , list
                                                                                                       );
                        writer.TableKeyValueRecord( headers, requestHeaders );
                        // settings3 writes its own authentication rows into the same nested table,
                        // so they appear between the header row and the certificate rows.
                        settings3.AppendMonitorContentAuthentication( writer );
                                                // The certificate rows appear only when the resolved
                                                // settings carry certificate data. The active flag
                                                // comes from this test, while the byte length comes
                                                // from the resolved data.
                                                var certificateData = settings3.CertificateData;
                                                if( null != certificateData )
                                                {
                                                    writer.TableKeyValueRecord( "Certificate-Is-Active?",
                                                                                this.CertificateIsActive );
                                                    writer.TableKeyValueRecord("Certificate-Data (bytes)",
                                                                                certificateData.Length );
                                                }
                        // Authentication ids are joined with ", " instead of Br. A null or empty
                        // list writes no row.
                        IList< int > authenticationIds = settings3.ListAuthenticationIds;
                        if( null != authenticationIds )
                        {
                            count = authenticationIds.Count;
                            if( 0 < count )
                            {
                                writer.Tr( )
                                      .Td( string.Format( "Authentications ({0})", count ) )
                                      .Td( );

                                for( i = 0; i < count; i++ )
                                {
                                    if( i > 0 )
                                    {
                                        writer.Append( ", " );
                                    }

                                    var id = authenticationIds[ i ];
                                    writer.Append( MonitorQuerySingleton.GetMonitorAnchor(FeederAuthenticationJob.Instance, id ) );
                                }

                                writer.TdEnd( )
                                      .TrEnd( );
                            }
                        }

                        // Proxy config ids use the same comma-separated layout. A null or empty
                        // list writes no row.
                        IList< int > proxyConfigIds = settings3.ListProxyConfigIds;
                        if( null != proxyConfigIds )
                        {
                            count = proxyConfigIds.Count;
                            if( 0 < count )
                            {
                                writer.Tr( )
                                      .Td( string.Format( "Proxy-Configs ({0})", count ) )
                                      .Td( );

                                for( i = 0; i < count; i++ )
                                {
                                    if( i > 0 )
                                    {
                                        writer.Append( ", " );
                                    }

                                    var id = proxyConfigIds[ i ];
                                    writer.Append( MonitorQuerySingleton.GetMonitorAnchor(FeederProxyConfigJob.Instance,
                                                                                          id ) );
                                }

                                writer.TdEnd( )
                                      .TrEnd( );
                            }
                        }

                        // Closes the nested request table. The outer cell and row are closed right
                        // after, whether or not settings resolved.
                        writer.TableEnd( );
                    }
                writer.TdEnd( )
                      .TrEnd( );

                // The custom test data block uses the same pattern as the request block: a utilize
                // setting row, then a settings row with inheritance info and an optional nested
                // table.
                writer.TableKeyValueRecord( "Utilize-Custom-Test-Data-Setting"
                                          , ( AvailableUtilizeSettingType ) this._utilizeCustomTestDataSettingTypeId
                                          );
                writer.Tr( )
                      .Td( "Custom-Test-Data-Settings" )
                      .Td( );
                    // Returns a list of ids, not a settings object. It is indexed directly in the
                    // loop below.
                    var settings4 =
                        FeederInheritableTestSettingsUtility.ResolveCustomTestDataElementIds( this
                                                                                              , ref monitorId
                                                                                              , ref objectType
                                                                                              );
                    this.WriteInheritanceMonitorInfo( writer, monitorId, objectType );
                    if( null != settings4 )
                    {
                        writer.Table( )
                              .TableKeyValueHeader( );
                        // This block has no zero guard. An empty resolved list still writes
                        // "Custom-Test-Data-Element-Ids (0)" with an empty cell, while the
                        // test-level block above writes nothing for zero.
                        count = settings4.Count;
                        writer.Tr( )
                              .Td( string.Format( CultureInfo.InvariantCulture
                                                , "Custom-Test-Data-Element-Ids ({0})"
                                                , count ) )
                              .Td( );

                        for( i = 0; i < count; i++ )
                        {
                            int id = settings4[ i ];

                            if( 0 < i )
                            {
                                writer.Br( );
                            }

                            // Each id becomes an anchor against the custom job cached at the top.
                            // Items after the first are separated by Br.
                            writer.Append( MonitorQuerySingleton.GetMonitorAnchor( customJob, id ) );
                        }

                        writer.TdEnd( )
                              .TrEnd( );
                        writer.TableEnd( );
                    }
                writer.TdEnd( )
                      .TrEnd( );
            }

            // Light and full tests both end here. The writer's accumulated markup is the page
            // returned to the caller.
            return ( writer ).ToString( );
        }

        #endregion Public Methods
    }
}
