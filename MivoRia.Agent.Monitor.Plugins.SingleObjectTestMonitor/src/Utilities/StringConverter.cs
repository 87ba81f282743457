/*
 * Formats a byte array as lowercase hexadecimal text, two characters per byte, and rejects null or
 * empty input.
 */
using System;
using System.Globalization;
using System.Text;
using MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Utilities
{
    internal class StringConverter : IStringConverter
    {
        #region IStringConverter
        public string ConvertByteArrayToHexString(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (data.Length == 0)
            {
                throw new ArgumentException("The 'StringUtility.ConvertByteArrayToHexString' method does not accept a zero-length byte-array.");
            }

            var sb = new StringBuilder(data.Length * 2);
            var length = data.Length;
            for (var i = 0; i < length; i++)
            {
                // "x2" pads each byte to two lowercase digits, so the bytes 0x0A and 0xFF give
                // "0aff".
                sb.Append(data[i].ToString("x2", CultureInfo.InvariantCulture)); //IFormatProvider
            }

            return sb.ToString();
        }
        #endregion
    }
}
