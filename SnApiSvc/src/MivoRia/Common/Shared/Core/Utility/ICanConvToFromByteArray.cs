/*
 * ACL bit flags combine, so Debug | TestMode is 3; the interface describes objects converted to
 * and from byte arrays that carry a salt, such flags and a lifetime.
 */
using System;

namespace MivoRia.Common.Shared.Core.Utility
{
    [Flags]
    public enum ACL
    {
        None = 0,
        Debug = (1 << 0),
        TestMode = (1 << 1),
    }

    public interface ICanConvToFromByteArray
    {
        byte[] ToByteArray();
        void FromByteArray(byte[] arr);

        Byte[] Salt { get; set; }
        ACL AccessControl { get; set; }
        Int32 Lifetime { get; set; }
    };
}
