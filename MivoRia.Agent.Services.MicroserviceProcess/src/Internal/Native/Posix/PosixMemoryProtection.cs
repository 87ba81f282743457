using System;
using System.IO.Abstractions;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix
{
    /// <summary>
    /// Arguments for the 'mmap' or 'mmap2' native call on Posix-family operating systems describing the memory protection options.
    /// </summary>
    [Flags]
    internal enum PosixMemoryProtection
    {
        /// <summary>
        /// PROT_NONE is zero, so it can only be meant alone; OR-ing it with any other flag has no
        /// effect.
        /// </summary>
        PROT_NONE = 0,
        PROT_READ = 1,
        PROT_WRITE = 2,
        PROT_EXEC = 4,
        /// <summary>
        /// The combined members are plain ORs, e.g. READ_WRITE is 1|2 = 3.
        /// </summary>
        PROT_READ_WRITE = PROT_READ | PROT_WRITE,
        PROT_READ_EXEC = PROT_READ | PROT_EXEC,
        PROT_READ_WRITE_EXEC = PROT_READ | PROT_WRITE | PROT_EXEC
    }
}
