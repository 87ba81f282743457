using System;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    [Flags]
    public enum AvailableRegexFlag
    {
        /// <summary>
        /// None (0) sets no bit, not even Contains. Bits combine, e.g. CaseInsensitive | StartsWith
        /// is 0x0A.
        /// </summary>
        None = 0,
        ExactMatch     = 0x00000001, // match exactly once, if not ignore this entry
        CaseInsensitive= 0x00000002, // case insensitive
        Contains       = 0x00000004, // contains {x} somewhere (default)
        StartsWith     = 0x00000008, // starts with {x}
        EndsWith       = 0x00000010, // ends with {x}
    }
}
