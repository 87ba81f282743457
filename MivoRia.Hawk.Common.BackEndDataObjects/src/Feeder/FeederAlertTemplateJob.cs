/*
 * Keeps an in-memory cache of alert templates loaded from the database and finds the best template
 * for an alert, falling back to built-in default message sets. A database query step loads
 * templates in full or delta runs, attaches each template's messages and moves the change-date
 * watermark forward; writing and reading steps persist or load the compressed feeder file and
 * rebuild a lookup index. The index goes from object type to object id, then to a monitor-type
 * bit-flag set, then to an alert type or subtype, ending at a template id. Lookups walk that index
 * from the most specific owner to the database-wide level. AddParameters must run before the feed
 * writes, because the run-state updates go through the parameter container it stores.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia.Common.Core;
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.Server.Feeder;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    /// <include file="DocCommon.xml" path="DocRoot/ClassIdentification/*" />
    /// <include file="DocCommon.xml" path="DocRoot/ClassSummary/*" />
    /// <include file="DocCommon.xml" path="DocRoot/ClassRemarks/*" />
    public class FeederAlertTemplateJob : DictionaryDeltaFullFeederJob<int, FeederAlertTemplate>
    {
        /// <summary>
        /// Name passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederAlertTemplateJob";

        #region Constants

        /// <summary>
        /// Job label built into every config parameter name and description below, and into the
        /// monitor description text.
        /// </summary>
        private const string FeederJobType = "AlertTemplate";
        /// <summary>
        /// The .gz suffix matches the IsCompressed flag set in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_alert_template.dat.gz";


        #region Default Alert Template Messages

        /// <summary>
        /// Built-in HTML email body for ordinary alerts, registered as message type 1 of the
        /// default template. Fields are filled through ${Name} placeholders such as ${TestName} and
        /// ${AlertEmailUrlPath}, and whole optional row blocks such as ${LinkDetails} sit between
        /// table rows.
        /// </summary>
        public const string DefaultAlertTemplateMessageHtmlNew =
    @"<head>
<style type='text/css'>
body { background-color: #f1f5f6; }
a:link { text-decoration: none; color: #323232; }
a:visited {	text-decoration: none; color: #323232; }
a:hover { text-decoration: none; color: #525252; }
a:active { text-decoration: none; color: #323232; }
</style>
</head>
<body style='padding: 0; margin: 0;'>
<table width='100%' border='0' cellspacing='0' cellpadding='0' style='background: #f1f5f6;'>
<tr>
<td valign='top' style='padding: 9px 0 8px 19px; background: #eaeaea; border-bottom: 1px #c8c8c8 solid;'>
<a href='${PortalHost}/'>
<img src='${AlertEmailUrlPath}/mivoria-lm-dark.png' width='74' height='19' alt='' style='display: block; border: 0;' /></a>
</td>
</tr>
<tr>
<td valign='top' style='padding-bottom:40px;'>
<table width='561' border='0' cellspacing='0' cellpadding='0' align='center'>
${AlertInstructions}${EndpointFailureOnAlertPushApiDetails}
<tr>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 16px; line-height: 16px; color: #000; padding: 29px 0 10px 0;'>
${NotificationLevel}: ${AlertType}
</td>
</tr>
<tr>
<td valign='top' height='2' style='background: #d7d7d7; font-size: 1px; line-height: 1px;'>
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='2' alt='' style='display: block; border: 0;' />
</td>
</tr>
<tr>
<td valign='top' style='font-size: 1px; line-height: 1px;'>
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='19' alt='' style='display: block; border: 0;' />
</td>
</tr>
<tr>
<td valign='top' style='border: 1px solid #d7d7d7;'>
<table width='559' border='0' cellspacing='0' cellpadding='0' style='background: #fff;'>
<tr>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 13px; color: #323232; padding: 10px 0 3px 10px;' width='549'>
<a href='${SmartboardUrl}' target='new'>${TestName} [${ObjectId}]<img src='${AlertEmailUrlPath}/arrow.jpg' width='10' height='15' alt='' style='padding: 0 0 0 5;'/></a></td>
</tr>
<tr>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 11px; color: #777777; padding: 0 0 10px 10px;'>
<a href='${TestUrl}' style='color: #777777; padding: 0 0 0 0;'>${TestUrl}</a>
</td>
</tr>
<tr>
<td valign='top' style='background: #f2f2f2; font-size: 1px; line-height: 1px;'>
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='1' alt='' style='display: block; border: 0;' />
</td>
</tr>
<tr>
<td valign='top' style='padding: 13px 0 15px 9px;' width='549' align='left'>
<table width='100%' border='0' cellspacing='0' cellpadding='0'>
<tr>
<td valign='top' width='124' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; padding-bottom:10px; color: #999999;'>
TYPE
</td>
<td valign='top' width='112' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
${DisplayTestType}
</td>
<td valign='top' width='120' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
REPORT
</td>
<td width='194' valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
${ReportDateLocalTimezone}
</td>
</tr>
<tr>
<td valign='top' width='124' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
MONITOR
</td>
<td valign='top' width='162' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
${MonitorType}
</td>
<td valign='top' width='120' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
ALERT
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
${AlertCreateDateLocalTimezone}
</td>
</tr>
</table>
</td>
</tr>
<tr>
<td valign='top' style='background: #f2f2f2; font-size: 1px; line-height: 1px;'>
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='1' alt='' style='display: block; border: 0;' />
</td>
</tr>
<tr>
<td valign='top' style='padding: 13px 0 15px 9px;' width='549'>
<table width='100%' border='0' cellspacing='0' cellpadding='0' align='left'>${AlertTriggerDetails}
<tr>
<td valign='top' width='124' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; padding-bottom:10px; color: #999999;'>
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>${AlertThresholdLabel}</span>
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>${AlertThresholdDetails}</span>
</td>
</tr>
<tr>
<td valign='top' width='124' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; padding-bottom:10px; color: #999999;'>
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>TIME THRESHOLD</span>
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>${ThresholdReportTimeIntervalCount}</span>
</td>
</tr>${ConsecutiveDetails}${AlertStepDetails}${AlertFilterDetails}
</table>
</td>
</tr>${LinkDetails}
</table>
</td>
</tr>${SyntheticLocationDetails}${AnalysisDetails}${DiagnosticDetails}${RelatedServiceOutageDetails}
</table>
</td>
</tr>
<tr>
<td valign='top'>
<table width='742' border='0' cellspacing='0' cellpadding='0' style='background: #fff;' align='center'>
<tr>
<td valign='top' width='561'>
<table width='561' border='0' cellspacing='0' cellpadding='0' align='center'>
<tr>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 16px; line-height: 16px; color: #323232; padding: 38px 0 10px 0;'>
Further Information
</td>
</tr>
<tr>
<td valign='top' height='2' style='background: #d7d7d7; font-size: 1px; line-height: 1px;'>
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='2' alt='' style='display: block; border: 0;' />
</td>
</tr>
<tr>
<td valign='top'>
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='19' alt='' style='display: block; border: 0;' />
</td>
</tr>
<tr>
<td valign='top' style='border: 1px solid #d7d7d7;'>
<table width='559' border='0' cellspacing='0' cellpadding='0' style='background: #fff;'>
<tr>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 11px; color: #323232; font-weight: bold; padding:10px 0 4px 9px;'>
${ClientName} [${ClientId}]
</td>
</tr>
<tr>
<td valign='top' style='border-top: 1px solid #f0f0f0;'>
<table width='100%' border='0' cellspacing='0' cellpadding='0' style='background: #f8f8f8; padding: 9px 0 0 0;'>
<tr>
<td valign='top' width='10'>&nbsp;</td>
<td valign='top'>
<table width='100%' border='0' cellspacing='0' cellpadding='0'>
<tr>
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
DIVISION
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 11px 0;'>
${DivisionName} [${DivisionId}]
${WebPageTestDetails}
</td>
</tr>
<tr>
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
REPORT (UTC)
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 11px 0;'>
${ReportDate}
</td>
</tr>
<tr>
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
ALERT (UTC)
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${AlertCreateDateUtc}
</td>
</tr>
<tr>
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
INITIAL TRIGGER
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${AlertInitialTriggerDateLocal}
</td>
</tr>
<tr>
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
INITIAL TRIGGER (UTC)
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${AlertInitialTriggerDateUtc}
</td>
</tr>
<tr>
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
INITIAL NOTIFICATION
</td>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${InitialNotificationLevel}
</td>
</tr>${MostRecentActualRunTimeDetails}
</table>
</td>
<td valign='top' width='10'>&nbsp;</td>
</tr>
</table>
</td>
</tr>
</table>
</td>
</tr>
<tr>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #323232; padding: 26px 0 5px 11px;'>
Confidential and Proprietary
</td>
</tr>
<tr>
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #323232; padding: 0 0 29px 11px;'>
&copy; Mivoria Systems, Inc., all rights reserved.
</td>
</tr>
</table>
</td>
</tr>
</table>
</td>
</tr>
</table>
</body>
";
    

        /// <summary>
        /// Built-in plain-text body for ordinary alerts, registered as message type 2. It uses the
        /// same placeholders as the HTML body with CRLF line breaks, so both formats carry the same
        /// fields.
        /// </summary>
        public const string DefaultAlertTemplateMessageText =
"${AlertInstructions}${EndpointFailureOnAlertPushApiDetails}${NotificationLevel}:  ${AlertType}" + "\r\n" +
"\r\nTest:  ${TestName} (ID : ${ObjectId})" +
"\r\nTest URL:  ${TestUrl}" +
"\r\nMonitor Type:  ${MonitorType}" + "\r\n" + 
"\r\nClient:  ${ClientName} (ID : ${ClientId})" +
"\r\nDivision:  ${DivisionName} (ID : ${DivisionId})" + "\r\n" +
"${WebPageTestDetails}" + "\r\n" +
"\r\nReport Date/Time (Local):  ${ReportDateLocalTimezone}" +
"\r\nAlert Date/Time (Local):  ${AlertCreateDateLocalTimezone}" +
"\r\nReport Date/Time (UTC):  ${ReportDate}" +
"\r\nAlert Date/Time (UTC):  ${AlertCreateDateUtc}" + "\r\n" +
"${LinkDetails}${SyntheticLocationDetails}${DiagnosticDetails}${RelatedServiceOutageDetails}" + "\r\n" +
"${AlertThresholdLabel}:  ${AlertThresholdDetails}" +
"\r\nTime Threshold:  ${ThresholdReportTimeIntervalCount}${AlertTriggerDetails}${ConsecutiveDetails}${MostRecentActualRunTimeDetails}${AlertStepDetails}${AlertFilterDetails}";

        /// <summary>
        /// Built-in short text for ordinary alerts, registered as message type 3; it has only the
        /// level, alert type, test name, id and threshold.
        /// </summary>
        public const string DefaultAlertTemplateMessageSms =
            "${NotificationLevel}:${AlertType}" + "\r\n" +
            "Test:${TestName} (ID:${ObjectId})" + "\r\n" +
            "${AlertThresholdLabel}:${AlertThresholdDetails}";
       

        /// <summary>
        /// Built-in JSON payload for ordinary alerts, registered as message type 6. Doubled quotes
        /// inside the verbatim string become single quotes, giving title, subtitle and body keys.
        /// </summary>
        public const string DefaultAlertTemplateMessageApns =
            @"{""title"":""${NotificationLevel}: ${AlertType}"",""subtitle"":""${TestName} (ID:${ObjectId})"",""body"":""${SyntheticLocationDetailsSms}""}";

        /// <summary>
        /// Built-in HTML body for division-wide alerts. It has no test-specific rows such as TYPE
        /// or MONITOR, and it puts its own rows in ${DivisionWideDetails} instead of the link,
        /// location and diagnostic blocks.
        /// </summary>
        public const string DivisionWideTemplateMessageHtml =
    @"<head>  
<style type='text/css'>  
body { background-color: #f1f5f6; }  
a:link { text-decoration: none; color: #323232; }  
a:visited { text-decoration: none; color: #323232; }  
a:hover { text-decoration: none; color: #525252; }  
a:active { text-decoration: none; color: #323232; }  
</style>  
</head>  
<body style='padding: 0; margin: 0;'>  
<table width='100%' border='0' cellspacing='0' cellpadding='0' style='background: #f1f5f6;'>  
<tr>  
<td valign='top' style='padding: 9px 0 8px 19px; background: #eaeaea; border-bottom: 1px #c8c8c8 solid;'>  
<a href='${PortalHost}/'>  
<img src='${AlertEmailUrlPath}/mivoria-lm-dark.png' width='74' height='19' alt='' style='display: block; border: 0;' />
</a>  
</td>  
</tr>  
<tr>  
<td valign='top' style='padding-bottom:40px;'>  
<table width='561' border='0' cellspacing='0' cellpadding='0' align='center'>  
${AlertInstructions}
<tr>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 16px; line-height: 16px; color: #000; padding: 29px 0 10px 0;'>
${NotificationLevel}: ${AlertType}
</td>  
</tr>  
<tr>  
<td valign='top' height='2' style='background: #d7d7d7; font-size: 1px; line-height: 1px;'>  
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='2' alt='' style='display: block; border: 0;' />  
</td>  
</tr>  
<tr>  
<td valign='top' style='font-size: 1px; line-height: 1px;'>  
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='19' alt='' style='display: block; border: 0;' />  
</td>  
</tr>  
<tr>  
<td valign='top' style='border: 1px solid #d7d7d7;'>  
<table width='559' border='0' cellspacing='0' cellpadding='0' style='background: #fff;'>  
<tr>  
<td valign='top' style='padding: 13px 0 15px 9px;' width='549' align='left'>  
<table width='100%' border='0' cellspacing='0' cellpadding='0'>  
<tr>  
<td valign='top' width='80' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; padding-bottom:10px; color: #999999;'>
REPORT
</td>  
<td valign='top' width='172' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
${ReportDateLocalTimezone}
</td>  
<td valign='top' width='80' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
ALERT
</td>  
<td width='194' valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>
${AlertCreateDateLocalTimezone}
</td>  
</tr>  
</table>  
</td>  
</tr>  
<tr>  
<td valign='top' style='background: #f2f2f2; font-size: 1px; line-height: 1px;'>  
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='1' alt='' style='display: block; border: 0;' />  
</td>  
</tr>  
<tr>  
<td valign='top' style='padding: 13px 0 15px 9px;' width='549'>  
<table width='100%' border='0' cellspacing='0' cellpadding='0' align='left'>${AlertTriggerDetails}  
<tr>  
<td valign='top' width='124' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; padding-bottom:10px; color: #999999;'>  
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>${AlertThresholdLabel}
</span>  
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>  
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>${AlertThresholdDetails}
</span>  
</td>  
</tr>  
<tr>  
<td valign='top' width='124' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; padding-bottom:10px; color: #999999;'>  
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>TIME THRESHOLD
</span>  
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>  
<span style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777;'>${ThresholdReportTimeIntervalCount}
</span>  
</td>  
</tr> 
</table>  
</td>  
</tr>
</table>  
</td>  
</tr>${DivisionWideDetails}  
</table>  
</td>  
</tr>  
<tr>  
<td valign='top'>  
<table width='742' border='0' cellspacing='0' cellpadding='0' style='background: #fff;' align='center'>  
<tr>  
<td valign='top' width='561'>  
<table width='561' border='0' cellspacing='0' cellpadding='0' align='center'>  
<tr>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 16px; line-height: 16px; color: #323232; padding: 38px 0 10px 0;'>  Further Information  
</td>  
</tr>  
<tr>  
<td valign='top' height='2' style='background: #d7d7d7; font-size: 1px; line-height: 1px;'>  
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='2' alt='' style='display: block; border: 0;' />  
</td>  
</tr>  
<tr>  
<td valign='top'>  
<img src='${AlertEmailUrlPath}/spacer.gif' width='1' height='19' alt='' style='display: block; border: 0;' />  
</td>  
</tr>  
<tr>  
<td valign='top' style='border: 1px solid #d7d7d7;'>  
<table width='559' border='0' cellspacing='0' cellpadding='0' style='background: #fff;'>  
<tr>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 11px; color: #323232; font-weight: bold; padding:10px 0 4px 9px;'>
${ClientName} [${ClientId}]
</td>  
</tr>  
<tr>  
<td valign='top' style='border-top: 1px solid #f0f0f0;'>  
<table width='100%' border='0' cellspacing='0' cellpadding='0' style='background: #f8f8f8; padding: 9px 0 0 0;'>  
<tr>  
<td valign='top' width='10'>&nbsp;
</td>  
<td valign='top'>  
<table width='100%' border='0' cellspacing='0' cellpadding='0'>  
<tr>  
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
DIVISION
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 11px 0;'>  ${DivisionName} [${DivisionId}]  
</td>  
</tr>  
<tr>  
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
REPORT (UTC)
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 11px 0;'>
${ReportDate}
</td>  
</tr>  
<tr>  
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
ALERT (UTC)
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${AlertCreateDateUtc}
</td>  
</tr>  
<tr>  
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
INITIAL TRIGGER
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${AlertInitialTriggerDateLocal}
</td>  
</tr>  
<tr>  
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
INITIAL TRIGGER (UTC)
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${AlertInitialTriggerDateUtc}
</td>  
</tr>  
<tr>  
<td valign='top' width='126' style='font-family: Arial, Helvetica, sans-serifl; font-size: 10px; color: #999999;'>
INITIAL NOTIFICATION
</td>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #777777; padding: 0 0 10px 0;'>
${InitialNotificationLevel}
</td>  
</tr>${MostRecentActualRunTimeDetails}  
</table>  
</td>  
<td valign='top' width='10'>&nbsp;
</td>  
</tr>  
</table>  
</td>  
</tr>  
</table>  
</td>  
</tr>  
<tr>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #323232; padding: 26px 0 5px 11px;'>
Confidential and Proprietary
</td>  
</tr>  
<tr>  
<td valign='top' style='font-family: Arial, Helvetica, sans-serifl; font-size: 12px; color: #323232; padding: 0 0 29px 11px;'>
&copy; Mivoria Systems, Inc., all rights reserved.
</td>  
</tr>  
</table>  
</td>  
</tr>  
</table>  
</td>  
</tr>  
</table>  
</body>";

        /// <summary>
        /// Plain-text counterpart of the division-wide HTML body, registered as message type 2 of
        /// the division-wide default.
        /// </summary>
        public const string DivisionWideTemplateMessageText =
"${AlertInstructions}${EndpointFailureOnAlertPushApiDetails}${NotificationLevel}:  ${AlertType}" + "\r\n" +
"\r\nTest:  ${TestName} (ID : ${ObjectId})" +
"\r\nTest URL:  ${TestUrl}" + "\r\n" +
"\r\nClient:  ${ClientName} (ID : ${ClientId})" +
"\r\nDivision:  ${DivisionName} (ID : ${DivisionId})" + "\r\n" +
"\r\nReport Date/Time (Local):  ${ReportDateLocalTimezone}" +
"\r\nAlert Date/Time (Local):  ${AlertCreateDateLocalTimezone}" +
"\r\nReport Date/Time (UTC):  ${ReportDate}" +
"\r\nAlert Date/Time (UTC):  ${AlertCreateDateUtc}" +
"\r\n${DivisionWideDetails}" +
"\r\n${AlertThresholdLabel}:  ${AlertThresholdDetails}" +
"\r\nTime Threshold:  ${ThresholdReportTimeIntervalCount}${AlertTriggerDetails}${MostRecentActualRunTimeDetails}";

        /// <summary>
        /// Division-wide short text, registered under message type 5 instead of 3. The verbatim
        /// middle part carries its line break straight from the source text, while the later part
        /// adds an explicit CRLF.
        /// </summary>
        public const string DivisionWideTemplateMessageSms = 
@"${NotificationLevel}: ${AlertType} for client ${TestName}" + 
@"
Alert Name: ${AlertName}" +
"\r\n" +
@"${AlertThresholdLabel}: ${AlertTriggerDetails}";

        /// <summary>
        /// Division-wide JSON payload, registered as message type 6; its body field is filled from
        /// ${DivisionWideDetails}.
        /// </summary>
        public const string DivisionWideTemplateMessageApns =
    @"{""title"":""${NotificationLevel}: ${AlertType}"",""subtitle"":""${TestName} (ID:${ObjectId})"",""body"":""${DivisionWideDetails}""}";

        #endregion

        #region Parameter Constants

        /// <summary>
        /// Config keys come from FeederJobType: with "AlertTemplate" this gives
        /// "LastDeltaFeedAlertTemplateUtc". These keys index _parameters when run state is written
        /// back.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Watermark parameter; each delta query starts from this value, shifted back by the
        /// backwards buffer.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        /// <summary>
        /// Run frequencies for delta and full feeds are registered only for non-host processes (see
        /// AddParameters).
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        #endregion

        #region Private Fields

        /// <summary>
        /// Set by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc write through it,
        /// so it must be assigned before any feed query finishes.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Static copies filled by the OnSetValue handlers; Initialize validates them and copies
        /// them into the instance properties.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        // Singleton instance
        private static FeederAlertTemplateJob _instance;

        // Parameters values
        private static int _maxCachedMetricsStatic;
        private static int _runFreqSecDeltaStatic;
        private static int _runFreqSecFullStatic;

        // Lock
        private static object _lockAlertTemplate;

        /// <summary>
        /// Fallback template sets returned by the public Lookup when no index level matches; they
        /// are built once in the static constructor and never changed afterwards.
        /// </summary>
        private static readonly FeederAlertTemplate _defaultAlertTemplate;
        private static readonly FeederAlertTemplate _defaultAlertTemplateDivisionWide;

        /// <summary>
        /// Captured in Initialize; DoWorkWriting uses it to validate the job and to send the
        /// written file to other servers.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once before any static member is used, so the defaults and the lock exist before
        /// Init or Lookup can run.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1810")]
        static FeederAlertTemplateJob()
        {
            // Start from the limit defaults; OnSetValue handlers replace these values when
            // configuration is loaded.
            _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
            _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
            _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

            _lockAlertTemplate = new Object();

            _defaultAlertTemplate = new FeederAlertTemplate();
            // Each default template holds one message per message type id, and the ids here match
            // the pairs documented on the constants.
            _defaultAlertTemplate.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 1, Message = DefaultAlertTemplateMessageHtmlNew });
            _defaultAlertTemplate.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 2, Message = DefaultAlertTemplateMessageText });
            _defaultAlertTemplate.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 3, Message = DefaultAlertTemplateMessageSms });
            _defaultAlertTemplate.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 6, Message = DefaultAlertTemplateMessageApns });

            _defaultAlertTemplateDivisionWide = new FeederAlertTemplate();
            _defaultAlertTemplateDivisionWide.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 1, Message = DivisionWideTemplateMessageHtml });
            _defaultAlertTemplateDivisionWide.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 2, Message = DivisionWideTemplateMessageText });
            // The division-wide SMS text is registered under type id 5, while the ordinary default
            // uses 3.
            _defaultAlertTemplateDivisionWide.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 5, Message = DivisionWideTemplateMessageSms });
            _defaultAlertTemplateDivisionWide.AddTemplateMessage(new FeederAlertTemplateMessage() { AlertMessageTypeId = 6, Message = DivisionWideTemplateMessageApns });
        }

        /// <summary>
        /// Protected so that instances come only from Init, which enforces a single instance.
        /// </summary>
        protected FeederAlertTemplateJob
            (bool useConnection,
            bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The file body is compressed, which matches the .gz feeder file name.
            IsCompressed = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null until Init succeeds.
        /// </summary>
        public static FeederAlertTemplateJob Instance { get { return _instance; } }

        /// <summary>
        /// Number of object-type buckets in the lookup index, read under the dictionary lock so it
        /// is consistent with a rebuild running at the same time.
        /// </summary>
        public int CountDictionaryObjectTypes { get { lock (_lockDictionary) { return _dictionaryObjectTypes.Count; } } }

        public override string MonitorName { get { return "alert-template"; } }

        /// <summary>
        /// Help text shown by the monitor query endpoint; FeederJobType fills every {0}.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process." +
                    "\nAlternatively, you can also search by name via the case-insensitive, " +
                    "regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
                    "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, " +
                    "such as: json, csv, binary, binarygzip",
                    FeederJobType);
            }
        }

        #endregion

        #region Public Instance Methods

        /// <summary>
        /// Registers config parameters and stores the container for later writes. Each OnSetValue
        /// handler copies the new value into a static field, which Initialize then reads.
        /// Feed-state and frequency parameters are added only when isHost is false; the
        /// cached-metrics limit is always added.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter configParameter;

            // Only non-host processes get the delta and full run state, so only they can persist
            // LastDeltaFeed, LastFullFeed and MaxChangeDatePrev.
            if (!isHost)
            {
                // Add parameter(s)

                configParameter = new ConfigParameter(
                    ParameterRunFreqSecDelta,
                    ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);
                // Each handler casts the sender back to ConfigParameter and reads the typed value
                // into the matching static field.
                configParameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(
                    ParameterRunFreqSecFull,
                    ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                configParameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(
                    ParameterLastDeltaFeedUtc,
                    ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Utc);
                configParameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(
                    ParameterLastFullFeedUtc,
                    ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Utc);
                configParameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(
                    ParameterMaxChangeDatePrevUtc,
                    ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Utc);
                configParameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };

                parameters.Add(configParameter);
            }

            // Registered in both modes because Initialize always applies MaxCachedMetrics.
            configParameter = new ConfigParameter(
                    ParameterMaxCachedMetrics,
                    ParameterMaxCachedMetricsDescription,
                    MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

       

        /// <summary>
        /// Same as the two-argument Init with useConnectionWithDictionary set to false.
        /// </summary>
        public static FeederAlertTemplateJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the single instance under the static lock and registers it with the monitor
        /// query service. A second call throws instead of returning the existing instance.
        /// </summary>
        public static FeederAlertTemplateJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockAlertTemplate)
            {
                if (_instance == null)
                {
                    _instance = new FeederAlertTemplateJob(useConnection, useConnectionWithDictionary);
                    // Registration makes the instance reachable through MonitorName and
                    // GetMonitorItem.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // Thrown for any call after the first, whatever arguments are passed.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        /// <summary>
        /// After a dictionary is injected, the lookup index is rebuilt so Lookup sees the new
        /// templates.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederAlertTemplate> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateObjectTypeDictionary();
        }

        #endregion

        #region Protected Instance Methods

        /// <summary>
        /// Copies the static configuration into instance properties before base.Initialize runs, so
        /// the base job starts with those values. The feed times and frequencies apply only when a
        /// database connection is used.
        /// </summary>
        protected override void Initialize()
        {
            // Load parameters

            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Each stored time is clamped by ChangeDateLimits; an unset parameter stays
                // DateTime.MinValue until this step.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // May be null; DoWorkWriting checks for null before sending the file.
            _feederMachineJob = FeederMachineJob.Instance;

            // Called last so the base class sees the properties set above.
            base.Initialize();
        }

        /// <summary>
        /// Header object for the feeder file, created with the argument passed here.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(3);
        }

        /// <summary>
        /// After the base class loads the feeder file, the lookup index is rebuilt. Processes
        /// without a connection rebuild on every successful read, and processes with a connection
        /// rebuild only while the index is still empty.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool read = base.DoWorkReading();

            if (read)
            {
                // Processes with a connection normally keep their index current from the writing
                // path, so here they only fill an empty one.
                if (!UseConnection || CountDictionaryObjectTypes == 0)
                {
                    UpdateObjectTypeDictionary();
                }
            }

            return read;
        }

        /// <summary>
        /// Writing happens only when the machine-job check passes. After a successful write the
        /// index may be rebuilt, and the output file is pushed to partition updater services.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            // If validation fails, nothing is written and false is returned at once.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            bool write = base.DoWorkWriting();

            if (write)
            {
                // Only processes that also serve lookups rebuild the index after writing.
                if (UseConnectionWithDictionary)
                {
                    UpdateObjectTypeDictionary();
                }

                if (write && _feederMachineJob != null)
                {
                    // Sends the newly written output file to the machines marked with the
                    // PartitionUpdaterServices flag.
                    _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
                }
            }

            return write;
        }

        /// <summary>
        /// Loads templates for one feed run. A delta run queries rows changed within a window
        /// around the stored watermark and adds the ids reported deleted; a full run queries all
        /// active rows. Messages are attached afterwards, and then the watermark and last-feed time
        /// are saved.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;

            ILogger log = Log;
            LoggerTimer loggerTimer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            IDbConnection connection = Connection;
            IHawkDataContext hawkDataContextEF = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            IQueryable<AlertTemplate> source = hawkDataContextEF.AlertTemplate;

            // Custom filter by UTC datetime range

            DateTime utcQueryStart = loggerTimer.UtcStartTime;
            // The upper bound reaches past the start time by the future buffer, so rows stamped
            // slightly ahead of this server's clock are still picked up.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);

            DateTime maxChangeDateReturned = DateTime.MinValue;

            // Delta use variables

            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;

            DateTime maxChangeDateDeletedReturned = DateTime.MinValue;
            List<long> listDeleted = null;

            // Set when a delta run returns at least one changed row; only then are messages loaded
            // and the run state updated for a delta.
            bool isRecursiveRequired = false; // Signaling this variable to be true if the parent is changed requires re-querying for recursion expansion later

            // The lower bound is moved back by the backwards buffer to catch late commits. For
            // example, a watermark of 12:00:00 with a 30-second buffer queries from 11:59:30.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // Get the data ...

            IQueryable<AlertTemplate> query;

            if (isDelta)
            {
                // Half-open window: the start is inclusive and utcQueryEnd is exclusive.
                query = source.Where(c =>
                    c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full run loads only active templates and does not use the change-date window.
                query = source.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Active);
            }

            // Each row is wrapped in a FeederAlertTemplate and added; the highest change date seen
            // is kept for the watermark.
            foreach (AlertTemplate value in query)
            {
                if (isDelta)
                {
                    isRecursiveRequired = true;
                }

                FeederAlertTemplate create = new FeederAlertTemplate(value);

                Add(create);

                if (create.ChangeDate > maxChangeDateReturned)
                {
                    maxChangeDateReturned = create.ChangeDate;
                }
            }

            // Get deleted items during period of the delta

            if (isDelta)
            {
                // Ids deleted within the same window are added through the id-only constructor so
                // that consumers of the delta receive them as well.
                listDeleted = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd,
                    AvailableObjectType.AlertTemplate,
                    connection,
                    log,
                    ref maxChangeDateDeletedReturned,
                    true);

                if (listDeleted != null)
                {
                    foreach (long deleteObjectId in listDeleted)
                    {
                        FeederAlertTemplate create = new FeederAlertTemplate((int)deleteObjectId);

                        Add(create);
                    }
                }
            }

            // Check for delta recursion required 

            if (CountList > 0 && (!isDelta || isRecursiveRequired))
            {
                // Reached only when the list is not empty and either this is a full run or a delta
                // returned changed rows. A delta that found only deletions does not load messages
                // and does not change the watermark or the last-feed time.
                DoQueryAlertTemplateMessages();

                if (!maxChangeDateReturned.Equals(DateTime.MinValue))
                {
                    // The watermark never passes the query start. For example, a start of 12:00:00
                    // with a highest returned change of 12:00:05 (within the future buffer) stores
                    // 12:00:00, so the next delta reads those rows again.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateReturned));
                }

                // Records CurrentFeedTimeUtc in the delta or the full parameter, depending on the
                // run type.
                UpdateLastFeedUtc(isDelta);

                loggerTimer.Counter = CountList;
            }

            // The timer logs the elapsed time with the "(delta)" or "(full)" prefix, and with a
            // count only when the block above ran.
            loggerTimer.Stop();
        }

        /// <summary>
        /// The base class uses this change date when it merges deltas.
        /// </summary>
        protected override DateTime GetChangeDate(FeederAlertTemplate value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// The monitor passes ids as long; they are narrowed to int to index the dictionary.
        /// </summary>
        protected override Object GetMonitorItem(long id)
        {
            return this[(int)id];
        }
        #endregion

        /// <summary>The object id under which the database-wide templates are indexed.</summary>
        private static class AlertTemplateStaticInt { public const int A2DefaultId = 0; }

        #region Specialized Methods  

        /// <summary>
        /// Picks the template for an alert by trying owners from most to least specific: alert
        /// group item, alert group, division, client, then database-wide. The database-wide level
        /// is tried twice, first with the real alert type and subtype, then with type 0 and subtype
        /// 0. If nothing matches, a built-in default is chosen by alert type. The result is never
        /// null.
        /// </summary>
        public FeederAlertTemplate Lookup(int clientId, int divisionId, int alertGroupId, int alertGroupItemId, byte alertTypeId, ushort alertSubtypeId, byte monitorTypeId)
        {
            FeederAlertTemplate feederAlertTemplate = null;

            // All index reads happen under the dictionary lock, so a full rebuild cannot swap the
            // index halfway through the chain.
            lock (_lockDictionary)
            {
                feederAlertTemplate = Lookup(AvailableObjectType.AlertGroupItemByAlertTemplate, alertGroupItemId, monitorTypeId, alertTypeId, alertSubtypeId);

                if (feederAlertTemplate == null)
                {
                    feederAlertTemplate = Lookup(AvailableObjectType.AlertGroupByAlertTemplate, alertGroupId, monitorTypeId, alertTypeId, alertSubtypeId);

                    if (feederAlertTemplate == null)
                    {
                        feederAlertTemplate = Lookup(AvailableObjectType.DivisionByAlertTemplate, divisionId, monitorTypeId, alertTypeId, alertSubtypeId);

                        if (feederAlertTemplate == null)
                        {
                            feederAlertTemplate = Lookup(AvailableObjectType.ClientByAlertTemplate, clientId, monitorTypeId, alertTypeId, alertSubtypeId);

                            if (feederAlertTemplate == null)
                            {
                                // Database-wide templates are indexed under object id 0 whatever
                                // their stored ObjectId is, so the lookup uses A2DefaultId here.
                                feederAlertTemplate = Lookup(AvailableObjectType.DatabaseByAlertTemplate, AlertTemplateStaticInt.A2DefaultId, monitorTypeId, alertTypeId, alertSubtypeId);

                                if (feederAlertTemplate == null)
                                {
                                    // Subtype 0 skips the subtype table, so this tries the
                                    // alert-type key 0 in the database-wide entry for the monitor
                                    // type.
                                    feederAlertTemplate = Lookup(AvailableObjectType.DatabaseByAlertTemplate, AlertTemplateStaticInt.A2DefaultId, monitorTypeId, (byte)0, (ushort)0);
                                }
                            }
                        }
                    }
                }
            }

            if (feederAlertTemplate == null)
            {
                // The static defaults are read outside the lock because they are readonly and
                // built only once.
                feederAlertTemplate = (alertTypeId == (byte)AvailableAlertType.DivisionWide)
                    ? _defaultAlertTemplateDivisionWide : _defaultAlertTemplate;
            }

            return feederAlertTemplate;
        }

        /// <summary>
        /// Finds the index entry for one owner. Ids of zero or less are treated as no owner and
        /// skipped, except at the database level, whose only key is 0.
        /// </summary>
        private FeederAlertTemplate Lookup
            (AvailableObjectType objectType,
            int objectId,
            byte monitorTypeId,
            byte alertTypeId,
            ushort alertSubtypeId)
        {
            FeederAlertTemplate feederAlertTemplate = null;

            ObjectTypeDictionary dictionaryObjects;
            MonitorTypeBitFlagsDictionary monitorTypeBitFlagsDictionary = null;

            // For example, a division id of 0 skips the division level and goes on to the client
            // level.
            if (objectId > 0 || objectType == AvailableObjectType.DatabaseByAlertTemplate)
            {
                if (_dictionaryObjectTypes.TryGetValue((byte)objectType, out dictionaryObjects))
                {
                    if (dictionaryObjects.TryGetValue(objectId, out monitorTypeBitFlagsDictionary))
                    {
                        feederAlertTemplate = Lookup(monitorTypeBitFlagsDictionary, monitorTypeId, alertTypeId, alertSubtypeId);
                    }
                }
            }

            return feederAlertTemplate;
        }

        /// <summary>
        /// Finds a template within one owner's entry by monitor type. It first tries the container
        /// whose flag set is exactly this monitor type's single bit, then scans every container
        /// whose flags include that bit, and returns the first one that yields a template.
        /// </summary>
        private FeederAlertTemplate Lookup(MonitorTypeBitFlagsDictionary monitorTypeBitFlagsDictionary, byte monitorTypeId, byte alertTypeId, ushort alertSubtypeId)
        {
            FeederAlertTemplate feederAlertTemplate = null;

            // Single-bit key: monitor type 3 gives 1L << 3 = 8.
            long bitFlagOfMonitorType = (1L << (int)monitorTypeId);

            IDictionary<long, AlertObjectTypeContainer> dictionaryAlertObjectType = monitorTypeBitFlagsDictionary.Dictionary;

            AlertObjectTypeContainer alertObjectTypeContainer;

            // The exact-key hit covers templates registered for just this one monitor type.
            if (dictionaryAlertObjectType.TryGetValue(bitFlagOfMonitorType, out alertObjectTypeContainer))
            {
                feederAlertTemplate = Lookup(alertObjectTypeContainer, alertTypeId, alertSubtypeId);
            }

            // A template registered for several types, for example flags 12 (types 2 and 3), is
            // missed by key 8 but found here because 12 & 8 = 8. The first match follows
            // dictionary enumeration order.
            if (feederAlertTemplate == null)
            {
                foreach (KeyValuePair<long, AlertObjectTypeContainer> kv in dictionaryAlertObjectType)
                {
                    alertObjectTypeContainer = kv.Value;

                    if (alertObjectTypeContainer.HasMonitorType(monitorTypeId))
                    {
                        feederAlertTemplate = Lookup(alertObjectTypeContainer, alertTypeId, alertSubtypeId);

                        if (feederAlertTemplate != null)
                        {
                            break;
                        }
                    }
                }
            }

            return feederAlertTemplate;
        }

        /// <summary>
        /// Within one container the subtype match takes precedence over the alert-type match; the
        /// id found indexes the main template dictionary.
        /// </summary>
        private FeederAlertTemplate Lookup(AlertObjectTypeContainer alertObjectTypeContainer, byte alertTypeId, ushort alertSubtypeId)
        {
            FeederAlertTemplate feederAlertTemplate = null;

            int id;

            // Subtype 0 means no subtype, so only the alert-type table is tried.
            if (0 < alertSubtypeId)
            {
                if (alertObjectTypeContainer.TryGetValue(alertSubtypeId, false, out id))
                {
                    feederAlertTemplate = this[id];
                }
            }

            if (feederAlertTemplate == null)
            {
                // Alert-type fallback; it also runs when a subtype was given but had no entry.
                if (alertObjectTypeContainer.TryGetValue(alertTypeId, true, out id))
                {
                    feederAlertTemplate = this[id];
                }
            }

            return feederAlertTemplate;
        }

        #endregion

        #region Private Instance Methods

        /// <summary>
        /// Loads each active cached template's messages with one query per template and drops
        /// active templates that end up with no messages. Inactive entries, such as deletion
        /// markers, stay in the list without a query.
        /// </summary>
        private void DoQueryAlertTemplateMessages()
        {
            LoggerTimer loggerTimerQueryJob = new LoggerTimer(Log);
            IHawkDataContext hawkDataContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<AlertTemplateMessage> source = hawkDataContextEF.AlertTemplateMessage;

            int alertTemplateId = 0;

            int i = 0;
            int count = _list.Count;
            int removeTotal = 0;

            FeederAlertTemplate feederAlertTemplate;

            // The lambda captures the local alertTemplateId, so each enumeration of this single
            // query is filtered by the value the variable holds at that moment, which is
            // reassigned before each loop.
            IQueryable<AlertTemplateMessage> query = source.Where(c => c.AlertTemplateId == alertTemplateId);

            while (i < count)
            {
                // The index moves forward before any removal; the removal below steps it back.
                feederAlertTemplate = _list[i++];

                if (feederAlertTemplate.IsActive)
                {
                    alertTemplateId = feederAlertTemplate.Id;

                    foreach (AlertTemplateMessage value in query)
                    {
                        feederAlertTemplate.AddTemplateMessage(value);
                        loggerTimerQueryJob.Counter++;
                    }

                    if (feederAlertTemplate.CountItems == 0)
                    {
                        // This removes the current item and leaves i on the next one. For example,
                        // in [A,B,C] with B empty: i becomes 2, RemoveAt(1) sets i to 1 and count
                        // to 2, and C is read next at index 1.
                        _list.RemoveAt(--i);
                        removeTotal++;
                        count--;
                    }
                }
            }

            // The log suffix appears only when something was removed.
            if (0 < removeTotal)
            {
                loggerTimerQueryJob.Suffix = string.Format(CultureInfo.InvariantCulture, "removals={0}", removeTotal);
            }

            loggerTimerQueryJob.Stop();
        }

        /// <summary>
        /// Sets the parameter, not a field, so its OnSetValue handler updates the static copy and
        /// the stored value together.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Updates both the live property and the persisted parameter, so a restart resumes from
        /// the same watermark.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Rebuilds the lookup index from the template dictionary. A delta run adds into the
        /// existing index in place; a full run builds a new index and swaps it in under the lock.
        /// Adding an entry under the same keys again overwrites the template id, so repeated
        /// entries do not duplicate.
        /// </summary>
        private void UpdateObjectTypeDictionary()
        {
            // Chosen before the lock: the live index for a delta, a fresh one for a full run.
            Dictionary<byte, ObjectTypeDictionary> dictionary = CurrentIsDelta ? _dictionaryObjectTypes : new Dictionary<byte, ObjectTypeDictionary>();

            FeederAlertTemplate feederAlertTemplate;
            ObjectTypeDictionary dictionaryObject;

            byte objectTypeId = 0;
            long objectId = 0;

            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (KeyValuePair<int, FeederAlertTemplate> kv in _dictionary)
                    {
                        feederAlertTemplate = kv.Value;

                        objectTypeId = feederAlertTemplate.ObjectTypeId;

                        // Database-wide templates all go under object id 0, which is the key
                        // Lookup uses for that level.
                        objectId = (objectTypeId == (byte)AvailableObjectType.DatabaseByAlertTemplate) ? 0 : feederAlertTemplate.ObjectId;

                        if (!dictionary.TryGetValue(objectTypeId, out dictionaryObject))
                        {
                            dictionaryObject = new ObjectTypeDictionary(objectTypeId);
                            dictionary.Add(objectTypeId, dictionaryObject);
                        }

                        // Any alert-object type other than AlertSubtype is stored in the
                        // alert-type table; AlertSubtype goes to the subtype table.
                        dictionaryObject.Add(
                            objectId,
                            feederAlertTemplate.MonitorTypeBitFlags,
                            feederAlertTemplate.AlertObjectId,
                            feederAlertTemplate.AlertObjectTypeId != (byte)AvailableObjectType.AlertSubtype,
                            feederAlertTemplate.Id);
                    }
                }

                // A full rebuild replaces the index as a whole while the lock is held, so readers
                // see either the old index or the new one.
                if (!CurrentIsDelta)
                {
                    _dictionaryObjectTypes = dictionary;
                }
            }
        }

        #endregion

        #region Instance Fields

        /// <summary>
        /// Live lookup index keyed by object type; the initial capacity is 5 and a full rebuild
        /// replaces it.
        /// </summary>
        private Dictionary<byte, ObjectTypeDictionary> _dictionaryObjectTypes = new Dictionary<byte, ObjectTypeDictionary>(5);

        #endregion

        #region Inner Classes
        /// <summary>
        /// First index level below the object type: it maps an owner's object id to that owner's
        /// monitor-type entries.
        /// </summary>
        internal class ObjectTypeDictionary
        {
            #region Private Fields

            private byte _objectTypeId;
            private Dictionary<long, MonitorTypeBitFlagsDictionary> _dictionaryObjects;

            #endregion

            #region Properties

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public byte ObjectTypeId { get { return _objectTypeId; } set { _objectTypeId = value; } }

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public IDictionary<long, MonitorTypeBitFlagsDictionary> Dictionary { get { return _dictionaryObjects; } }

            #endregion

            #region Constructors

            public ObjectTypeDictionary(byte objectTypeId)
            {
                _objectTypeId = objectTypeId;
                // The database-wide type holds only the single key 0, so it is sized at 1; other
                // types are sized at 101.
                _dictionaryObjects = new Dictionary<long, MonitorTypeBitFlagsDictionary>((objectTypeId == (byte)AvailableObjectType.DatabaseByAlertTemplate) ? 1 : 101);
            }

            #endregion

            #region Indexers

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public MonitorTypeBitFlagsDictionary this[long objectId]
            {
                get { return _dictionaryObjects[objectId]; }
                set { _dictionaryObjects[objectId] = value; }
            }

            #endregion

            #region Public Instance Methods

            /// <summary>
            /// Used by Lookup; a missing owner gives false, and Lookup then moves to the next
            /// level.
            /// </summary>
            public bool TryGetValue(long objectId, out MonitorTypeBitFlagsDictionary container)
            {
                return _dictionaryObjects.TryGetValue(objectId, out container);
            }

            /// <summary>
            /// Creates the owner's entry the first time the owner is seen, then passes the template
            /// down to the monitor-type level.
            /// </summary>
            public void Add(long objectId, long monitorTypeBitFlags, byte alertTypeOrSubtypeId, bool isAlertType, int templateId)
            {
                MonitorTypeBitFlagsDictionary container;

                if (!_dictionaryObjects.TryGetValue(objectId, out container))
                {
                    container = new MonitorTypeBitFlagsDictionary();
                    _dictionaryObjects.Add(objectId, container);
                }

                container.Add(monitorTypeBitFlags, alertTypeOrSubtypeId, isAlertType, templateId);
            }

            #endregion
        }

        /// <summary>
        /// Second index level: it maps an exact monitor-type bit-flag set to the alert type and
        /// subtype table for that set.
        /// </summary>
        internal class MonitorTypeBitFlagsDictionary
        {
            #region Private Fields

            /// <summary>
            /// Keyed by the whole flag set, so templates with different but overlapping sets get
            /// separate containers.
            /// </summary>
            private Dictionary<long, AlertObjectTypeContainer> _dictionaryMonitorTypes = new Dictionary<long, AlertObjectTypeContainer>();

            #endregion

            #region Properties

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public IDictionary<long, AlertObjectTypeContainer> Dictionary { get { return _dictionaryMonitorTypes; } }

            #endregion

            #region Constructors

            public MonitorTypeBitFlagsDictionary()
            { }

            #endregion

            #region Public Instance Methods

            /// <summary>
            /// Creates the container for a flag set the first time that set is seen, then records
            /// the template under its alert type or subtype.
            /// </summary>
            public void Add
                (long monitorTypeBitFlags,
                byte alertTypeOrSubtypeId,
                bool isAlertType,
                int templateId)
            {
                AlertObjectTypeContainer container;

                if (!_dictionaryMonitorTypes.TryGetValue(monitorTypeBitFlags, out container))
                {
                    container = new AlertObjectTypeContainer(monitorTypeBitFlags);
                    _dictionaryMonitorTypes.Add(monitorTypeBitFlags, container);
                }

                container.Add(alertTypeOrSubtypeId, isAlertType, templateId);
            }

            #endregion
        }

        /// <summary>
        /// Last index level for one flag set: separate tables from alert type and from subtype to
        /// template id.
        /// </summary>
        internal class AlertObjectTypeContainer
        {
            #region Private Fields

            /// <summary>
            /// Two tables because the same number can be both a type and a subtype; the isAlertType
            /// flag selects the table.
            /// </summary>
            private Dictionary<byte, int> _dictionaryAlertTypes = new Dictionary<byte, int>();
            private Dictionary<ushort, int> _dictionaryAlertSubtypes = new Dictionary<ushort, int>();

            private long _monitorTypeBitFlags;

            #endregion

            #region Properties

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public long MonitorTypeBitFlags { get { return _monitorTypeBitFlags; } set { _monitorTypeBitFlags = value; } }

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public IDictionary<ushort, int> DictionaryAlertSubtypes { get { return _dictionaryAlertSubtypes; } }

            [SuppressMessage("Microsoft.Performance", "CA1811")]
            public IDictionary<byte, int> DictionaryAlertTypes { get { return _dictionaryAlertTypes; } }

            #endregion

            #region Constructors

            public AlertObjectTypeContainer(long monitorTypeBitFlags)
            {
                _monitorTypeBitFlags = monitorTypeBitFlags;
            }

            #endregion

            #region Public Instance Methods

            /// <summary>
            /// True when this container's flag set includes the given monitor type's bit; for
            /// example, flags 12 include types 2 and 3.
            /// </summary>
            public bool HasMonitorType(byte monitorTypeId)
            {
                return ((_monitorTypeBitFlags & (1L << (int)monitorTypeId)) > 0);
            }

            /// <summary>
            /// For the alert-type table the id is narrowed to byte to match that table's key.
            /// </summary>
            public bool TryGetValue(ushort alertTypeOrSubtypeId, bool isAlertType, out int templateId)
            {
                return ((isAlertType) ? _dictionaryAlertTypes.TryGetValue((byte)alertTypeOrSubtypeId, out templateId) : _dictionaryAlertSubtypes.TryGetValue(alertTypeOrSubtypeId, out templateId));
            }

            /// <summary>
            /// Writes by indexer, so a later template for the same key replaces the earlier id and
            /// no exception is raised.
            /// </summary>
            public void Add(byte alertTypeOrSubtypeId, bool isAlertType, int templateId)
            {
                if (isAlertType)
                {
                    _dictionaryAlertTypes[alertTypeOrSubtypeId] = templateId;
                }
                else
                {
                    _dictionaryAlertSubtypes[alertTypeOrSubtypeId] = templateId;
                }
            }

            #endregion
        }
        #endregion
    }
}
