/*
 * Decodes an encoded data buffer into text using the encoding named by its web name. It returns
 * null instead of throwing when there is no data, the data is empty or decoding fails.
 */
using System;
using System.Linq;
using MivoRia.Agent.Foundation.Mapping.Interfaces;
using MivoRia.Agent.Monitor.Domain.DataTypes;

namespace MivoRia.Agent.Services.ResultsProcessing.Library.Mappers.Results
{
    internal class EncodedDataBufferTextConverter : IValueConverter<EncodedDataBuffer, string>
    {
        public string? Convert(EncodedDataBuffer? source)
        {
            // The != true test treats both a null buffer and HasData being false as no data.
            if (source?.HasData != true)
                return null;

            try
            {
                var data = source.Data.ToArray();
                if (data.Length == 0)
                    return null;

                // An unknown encoding name makes GetEncoding throw, and the catch below turns that
                // into null.
                var encoding = System.Text.Encoding.GetEncoding(source.EncodingWebName);
                return encoding.GetString(data);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
