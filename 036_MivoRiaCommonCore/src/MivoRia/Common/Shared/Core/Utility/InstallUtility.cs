/*
 * Declares combinable ACL flags and an interface for objects that convert to and from byte arrays,
 * with salt, access control and lifetime.
 */
using System;

using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Shared.Core.Utility
{
    [Flags]
    public enum ACL
    {
        None = 0x00,
        Debug = 0x01,
        TestMode = 0x02
    }
    public interface ICanConvToFromByteArray
    {
        Byte[] ToByteArray();
        void FromByteArray(Byte[] arr);

        Byte[] Salt { get; set; }
        ACL AccessControl { get; set; }
        Int32 Lifetime { get; set; }
    }
}
