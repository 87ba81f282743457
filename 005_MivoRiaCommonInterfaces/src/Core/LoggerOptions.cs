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
        Thread = (1 << 9)  // Log with Thread Id or Name
    }
}
