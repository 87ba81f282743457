/*
 * Declares wrappers for POSIX shared memory work: opening and unlinking named objects, sizing them
 * by descriptor, mapping and unmapping them at native addresses, and closing descriptors.
 */
using MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Linux
{
  internal interface ISharedMemoryApi
  {
    int SmOpen( string name, PosixOpenFlags openFlags, PosixFilePermissions mode = 0 );

    void SmClose( int fd );

    void SmFTruncate( int fd, long length );

    nint SmMap( nint address, ulong length, PosixMemoryProtection prot, PosixMemoryMappings flags, int fd, long offset );

    void SmUnmap( nint address, ulong length );

    void SmUnlink( string name );
  }
}
