/*
 * Adds static members to Unsafe that treat a fixed-size buffer struct as a run of TElement values.
 * One returns a reference to the element at an index. The other returns a read-only span over the
 * first length elements. Both reinterpret a reference to the buffer as a reference to its first
 * element.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Utility {
    internal static class FixedBufferExtensions {

        /// <summary>
        ///  These are to "circumvent" RuntimeFeature.IsDynamicCodeSupported by Microsoft.Toolkit.HighPerformance.Extensions.FixedBufferExtensions class.
        ///  Plase check https://github.com/CommunityToolkit/dotnet/pull/735 for the details.
        /// </summary>
        extension(Unsafe)
        {
            // Example: with 4-byte elements, index 2 points 8 bytes past the start of buffer. The
            // index is not range-checked, so callers must keep it below the element count.
            internal static ref TElement InlineArrayElementRef<TBuffer, TElement>(ref TBuffer buffer, int index) {
                return ref Unsafe.Add<TElement>(
                      ref Unsafe.As<TBuffer, TElement>(ref buffer),
                      elementOffset: index);
            }

            // AsRef turns the in reference into a ref so that As can take it. The returned span is
            // read-only, and length is not checked against the buffer size.
            internal static ReadOnlySpan<TElement> InlineArrayAsReadOnlySpan<TBuffer, TElement>(in TBuffer buffer, int length)
                        => MemoryMarshal.CreateReadOnlySpan<TElement>(
                          reference: in Unsafe.As<TBuffer, TElement>(ref (Unsafe.AsRef(in buffer))),
                          length: length);
            }
        }
}
