/*
 * Validates one mini HAR entry: a three-bit Flags value, two 16-bit lookup indexes, and length
 * caps on its post data, request headers and URL. Checking stops at the first failure.
 */
using System;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Hawk.Validators
{
    /// <summary>
    /// Class to validate Mini HAR entry entities.
    /// </summary>
    internal class MiniHarEntryValidator : IValidator<IMiniHarEntry>
    {
        #region - Public Methods -


        public void Validate(IMiniHarEntry value)
        {
            // Flags is read as an integer, so 0 to 7 pass, which accepts any mix of the three
            // lowest bits, and 8 throws.
            if ((int)value.Flags != default(int) && (int)value.Flags < 0)
            {
                throw new ArgumentOutOfRangeException("Flags < 0");
            }
            if ((int)value.Flags > 7)
            {
                throw new ArgumentOutOfRangeException("Flags > 7");
            }
            if (value.IndexLookupHost != default(short) && value.IndexLookupHost < short.MinValue)
            {
                throw new ArgumentOutOfRangeException("IndexLookupHost < short.min");
            }
            if (value.IndexLookupHost > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("IndexLookupHost > short.max");
            }
            if (value.IndexLookupRequestHeaders != default(short) && value.IndexLookupRequestHeaders < short.MinValue)
            {
                throw new ArgumentOutOfRangeException("IndexLookupRequestHeaders < short.min");
            }
            if (value.IndexLookupRequestHeaders > short.MaxValue)
            {
                throw new ArgumentOutOfRangeException("IndexLookupRequestHeaders > short.max");
            }
            // Post data may hold up to 65535 characters and 65536 throw. Null passes for this
            // check and the two text checks below.
            if ((value.PostData ?? null)?.Length > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("PostData > ushort.max");
            }
            // Request headers are capped at 4096 characters and the URL, checked next, at 1024. An
            // entry with both too long reports RequestHeaders.
            if ((value.RequestHeaders ?? null)?.Length > 4096)
            {
                throw new ArgumentOutOfRangeException("RequestHeaders > 4096");
            }
            if ((value.Url ?? null)?.Length > 1024)
            {
                throw new ArgumentOutOfRangeException("Url > 1024");
            }
        }


        #endregion
    }

}
