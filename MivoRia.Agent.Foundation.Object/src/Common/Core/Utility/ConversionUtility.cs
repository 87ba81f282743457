using System;
using System.Text;

namespace MivoRia.Common.Core.Utility
{
    /// <summary>
    /// Utility class for conversion between and interactions with byte arrays.
    /// </summary>
    public static class ConversionUtility
    {
        /// <summary>
        /// Gets a byte array from the corresponding boolean value.
        /// </summary>
        public static byte[] GetBytes(bool value)
        {
            // BitConverter writes in machine byte order, so these arrays only round-trip on hosts
            // with the same endianness.
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding character value.
        /// </summary>
        public static byte[] GetBytes(char value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding double value.
        /// </summary>
        public static byte[] GetBytes(double value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding float value.
        /// </summary>
        public static byte[] GetBytes(float value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding short value.
        /// </summary>
        public static byte[] GetBytes(short value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding int value.
        /// </summary>
        public static byte[] GetBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding long value.
        /// </summary>
        public static byte[] GetBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding unsigned short value.
        /// </summary>
        public static byte[] GetBytes(ushort value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding unsigned int value.
        /// </summary>
        public static byte[] GetBytes(uint value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding unsigned long value.
        /// </summary>
        public static byte[] GetBytes(ulong value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Gets a byte array from the corresponding string value.
        /// </summary>
        public static byte[] GetBytes(string str)
        {
            // NOTE: Unicode issue here, requires two bytes per character.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            // Each char takes two bytes, so "ab" yields four bytes and i advances 0, 2, 4.
            int i = 0;
            // Surrogate pairs are copied as two separate chars, so no character is merged or
            // dropped.
            foreach (var c in str)
            {
                var byteVal = GetBytes(c);
                Array.Copy(byteVal, 0, bytes, i, byteVal.Length);
                i += byteVal.Length;
            }
            return bytes;
        }

        /// <summary>
        /// Transform a byte array into a character value, given a start offset (in terms of bytes).
        /// </summary>
        public static char ToChar(byte[] bytes, int startIdx)
        {
            return BitConverter.ToChar(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into a double value, given a start offset (in terms of bytes).
        /// </summary>
        public static double ToDouble(byte[] bytes, int startIdx)
        {
            return BitConverter.ToDouble(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into a float value, given a start offset (in terms of bytes).
        /// </summary>
        public static float ToFloat(byte[] bytes, int startIdx)
        {
            return BitConverter.ToSingle(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into an integer value, given a start offset (in terms of bytes).
        /// </summary>
        public static int ToInt(byte[] bytes, int startIdx)
        {
            return BitConverter.ToInt32(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into a long value, given a start offset (in terms of bytes).
        /// </summary>
        public static long ToLong(byte[] bytes, int startIdx)
        {
            return BitConverter.ToInt64(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into a short value, given a start offset (in terms of bytes).
        /// </summary>
        public static short ToShort(byte[] bytes, int startIdx)
        {
            return BitConverter.ToInt16(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into a string, given a start offset and length (in terms of bytes).
        /// </summary>
        public static string ToString(byte[] bytes, int startIdx, int length)
        {
            // Length is in bytes, so half of it is the expected char count, e.g. 10 bytes give 5
            // chars.
            StringBuilder sb = new StringBuilder(length / 2);
            // The loop stops at the end of the array even if length asks for more, so a long
            // length gives a short string rather than reading past the end.
            for (var idx = startIdx; idx < bytes.Length && length > 0; idx += sizeof(char), length -= sizeof(char))
            {
                // An odd trailing byte makes ToChar throw, since it needs two bytes from idx.
                char c = ToChar(bytes, idx);
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Transform a byte array into an unsigned int value, given a start offset (in terms of bytes).
        /// </summary>
        public static uint ToUInt(byte[] bytes, int startIdx)
        {
            return BitConverter.ToUInt32(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into an unsigned long value, given a start offset (in terms of bytes).
        /// </summary>
        public static ulong ToULong(byte[] bytes, int startIdx)
        {
            return BitConverter.ToUInt64(bytes, startIdx);
        }

        /// <summary>
        /// Transform a byte array into an unsigned short value, given a start offset (in terms of bytes).
        /// </summary>
        public static ushort ToUShort(byte[] bytes, int startIdx)
        {
            return BitConverter.ToUInt16(bytes, startIdx);
        }

        /// <summary>
        /// Alias kept for callers; behaviour is identical to TryConvertObjectToDouble.
        /// </summary>
        public static bool TryConvertToDouble(object data, out double value)
        {
            return TryConvertObjectToDouble(data, out value);
        }

        /// <summary>
        /// Accepts boxed numeric primitives and numeric strings; null and any other type return
        /// false with value 0.
        /// </summary>
        public static bool TryConvertObjectToDouble(object data, out double value)
        {
            var result = true;
            if (data is double) value = (double)data;
            else if (data is float) value = (float)data;
            else if (data is int) value = (int)data;
            else if (data is long) value = (long)data;
            else if (data is uint) value = (uint)data;
            else if (data is byte @byte) value = @byte;
            else if (data is short sh) value = sh;
            else if (data is ushort ush) value = ush;
            else if (data is sbyte @sbyte) value = @sbyte;
            else if (data is ulong ulg) value = ulg;
            else if (data is string @string) result = double.TryParse(@string, out value);
            else
            {
                result = false;
                value = 0f;
            }

            return result;
        }

        public static bool TryConvertObjectToLong(object data, out long value)
        {
            var result = true;
            // A ulong above long.MaxValue matches no branch and falls through to false rather than
            // wrapping negative.
            if (data is int i) value = i;
            else if (data is long l) value = l;
            else if (data is uint ui) value = ui;
            else if (data is ulong ul && ul <= long.MaxValue) value = (long)ul;
            else if (data is byte @byte) value = @byte;
            else if (data is short sh) value = sh;
            else if (data is ushort ush) value = ush;
            else if (data is sbyte @sbyte) value = @sbyte;
            else if (data is string @string) result = long.TryParse(@string, out value);
            else
            {
                result = false;
                value = 0;
            }

            return result;
        }

        /// <summary>
        /// Succeeds only for values in 0 to 255; on failure value still holds the truncated low
        /// byte, so check the result first.
        /// </summary>
        public static bool TryConvertObjectToByte(object data, out byte value)
        {
            // Short-circuiting leaves longValue at 0 when conversion fails, which makes the cast
            // below well defined.
            var result = TryConvertObjectToLong(data, out var longValue) && longValue is >= 0 and <= byte.MaxValue;
            value = (byte)longValue;
            return result;
        }
    }
}
