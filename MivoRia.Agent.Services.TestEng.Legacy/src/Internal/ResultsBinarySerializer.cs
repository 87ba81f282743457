using System;

using MivoRia.Agent.Foundation.Serialization.Interfaces;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Common.Core.IO;	//byte array to object extension method

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    /// <summary>
    /// Serializes Results objects to and from byte arrays
    /// </summary>
    internal sealed class ResultsBinarySerializer : IBinarySerializer<Results>
    {
        /// <summary>
        /// Converts a Results object to a byte array
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public byte[] Serialize(Results input)
        {
            // Null is rejected here, before the byte-array conversion runs.
            ArgumentNullException.ThrowIfNull(input, nameof(input));
            return input.ConvertToByteArray();
        }

        public Results Deserialize(byte[] output)
        {
            ArgumentNullException.ThrowIfNull(output, nameof(output));
            // This must read what ConvertToByteArray wrote, so both directions have to keep using
            // the same extension pair.
            return BinaryFileUtility.ConvertFromByteArray<Results>(output);
        }
    }
}
