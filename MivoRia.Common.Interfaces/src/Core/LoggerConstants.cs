/*
 * Holds the carriage-return line-feed pair as a shared constant.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public static class LoggerConstants
    {
        public const string CRLF = "\r\n";

    }
}
