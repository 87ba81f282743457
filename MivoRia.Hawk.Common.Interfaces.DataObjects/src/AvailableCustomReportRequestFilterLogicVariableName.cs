/*
 * Variable names for custom report request filter logic. All values are implicit, so declaration
 * order fixes each number. Inserting or moving a member renumbers everything after it.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableCustomReportRequestFilterLogicVariableName
{
/// <summary>
/// HasHostErrorAny is 0, the Has* members run 0 to 14, and TestVersion, the last member, is 48.
/// </summary>
HasHostErrorAny, 
HasHostErrorConnection, 
HasHostErrorDns, 
HasHostErrorNoResponse, 
HasHostErrorResponse, 
HasHostErrorSsl, 
HasTestErrorAny, 
HasTestErrorConnection, 
HasTestErrorDns, 
HasTestErrorNoResponse, 
HasTestErrorObjectContentSystem, 
HasTestErrorPageContent, 
HasTestErrorResponse, 
HasTestErrorScript, 
HasTestErrorSsl, 
HostConnectionTime, 
HostDnsTime, 
HostIPAddress, 
HostItems, 
HostItemErrors, 
HostLoadTime, 
HostName, 
HostSslTime, 
HostReceiveTime, 
HostWaitTime, 
LocationId, 
MonitorTypeId, 
ProductId, 
IsTestHttps, 
TestTotalTime, 
TestBlockedTime, 
TestBytes, 
TestBytesTotal, 
TestConnectionTime,
TestDnsTime, 
TestLoadTime, 
TestId, 
TestItems, 
TestItemErrors, 
TestReceiveTime, 
TestResponseContentSize, 
TestScriptErrors, 
TestSslTime, 
TestServerResponseTime, 
TestSendTime, 
TestThroughput, 
TestThroughputTotal, 
TestWaitTime ,
TestVersion
}
}
