/*
 * Converts primitive values to and from byte arrays through BitConverter, and turns boxed objects
 * into double, long or byte when the runtime type allows it. Because BitConverter uses the
 * machine's byte order, bytes written on one architecture read back correctly only on one with the
 * same endianness. Strings are written as two bytes per UTF-16 code unit by reusing the char
 * overload, and read back two bytes at a time from an offset. Each TryConvert method returns a
 * bool for success and also sets the out value.
 */
using System;
using System.Text;

namespace MivoRia.Common.Core.Utility
{
    public static class ConversionUtility
    {
        /// <summary>
        /// Each overload returns as many bytes as the type's size: a bool gives one byte, a char or
        /// short two, and an int or float four.
        /// </summary>
        public static byte[] GetBytes(bool value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(char value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(double value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(float value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(short value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(ushort value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(uint value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(ulong value)
        {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(string str)
        {
            // Unicode is 2 bytes per char in C#
            byte[] bytes = new byte[(str.Length) * 2];
            // startIdx is the write offset into the output, and each char moves it two bytes
            // along. For "ab", bytes 0-1 hold 'a' and bytes 2-3 hold 'b', so the result is 4 bytes
            // long. A null string throws when its Length is read.
            int startIdx = 0;
            foreach (char c in str)
            {
                byte[] temp = ConversionUtility.GetBytes(c);
                Array.Copy(temp, 0, bytes, startIdx, temp.Length);
                startIdx += temp.Length;
            }

            return bytes;
        }

        /// <summary>
        /// Reads two bytes starting at startIdx, in the same byte order GetBytes(char) wrote them.
        /// </summary>
        public static char ToChar(byte[] bytes, int startIdx)
        {
            return BitConverter.ToChar(bytes, startIdx);
        }

        public static double ToDouble(byte[] bytes, int startIdx)
        {
            return BitConverter.ToDouble(bytes, startIdx);
        }

        public static float ToFloat(byte[] bytes, int startIdx)
        {
            return BitConverter.ToSingle(bytes, startIdx);
        }

        public static int ToInt(byte[] bytes, int startIdx)
        {
            return BitConverter.ToInt32(bytes, startIdx);
        }

        public static long ToLong(byte[] bytes, int startIdx)
        {
            return BitConverter.ToInt64(bytes, startIdx);
        }

        public static short ToShort(byte[] bytes, int startIdx)
        {
            return BitConverter.ToInt16(bytes, startIdx);
        }

        /// <summary>
        /// length counts bytes, not characters. The loop stops when length runs out or when it
        /// reaches the end of the array, whichever comes first. With a 10-byte array, startIdx 2
        /// and length 4, chars are read at offsets 2 and 4, so two characters are returned. An odd
        /// length such as 3 still reads a second char, because 1 byte of length is left after the
        /// first.
        /// </summary>
        public static string ToString(byte[] bytes, int startIdx, int length)
        {
            // The initial capacity is length / 2 because every character uses two bytes.
            StringBuilder sb = new StringBuilder(length / 2);
            for (int cIdx = startIdx; cIdx < bytes.Length && length > 0; cIdx += sizeof(char), length -= sizeof(char))
            {
                char c = ConversionUtility.ToChar(bytes, cIdx);
                sb.Append(c);
            }

            return sb.ToString();
        }

        public static uint ToUInt(byte[] bytes, int startIdx)
        {
            return BitConverter.ToUInt32(bytes, startIdx);
        }

        public static ulong ToULong(byte[] bytes, int startIdx)
        {
            return BitConverter.ToUInt64(bytes, startIdx);
        }

        public static ushort ToUShort(byte[] bytes, int startIdx)
        {
            return BitConverter.ToUInt16(bytes, startIdx);
        }

        public static bool TryConvertToDouble(object data, out double value)
        {
            // Passes the call straight through, so its results are exactly those of
            // TryConvertObjectToDouble.
            return TryConvertObjectToDouble(data, out value);
        }

        public static bool TryConvertObjectToDouble(object data, out double value)
        {
            bool result = true;
            // Every numeric branch widens to double without a check. long and ulong values larger
            // than 2^53 can be rounded to the nearest double that can be represented.
            if (data is double)
            {
                double d = (double)data;
                value = d;
            }
            else if (data is float)
            {
                float f = (float)data;
                value = f;
            }
            else if (data is int)
            {
                int i = (int)data;
                value = (double)i;
            }
            else if (data is long)
            {
                long l = (long)data;
                value = (double)l;
            }
            else if (data is uint)
            {
                uint ui = (uint)data;
                value = ui;
            }
            else if (data is byte)
            {
                byte by = (byte)data;
                value = by;
            }
            else if (data is short)
            {
                short sh = (short)data;
                value = sh;
            }
            else if (data is ushort)
            {
                ushort ushrt = (ushort)data;
                value = ushrt;
            }
            else if (data is sbyte)
            {
                sbyte sb = (sbyte)data;
                value = sb;
            }
            else if (data is ulong)
            {
                ulong ul = (ulong)data;
                value = ul;
            }
            else if (data is string)
            {
                string str = (string)data;
                // The double.TryParse overload without a format provider uses the current culture,
                // so the decimal separator it accepts depends on that culture. When parsing fails
                // it sets value to 0.
                result = double.TryParse(str, out value);
            }
            else
            {
                // null, bool, char, decimal and any other type not tested above land here.
                result = false;
                value = 0;
            }

            return result;
        }

        public static bool TryConvertObjectToLong(object data, out long value)
        {
            bool result = true;
            // No float or double branch exists, so a boxed 1.5 is rejected. The string "1.5" also
            // fails, because long.TryParse accepts only whole numbers.
            if (data is int)
            {
                int i = (int)data;
                value = (long)i;
            }
            else if (data is long)
            {
                long l = (long)data;
                value = l;
            }
            else if (data is uint)
            {
                uint ui = (uint)data;
                value = ui;
            }
            else if (data is ulong)
            {
                ulong ul = (ulong)data;
                // A cast of a ulong above long.MaxValue would wrap around to a negative number, so
                // such values are rejected instead. For example, 2^63 gives false with value 0.
                if (ul <= long.MaxValue)
                {
                    value = (long)ul;
                }
                else
                {
                    result = false;
                    value = 0;
                }
            }
            else if (data is byte)
            {
                byte by = (byte)data;
                value = by;
            }
            else if (data is short)
            {
                short sh = (short)data;
                value = sh;
            }
            else if (data is ushort)
            {
                ushort ushrt = (ushort)data;
                value = ushrt;
            }
            else if (data is sbyte)
            {
                sbyte sb = (sbyte)data;
                value = sb;
            }
            else if (data is string)
            {
                string str = (string)data;
                result = long.TryParse(str, out value);
            }
            else
            {
                result = false;
                value = 0;
            }

            return result;
        }

        public static bool TryConvertObjectToByte(object data, out byte value)
        {
            // Accepts any input TryConvertObjectToLong accepts, then checks the range 0 to 255.
            // The int 200 gives true with 200. The string "256" parses to 256, so the range check
            // fails and the result is false. value is assigned by the cast whether or not the
            // check passed.
            bool result = TryConvertObjectToLong(data, out long temp) && temp >= byte.MinValue && temp <= byte.MaxValue;
            value = (byte)temp;
            return result;
        }
    }
}
