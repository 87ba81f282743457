/*
 * Orders levels from Fatal 0 to Debug 4; the aliases share those values, so Enum.ToString may
 * print either name.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public enum LoggerLevel
    {
        Fatal = 0,
        Error = 1,
        Warn = 2,
        Info = 3,
        Debug = 4,
        // spellings used by callers
        Warning = Warn,
        Normal = Info,
        Medium = Info,
        Fine = Debug,
        Exception = Error,
        USER = Info,
        Notice = Info,
    }
}
