/*
 * Each value equals that of the same-named AvailableChartDimension member, for example Monitor at
 * 34.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableChartObjectToLookup
{
Host = 9, 
HostIP = 10, 
TracepointValues = 11, 
StepName = 16, 
HopIP = 19, 
ASN = 21, 
ErrorType = 24, 
ErrorCode = 25, 
Request = 26, 
Node = 1, 
DestinationIP = 32, 
Monitor = 34
}
}
