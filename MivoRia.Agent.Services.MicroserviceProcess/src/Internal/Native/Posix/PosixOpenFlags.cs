using System;
using System.IO.Abstractions;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix
{
    /// <summary>
    /// Arguments for the 'open' native call on Posix-family operating systems describing the open action.
    /// </summary>
    [Flags]
    internal enum PosixOpenFlags
    {
        /// <summary>
        /// The access modes 0, 1 and 2 are an enumerated field in the low two bits, not independent
        /// flags: O_RDONLY is zero, so HasFlag(O_RDONLY) is always true, and O_WRONLY|O_RDWR gives
        /// 3, which is not a valid mode.
        /// </summary>
        O_RDONLY = 0, //indicates read-only access
        O_WRONLY = 1, //indicates write-only access
        O_RDWR = 2, //indicates read-write access
        /// <summary>
        /// Values are the Linux numbers (decimal of octal 0100, 0200, 01000, 02000, 04000,
        /// 02000000); other Posix systems may differ.
        /// </summary>
        O_CREAT = 64, //indicates to create the file if it soesn't exist; must be sepcified 'mode' third argument (see below)

        /// <summary>
        /// If specified, indicates to test whether the creation fails and already exists rather than actually create the file.
        /// Hence this indicates 'exclusive creation' (fails if already exists) option. (Tested only when paired with O_CREAT to
        /// indicate to create the file, but fail if it already exists.)
        /// </summary>
        /// 
        O_EXCL = 128,

        /// <summary>
        /// If specified, indicates to truncate the file to zero length if it exists and is opened successfully. (There are nuances
        ///  in how it behaves with respect to the access modes specified.)
        /// </summary>
        O_TRUNC = 512,

        /// <summary>
        /// If specified, indicates to set the offset to the end of the file prior to each write operation.
        /// </summary>
        O_APPEND = 1024,

        O_NONBLOCK = 2048, //enables nonblocking mode for the file descriptor
        O_CLOEXEC = 524288, //use linux native method to open exclusively with close-on-exec flag (Linux 2.6.23 and higher)
    }
}
