using System;
using System.IO.Abstractions;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix
{
    /// <summary>
    /// File permission/access mode codes supported by the Posix-family of operating systems (including macOS)
    /// for use with the 'chmod' native call when setting file permissions.
    /// </summary>
    [Flags]
    internal enum PosixFilePermissions : uint
    {
        /// <summary>
        /// Values are decimal forms of the octal mode bits, e.g. 448 is octal 0700, and the
        /// combined masks equal the OR of their three members (256|128|64 = 448).
        /// </summary>
        S_IRWXU = 448, //USER (file owner) has read, write and exe permission
        S_IRUSR = 256, //owner has read permission
        S_IWUSR = 128, //owner has write permission
        S_IXUSR = 64, //owner has execute permission
        S_IRWXG = 56, //group has read, write and execute permission
        S_IRGRP = 32, //group has read permission
        S_IWGRP = 16, //group has write permission
        S_IXGRP = 8, //group has execute permission
        S_IRWXO = 7, //others (not in group) have read, write and exe permission
        S_IROTH = 4, //others have read permission
        S_IWOTH = 2, //others have write permission
        S_IXOTH = 1, //others have execute permission
        /// <summary>
        /// The special bits 04000, 02000 and 01000 octal sit above the nine rwx bits, so they OR in
        /// without overlapping them.
        /// </summary>
        S_ISUID = 2048, //Set user id on execution
        S_ISGID = 1024, //Set group id on execution
        S_ISVTX = 512, //Directory restrict delete
    }
}
