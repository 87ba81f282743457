namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix
{
    /// <summary>
    /// errno codes (Linux values) reported by the native POSIX calls.
    /// </summary>
    internal enum PosixErrorCode
    {
        ENOENT = 2,
        EINTR = 4,
        EIO = 5,
        EBADF = 9,
        EAGAIN = 11,
        ENOMEM = 12,
        EACCES = 13,
        EEXIST = 17,
        ENODEV = 19,
        EINVAL = 22,
        ENFILE = 23,
        EMFILE = 24,
        EFBIG = 27,
        ENOSPC = 28,
        ENAMETOOLONG = 36
    }
}
