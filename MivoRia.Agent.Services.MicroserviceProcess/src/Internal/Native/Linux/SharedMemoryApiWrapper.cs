/*
 * Implements ISharedMemoryApi over the native shared-memory imports and turns each POSIX -1
 * failure into a .NET exception chosen by errno. Each method makes one native call and checks for
 * -1. On failure it switches on the last P/Invoke error: known codes map to argument, access,
 * file-not-found, out-of-memory or I/O exceptions, and any other code becomes a generic
 * IOException. The IOException(string, int) constructor stores the raw errno as the exception's
 * HResult. SmFTruncate, SmMap and SmClose take the descriptor returned by SmOpen, and SmUnmap
 * takes an address and length from SmMap. The wrapper keeps no state and enforces no call order.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Linux
{
    internal class SharedMemoryApiWrapper : ISharedMemoryApi
    {
        public void SmClose(int fd)
        {
            // close returns 0 on success, and the method then returns silently; -1 means errno
            // holds the cause.
            if (NativeSharedMemoryMethods.close(fd) == -1)
            {
                // Errno is read again inside each throw. Each read returns the value stored by the
                // failed call, because no other SetLastError import runs in between.
                switch ((PosixErrorCode)NativeSharedMemoryMethods.Errno)
                {
                    case PosixErrorCode.EBADF:
                        // A bad descriptor is reported as an argument error on fd rather than as
                        // an IOException, so callers can tell misuse from device failure.
                        throw new ArgumentOutOfRangeException(nameof(fd), "Invalid file descriptor");
                    // There is no retry on EINTR; the interruption reaches the caller as an
                    // IOException.
                    case PosixErrorCode.EINTR:
                        throw new IOException("The close operation was interrupted by a signal", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.EIO:
                        throw new IOException("An I/O error occurred while closing the file descriptor", NativeSharedMemoryMethods.Errno);
                    default:
                        throw new IOException($"close failed with error code {NativeSharedMemoryMethods.Errno}", NativeSharedMemoryMethods.Errno); // Generic I/O error
                }
            }
        }


        /// <summary>
        /// Sets the object's size to length bytes. A shared memory object created by shm_open
        /// starts at size zero, so it needs this call before a mapping has bytes behind it.
        /// </summary>
        public void SmFTruncate(int fd, long length)
        {
            if (NativeSharedMemoryMethods.ftruncate(fd, length) == -1)
            {
                switch ((PosixErrorCode)NativeSharedMemoryMethods.Errno)
                {
                    case PosixErrorCode.EBADF:
                        throw new ArgumentOutOfRangeException(nameof(fd), "Invalid file descriptor");
                    case PosixErrorCode.EINVAL:
                        throw new ArgumentOutOfRangeException(nameof(fd), "File descriptor is not open for writing or does not reference a shared memory object");
                    case PosixErrorCode.EFBIG:
                        // EFBIG is attributed to length, the only size input.
                        throw new ArgumentOutOfRangeException(nameof(length), "Length exceeds the maximum file size");
                    case PosixErrorCode.EIO:
                        throw new IOException("An I/O error occurred while accessing the file", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.ENOSPC:
                        throw new IOException("The device containing the file has no room for the data", NativeSharedMemoryMethods.Errno);
                    default:
                        throw new IOException($"ftruncate failed with error code {NativeSharedMemoryMethods.Errno}", NativeSharedMemoryMethods.Errno); // Generic I/O error
                }
            }
        }


        /// <summary>
        /// prot and flags are cast straight to int, so their enum values must equal the platform's
        /// PROT_* and MAP_* constants.
        /// </summary>
        public nint SmMap(nint address, ulong length, PosixMemoryProtection prot, PosixMemoryMappings flags, int fd, long offset)
        {
            var ptr = NativeSharedMemoryMethods.mmap(address, length, (int)prot, (int)flags, fd, offset);

            // mmap reports failure as MAP_FAILED, which is (void*)-1, so the result is compared
            // with -1; a zero address is returned as a success.
            if (ptr == -1)
            {
                switch ((PosixErrorCode)NativeSharedMemoryMethods.Errno)
                {
                    case PosixErrorCode.EACCES:
                        throw new UnauthorizedAccessException("Requested access to the memory object is not permitted");
                    case PosixErrorCode.EAGAIN:
                        throw new IOException("The file has been locked or too much memory has been locked", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.EBADF:
                        throw new ArgumentOutOfRangeException(nameof(fd), "Invalid file descriptor");
                    case PosixErrorCode.EEXIST:
                        throw new IOException("The specified memory object already exists", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.EINVAL:
                        throw new ArgumentOutOfRangeException(nameof(length), "Length is 0 or not a multiple of the system page size, or an invalid combination of prot and flags was specified");
                    case PosixErrorCode.ENFILE:
                        throw new IOException("The system limit on the total number of open files has been reached", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.ENODEV:
                        throw new IOException("The underlying file system does not support memory mapping", NativeSharedMemoryMethods.Errno);
                    // ENOMEM becomes OutOfMemoryException rather than IOException, so a catch for
                    // IOException will not see it.
                    case PosixErrorCode.ENOMEM:
                        throw new OutOfMemoryException("There is insufficient memory to map the file or the process's maximum number of mappings would have been exceeded");
                    default:
                        throw new IOException($"mmap failed with error code {NativeSharedMemoryMethods.Errno}", NativeSharedMemoryMethods.Errno); // Generic I/O error
                }
            }
            // This is the start of the mapping; SmUnmap needs it together with the same length.
            return ptr;
        }


        /// <summary>
        /// Returns a non-negative descriptor owned by the caller, who releases it with SmClose.
        /// </summary>
        public int SmOpen(string name, PosixOpenFlags openFlags, PosixFilePermissions mode)
        {
            // POSIX uses mode only when O_CREAT actually creates the object; opening an existing
            // object ignores it.
            var fd = NativeSharedMemoryMethods.shm_open(name, (int)openFlags, (uint)mode);

            if (fd == -1)
            {
                switch ((PosixErrorCode)NativeSharedMemoryMethods.Errno)
                {
                    case PosixErrorCode.EACCES:
                        throw new UnauthorizedAccessException($"Access denied to shared memory object '{name}'");
                    case PosixErrorCode.EEXIST:
                        throw new IOException($"Shared memory object '{name}' already exists and both O_CREAT and O_EXCL were specified", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.EINVAL:
                        throw new ArgumentOutOfRangeException(nameof(name), $"Invalid name or name too long for shared memory object ('{name}')");
                    case PosixErrorCode.EMFILE:
                        throw new IOException("The process has reached its limit for open file descriptors", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.ENAMETOOLONG:
                        throw new ArgumentOutOfRangeException(nameof(name), $"The length of the name exceeds the system limit for shared memory object names ('{name}')");
                    case PosixErrorCode.ENFILE:
                        throw new IOException("The system limit on the total number of open files has been reached", NativeSharedMemoryMethods.Errno);
                    case PosixErrorCode.ENOENT:
                        // ENOENT becomes FileNotFoundException, which lets callers detect a
                        // missing object without O_CREAT.
                        throw new FileNotFoundException($"Attempt to open shared memory object '{name}' and O_CREAT is not specified");
                    default:
                        throw new IOException($"shm_open failed with error code {NativeSharedMemoryMethods.Errno}", NativeSharedMemoryMethods.Errno);
                }
            }

            return fd;
        }


        /// <summary>
        /// Removes only the name; under POSIX, existing mappings and open descriptors stay valid
        /// until they are unmapped and closed.
        /// </summary>
        public void SmUnlink(string name)
        {
            if (NativeSharedMemoryMethods.shm_unlink(name) == -1)
            {
                switch ((PosixErrorCode)NativeSharedMemoryMethods.Errno)
                {
                    case PosixErrorCode.EINVAL:
                        throw new ArgumentOutOfRangeException(nameof(name), "Invalid name");
                    case PosixErrorCode.ENOENT:
                        // A second unlink of the same name fails here, because the name is already
                        // gone.
                        throw new FileNotFoundException($"Shared memory object '{name}' does not exist");
                    case PosixErrorCode.EACCES:
                        throw new UnauthorizedAccessException($"Permission denied to unlink shared memory object '{name}'");
                    default:
                        throw new IOException($"shm_unlink failed with error code {NativeSharedMemoryMethods.Errno}", NativeSharedMemoryMethods.Errno);
                }
            }
        }


        public void SmUnmap(nint address, ulong length)
        {
            if (NativeSharedMemoryMethods.munmap(address, length) == -1)
            {
                // This switch compares the raw int with the cast constant, unlike the other
                // methods' enum switch; the outcome is the same.
                switch (NativeSharedMemoryMethods.Errno)
                {
                    case (int)PosixErrorCode.EINVAL:
                        throw new ArgumentOutOfRangeException(nameof(address), "The address is not a multiple of the system page size or the length is 0");
                    default:
                        throw new IOException($"munmap failed with error code {NativeSharedMemoryMethods.Errno}", NativeSharedMemoryMethods.Errno);
                }
            }
        }
    }
}
