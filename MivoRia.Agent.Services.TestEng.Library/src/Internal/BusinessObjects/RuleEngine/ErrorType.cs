/*
 * Error categories that debug-on-error rules attach to error codes; None is zero, the enum
 * default.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects.RuleEngine
{
    public enum ErrorType
    {
        None = 0,
        Dns = 1,
        Connect = 2,
        Ssl = 3,
        ResponseFailure = 4,
        Timeout = 5
    }
}
