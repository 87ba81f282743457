using System;
using System.IO.Abstractions;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Native.Posix
{
    /// <summary>
    /// Arguments for the 'mmap' or 'mmap2' native call on Posix-family operating systems describing the type of mapping to perform.
    /// </summary>
    [Flags]
    internal enum PosixMemoryMappings
    {
        /// <summary>
        /// Zero is the identity for OR, so testing HasFlag(MAP_NONE) is always true.
        /// </summary>
        MAP_NONE = 0, // backing file is used (such as with files), or ignored (such as with devices)
        /// <summary>
        /// Exactly one of MAP_SHARED or MAP_PRIVATE must be set; their values 1 and 2 do not
        /// combine into a valid mapping type.
        /// </summary>
        MAP_SHARED = 1, // share the transformations in the region so those sharing the mapping can see changes and the file (if any) is updated
        MAP_PRIVATE = 2, // changes are not shared because changes are private; if file is backing, changes to it are not reflected
        MAP_FIXED = 16, // interpret address exactly and force it to that one address and overwriting any existing mappings there
        MAP_FIXED_NOREPLACE = 1048576, // same as MAP_FIXED but won't replace existing mappings (NOW THE PREFERRED OPTION TO MAP_FIXED)

        /// <summary>
        /// Numbers match the Linux headers; other Posix systems may use different bits, so these
        /// are passed to the native call unchanged only on a matching platform.
        /// </summary>
        MAP_ANONYMOUS = 32, // can be used with fd of -1
        MAP_POPULATE = 32768, // populate (an prefault) any page tables for mapping
        MAP_NORESERVE = 16384, // do not reserve swap space for the mapping
        MAP_LOCKED = 8192, // lock the pages of the mapping and don't page them out
        /// <summary>
        /// These values are passed unchanged to the native call, so the platform being called must
        /// use these exact bit numbers.
        /// </summary>
        MAP_NOCORE = 131072, // do not include this mapping in core dumps

        MAP_HUGETLB = 262144, // use large pages
    }
}
