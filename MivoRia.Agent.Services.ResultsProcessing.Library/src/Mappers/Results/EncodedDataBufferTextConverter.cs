using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.DataTypes;
using System;
using System.Linq;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results
{
    /// <summary>
    /// Converts encoded text buffers from test/monitor data into nullable text values.
    /// </summary>
    internal class EncodedDataBufferTextConverter : IValueConverter<EncodedDataBuffer, string?>
    {
        /// <summary>
        /// Decodes the encoded data buffer using the declared content encoding.
        /// </summary>
        /// <param name="source">The encoded buffer to decode.</param>
        public string? Convert(EncodedDataBuffer? source)
        {
            // A null source or a buffer without data yields null, not an empty string.
            if (source?.HasData != true) return null;

            try
            {
                byte[] bytes = source.Data.ToArray();
                // An empty payload also yields null.
                if (bytes.Length == 0) return null;

                // An encoding name unknown to the runtime throws here.
                var encoding = System.Text.Encoding.GetEncoding(source.EncodingWebName);
                return encoding.GetString(bytes);
            }
            catch (Exception)
            {
                // Any decode failure returns null, the same as no data.
                return null;
            }
        }
    }
}
