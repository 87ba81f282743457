using System;

namespace MivoRia.Common.Interfaces.Core
{
    /// <summary>
    /// Bit flags that can be combined, such as Console together with Timestamp.
    /// </summary>
    [FlagsAttribute]
    public enum LoggerOptions
    {
        None = 0,
        Timestamp = (1 << 0),
        Console = (1 << 1),
        EventLog = (1 << 2),
        File = (1 << 3),
        Email = (1 << 4),
        /// <summary>
        /// The same-line options apply only together with Console.
        /// </summary>
        ConsoleSameLine = (1 << 5), // In combination with ifConsole
        ConsoleSameLineFinal = (1 << 6), // In combination with ifConsole
        Trace = (1 << 7), // Trace every method automatically (Debug option)
        Level = (1 << 8), // Log INFO:, WARN:, DEBUG: automatically to output according to level
        Thread = (1 << 9),  // Log with Thread Id or Name
        EventManager = (1 << 10), // Also write to System.Diagnostics.Trace
        Debug = (1 << 11), // Debug output enabled
        PrependFullyQualifiedModuleName = (1 << 12), // Prefix with the full module (type) name
        FileSingleton = (1 << 13), // Write through the process-wide log file (LoggerSingleton)
        // spellings used by callers
        NONE = None,
        TimestampPrefix = Timestamp,
        PrependDateTime = Timestamp,
        Prefix = Level,
        ThreadId = Thread,
        RawPrefix = ConsoleSameLine,
        RawNewline = ConsoleSameLineFinal,
        SendEmail = Email,
        MSG_TO_EMAIL = Email,
        // options of single calls from the back-end data objects; none of them changes where the entry goes
        AvoidCaching = None, IncludeStackTrace = None, NoPing = None,
        // names of the Hawk synthetic library (009): extra detail levels of debug entries, the test-mode
        // (console) copy of the waterfall, and the file/event-log pair
        none = None, Level2 = None, DiagnosticMask = None, Layer512 = None,
        DebugCommands = Debug, TestMode = Console, InfoFile = File, LogFileAndEventLog = File | EventLog,
        Encode = None, // snsvctest (013) removes it; entries are written as they are
        // names of the Hawk synthetic node service (099): its pre-start-up logger writes no file, its entries carry
        // timestamp and level on the console (the Windows event log is not used), the caller label is the module-name prefix
        FileName = File, ConsoleEventStandard = Console | Timestamp | Level, FileAddCallerLabelPrefix = PrependFullyQualifiedModuleName,
        DbLog = 16384,
        Environment = 32768,
        LogTimeStamp = 65536,
        LogTimeStampUtc = 131072,
        LogToConsole = 262144,
        Skip = 524288,
        SkipFile = 1048576,
        StackTrace = 2097152,
        Subject = 4194304
    }
}
