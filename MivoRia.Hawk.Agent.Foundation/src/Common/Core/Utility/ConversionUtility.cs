/*
 * Converts primitive values and strings to and from byte arrays through BitConverter, so byte
 * order follows the machine's endianness. Strings are stored as raw two-byte UTF-16 code units
 * with no length prefix or terminator, and ToString reads them back by byte count.
 */
using System;
using System.Text;

namespace MivoRia.Common.Core.Utility {
    public static class ConversionUtility {
        public static byte[] GetBytes(bool value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(char value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(double value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(float value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(short value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(int value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(long value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(ushort value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(uint value) {
            return BitConverter.GetBytes(value);
        }

        public static byte[] GetBytes(ulong value) {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// Each char is written as two bytes in order; on a little-endian machine "AB" gives 41 00
        /// 42 00, four bytes in all. A null str throws NullReferenceException at str.Length, and
        /// surrogate pairs are copied unit by unit.
        /// </summary>
        public static byte[] GetBytes(string str) {
            byte[] ret = new byte[str.Length * 2];
            int at = 0;
            foreach (char ch in str) {
                byte[] bytes = ConversionUtility.GetBytes(ch);
                Array.Copy(bytes, 0, ret, at, bytes.Length);
                at += bytes.Length;
            }
            return ret;
        }

        /// <summary>
        /// Each reader takes as many bytes as its type needs, starting at startIdx, and throws if
        /// fewer than that remain.
        /// </summary>
        public static char ToChar(byte[] bytes, int startIdx) {
            return BitConverter.ToChar(bytes, startIdx);
        }

        public static double ToDouble(byte[] bytes, int startIdx) {
            return BitConverter.ToDouble(bytes, startIdx);
        }

        public static float ToFloat(byte[] bytes, int startIdx) {
            return BitConverter.ToSingle(bytes, startIdx);
        }

        public static int ToInt(byte[] bytes, int startIdx) {
            return BitConverter.ToInt32(bytes, startIdx);
        }

        public static long ToLong(byte[] bytes, int startIdx) {
            return BitConverter.ToInt64(bytes, startIdx);
        }

        public static short ToShort(byte[] bytes, int startIdx) {
            return BitConverter.ToInt16(bytes, startIdx);
        }

        /// <summary>
        /// length counts bytes, not chars, and the loop stops at the array end or when length is
        /// used up; an odd length rounds up, so length 5 from index 0 reads three chars (bytes 0 to
        /// 5). A char that starts on the last byte of the array makes ToChar throw.
        /// </summary>
        public static string ToString(byte[] bytes, int startIdx, int length) {
            StringBuilder sb = new StringBuilder(length / 2);
            for (int i = startIdx; i < bytes.Length && length > 0; i += 2, length -= 2) {
                char ch = ConversionUtility.ToChar(bytes, i);
                sb.Append(ch);
            }
            return sb.ToString();
        }

        public static uint ToUInt(byte[] bytes, int startIdx) {
            return BitConverter.ToUInt32(bytes, startIdx);
        }

        public static ulong ToULong(byte[] bytes, int startIdx) {
            return BitConverter.ToUInt64(bytes, startIdx);
        }

        public static ushort ToUShort(byte[] bytes, int startIdx) {
            return BitConverter.ToUInt16(bytes, startIdx);
        }
    }
}
