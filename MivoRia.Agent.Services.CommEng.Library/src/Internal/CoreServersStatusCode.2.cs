/*
 * Core server status: invalid, valid, or invalid without retry, with the default values 0 to 2.
 */
namespace MivoRia.Agent.Services.CommEng.Library.Internal;

internal enum CoreServersStatusCode
{
    Invalid,
    Valid,
    InvalidDoNotRetry
}
