using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace MivoRia.Common.Core.IO
{
    /// <summary>
    /// Object to help with simple json translations.
    /// The actual type it is, is considered to be an implementation detail.
    /// To get at the value, just call <see cref="Value"/>
    /// For setting it, set <see cref="Value"/> manually.
    /// </summary>
    /// <seealso cref="MivoRia.Common.Core.BaseVersionedData" />
    /// <seealso cref="System.IEquatable{MivoRia.Common.Core.IO.JsonObject}" />
    /// <remarks>
    /// <see cref="Value"/> does not just make an object out of an object.
    /// It takes objects such as <see cref="Dictionary{string, JsonObject}"/> and
    /// translates each inner value to a <seealso cref="JsonObject"/> when setting,
    /// but allows you to get the underlying <seealso cref="Dictionary{string, JsonObject}"/>.
    /// You do not need to wrap the values before setting them.
    /// </remarks>
    public partial class JsonObject : BaseVersionedData, IEquatable<JsonObject>, IRandomize
    {
        #region MessagePack

        private static void WriteMessagePackMap(BinaryWriter w, IDictionary<string, JsonObject> map, int count)
        {
            int index = 0;
            foreach (KeyValuePair<string, JsonObject> kvp in map)
            {
                JsonObject temp = new JsonObject(kvp.Key);
                temp.WriteMessagePack(w);
                kvp.Value.WriteMessagePack(w);
                if (++index >= count)
                {
                    break;
                }
            }
        }
        private static void WriteMessagePackMap(BinaryWriter w, IDictionary<byte, JsonObject> map, int count)
        {
            int index = 0;
            foreach (KeyValuePair<byte, JsonObject> kvp in map)
            {
                byte r = kvp.Key;
                if (r <= 127)
                {
                    WriteMessagePackFixIntPositive(w, r);
                }
                else
                {
                    WriteMessagePackUInt8(w, r);
                }
                kvp.Value.WriteMessagePack(w);
                if (++index >= count)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, short n)
        {
            byte[] buf = GetPreAllocatedBuffer();
            buf[1] = (byte)(n & 0xFF);
            n >>= 8;
            buf[0] = (byte)(n);
            w.Write(buf, 0, 2);
        }
        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, ushort n)
        {
            byte[] buf = GetPreAllocatedBuffer();
            buf[1] = (byte)(n & 0xFF);
            n >>= 8;
            buf[0] = (byte)(n);
            w.Write(buf, 0, 2);
        }
        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, int n)
        {
            byte[] buf = GetPreAllocatedBuffer();
            buf[3] = (byte)(n & 0xFF);
            n >>= 8;
            buf[2] = (byte)(n & 0xFF);
            n >>= 8;
            buf[1] = (byte)(n & 0xFF);
            n >>= 8;
            buf[0] = (byte)(n);
            w.Write(buf, 0, 4);
        }
        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, uint n)
        {
            byte[] buf = GetPreAllocatedBuffer();
            buf[3] = (byte)(n & 0xFF);
            n >>= 8;
            buf[2] = (byte)(n & 0xFF);
            n >>= 8;
            buf[1] = (byte)(n & 0xFF);
            n >>= 8;
            buf[0] = (byte)(n);
            w.Write(buf, 0, 4);
        }
        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, float n)
        {
            byte[] buf = FlipBytes32(BitConverter.GetBytes(n));
            w.Write(buf, 0, 4);
        }
        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, long n)
        {
            byte[] buf = GetPreAllocatedBuffer();
            buf[7] = (byte)(n & 0xFF);
            n >>= 8;
            buf[6] = (byte)(n & 0xFF);
            n >>= 8;
            buf[5] = (byte)(n & 0xFF);
            n >>= 8;
            buf[4] = (byte)(n & 0xFF);
            n >>= 8;
            buf[3] = (byte)(n & 0xFF);
            n >>= 8;
            buf[2] = (byte)(n & 0xFF);
            n >>= 8;
            buf[1] = (byte)(n & 0xFF);
            n >>= 8;
            buf[0] = (byte)(n);
            w.Write(buf, 0, 8);
        }
        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, ulong n)
        {
            byte[] buf = GetPreAllocatedBuffer();
            buf[7] = (byte)(n & 0xFF);
            n >>= 8;
            buf[6] = (byte)(n & 0xFF);
            n >>= 8;
            buf[5] = (byte)(n & 0xFF);
            n >>= 8;
            buf[4] = (byte)(n & 0xFF);
            n >>= 8;
            buf[3] = (byte)(n & 0xFF);
            n >>= 8;
            buf[2] = (byte)(n & 0xFF);
            n >>= 8;
            buf[1] = (byte)(n & 0xFF);
            n >>= 8;
            buf[0] = (byte)(n);
            w.Write(buf, 0, 8);
        }
        /// <summary>
        /// Writes the flip bytes.
        /// </summary>
        /// <param name="w">The w.</param>
        /// <param name="n">The n.</param>
        private static void WriteFlipBytes(BinaryWriter w, double n)
        {
            byte[] buf = FlipBytes64(BitConverter.GetBytes(n));
            w.Write(buf, 0, 8);
        }

        /// <summary>
        /// Reads the messagepack.
        /// </summary>
        /// <param name="r">The r.</param>
        public void ReadMessagePack(BinaryReader r)
        {
            byte code = r.ReadByte();
            if (code <= 127)
            {
                ReadMessagePackFixIntPositive(code);
            }
            else if (code >= 224)
            {
                ReadMessagePackFixIntNegative((sbyte)code);
            }
            else if (code < 192)
            {
                if (code >= 160)
                {
                    ReadMessagePackFixStr(r, code);
                }
                else if (code >= 144)
                {
                    ReadMessagePackFixArray(r, code);
                }
                else
                {
                    ReadMessagePackFixMap(r, code);
                }
            }
            else
            {
                switch (code)
                {
                    case 192:
                        _objectType = ObjectType.Null;
                        _object = null;
                        break;
                    case 193:
                        _objectType = ObjectType.Null;
                        _object = null;
                        break;
                    case 194:
                        _objectType = ObjectType.Boolean;
                        _object = (bool)false;
                        break;
                    case 195:
                        _objectType = ObjectType.Boolean;
                        _object = (bool)true;
                        break;
                    case 196:
                        ReadMessagePackBin8(r);
                        break;
                    case 197:
                        ReadMessagePackBin16(r);
                        break;
                    case 198:
                        ReadMessagePackBin32(r);
                        break;
                    case 199:
                        ReadMessagePackExt8(r);
                        break;
                    case 200:
                        ReadMessagePackExt16(r);
                        break;
                    case 201:
                        ReadMessagePackExt32(r);
                        break;
                    case 202:
                        ReadMessagePackFloat32(r);
                        break;
                    case 203:
                        ReadMessagePackFloat64(r);
                        break;
                    case 204:
                        ReadMessagePackUInt8(r);
                        break;
                    case 205:
                        ReadMessagePackUInt16(r);
                        break;
                    case 206:
                        ReadMessagePackUInt32(r);
                        break;
                    case 207:
                        ReadMessagePackUInt64(r);
                        break;
                    case 208:
                        ReadMessagePackInt8(r);
                        break;
                    case 209:
                        ReadMessagePackInt16(r);
                        break;
                    case 210:
                        ReadMessagePackInt32(r);
                        break;
                    case 211:
                        ReadMessagePackInt64(r);
                        break;
                    case 212:
                        ReadMessagePackFixExt1(r);
                        break;
                    case 213:
                        ReadMessagePackFixExt2(r);
                        break;
                    case 214:
                        ReadMessagePackFixExt4(r);
                        break;
                    case 215:
                        ReadMessagePackFixExt8(r);
                        break;
                    case 216:
                        ReadMessagePackFixExt16(r);
                        break;
                    case 217:
                        ReadMessagePackStr8(r);
                        break;
                    case 218:
                        ReadMessagePackStr16(r);
                        break;
                    case 219:
                        ReadMessagePackStr32(r);
                        break;
                    case 220:
                        ReadMessagePackArray16(r);
                        break;
                    case 221:
                        ReadMessagePackArray32(r);
                        break;
                    case 222:
                        ReadMessagePackMap16(r);
                        break;
                    case 223:
                        ReadMessagePackMap32(r);
                        break;
                }
            }
        }

        public void ReadMessagePackViaDelegate(BinaryReader r)
        {
            _code = r.ReadByte();

            int depth = System.Threading.Interlocked.Increment(ref _readMessagePackDepth);
            try
            {
                if (depth > MaxReadMessagePackDepth)
                {
                    throw new MessagePackException(
                        "MessagePack read recursion depth exceeded " +
                        $"{MaxReadMessagePackDepth} (likely corrupt data with nested maps or arrays).", _code, JsonMessagePackReadStatus.WrongByteCode);
                }

                ArrayReadMessagePackDelegates[_code](r, this);
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref _readMessagePackDepth);
            }
        }

        /// <summary>
        /// Claims that the next byte reflects a boolean, and will read the next byte as a boolean.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Boolean type.</exception>
        public static bool ReadMessagePackBool(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            bool ret = false;
            if (code == 195)
            {
                ret = true;
            }
            else if (code != 194)
            {
                HandleInvalidData("bool", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a boolean (or null), and will read the next bytes as a boolean (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Boolean type and not null.</exception>
        public static bool? ReadMessagePackNullableBool(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            bool? ret = null;
            if (code == 194)
            {
                ret = false;
            }
            else if (code == 195)
            {
                ret = true;
            }
            else if (code != 192)
            {
                HandleInvalidData("bool", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a byte, and will read the next byte as a byte.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Byte type.</exception>
        public static byte ReadMessagePackByte(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (!TryReadMessagePackInt64(r, code, byte.MinValue, byte.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("byte", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (byte)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a byte (or null), and will read the next bytes as a byte (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Byte type and not null.</exception>
        public static byte? ReadMessagePackNullableByte(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessagePackInt64(r, code, byte.MinValue, byte.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("byte", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (byte)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a short, and will read the next byte as a short.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int16 type.</exception>
        public static short ReadMessagePackInt16(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (!TryReadMessagePackInt64(r, code, short.MinValue, short.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("short", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (short)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a short (or null), and will read the next bytes as a short (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int16 type and not null.</exception>
        public static short? ReadMessagePackNullableInt16(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessagePackInt64(r, code, short.MinValue, short.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("short", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (short)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a int, and will read the next byte as a int.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int32 type.</exception>
        public static int ReadMessagePackInt32(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (!TryReadMessagePackInt64(r, code, int.MinValue, int.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("int", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (int)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a int (or null), and will read the next bytes as a int (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int32 type and not null.</exception>
        public static int? ReadMessagePackNullableInt32(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessagePackInt64(r, code, int.MinValue, int.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("int", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (int)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a long, and will read the next byte as a long.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int64 type.</exception>
        public static long ReadMessagePackInt64(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (!TryReadMessagePackInt64(r, code, long.MinValue, long.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("long", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a long (or null), and will read the next bytes as a long (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int64 type and not null.</exception>
        public static long? ReadMessagePackNullableInt64(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessagePackInt64(r, code, long.MinValue, long.MaxValue, out long ret, out bool skipped))
            {
                HandleInvalidData("long", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (long)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects an unsigned long, and will read the next byte as an unsigned long.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a UInt64 type.</exception>
        public static ulong ReadMessagePackUInt64(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (!TryReadMessagePackUInt64(r, code, ulong.MinValue, ulong.MaxValue, out ulong ret, out bool skipped))
            {
                HandleInvalidData("ulong", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next byte reflects an unsigned long (or null), and will read the next bytes as an unsigned long (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a UInt64 type and not null.</exception>
        public static ulong? ReadMessagePackNullableUInt64(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessagePackUInt64(r, code, ulong.MinValue, ulong.MaxValue, out ulong ret, out bool skipped))
            {
                HandleInvalidData("ulong", code, throwExceptionOnWrongType, skipped ? null : r);
            }
            return (ulong)ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a float (or null), and will read the next bytes as a float (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Single type.</exception>
        public static float ReadMessagePackSingle(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (!TryReadMessagePackFloat(r, code, out float ret))
            {
                HandleInvalidData("float", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next byte reflects a float (or null), and will read the next bytes as a float (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Single type and not null.</exception>
        public static float? ReadMessagePackNullableSingle(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessagePackFloat(r, code, out float ret))
            {
                HandleInvalidData("float", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next bytes reflect a double, and will read two bytes as a double.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a double type.</exception>
        public static double ReadMessagePackDouble(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (!TryReadMessagePackDouble(r, code, out double ret))
            {
                HandleInvalidData("double", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next bytes reflect a double (or null), and will read the next bytes as a double (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a double type and not null.</exception>
        public static double? ReadMessagePackNullableDouble(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessagePackDouble(r, code, out double ret))
            {
                HandleInvalidData("double", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next bytes reflect a DateTime, and will read the next bytes as a DateTime.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnInvalidData">if set to <c>true</c> [throw exception on invalid data].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnInvalidData"/> is set to <c>true</c> and the message is not a DateTime type.</exception>
        public static DateTime ReadMessagePackDateTime(BinaryReader r, bool throwExceptionOnInvalidData = true)
        {
            byte code = r.ReadByte();
            return ReadMessagePackDateTimePrivate(r, code, throwExceptionOnInvalidData);
        }
        /// <summary>
        /// Claims that the next bytes reflect a DateTime (or null), and will read the next bytes as a DateTime (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnInvalidData">if set to <c>true</c> [throw exception on invalid data].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnInvalidData"/> is set to <c>true</c> and the message is not a DateTime type and not null.</exception>
        public static DateTime? ReadMessagePackNullableDateTime(BinaryReader r, bool throwExceptionOnInvalidData = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            return ReadMessagePackDateTimePrivate(r, code, throwExceptionOnInvalidData);
        }
        private static DateTime ReadMessagePackDateTimePrivate(BinaryReader r, byte code, bool throwExceptionOnInvalidData = true)
        {
            DateTime ret = new DateTime();
            if (code >= 160 && code < 192)
            {
                if (!TryReadMessagePackString(r, code, out string str))
                {
                    HandleInvalidData("DateTime", code, throwExceptionOnInvalidData, r);
                    return DateTime.MinValue;
                }
                try
                {
                    ret = DateTimeUtility.ConvertStringToDateTimeUtc(str, true);
                }
                catch
                {
                    throw new MessagePackException($"The DateTime value \"{str}\" cannot be parsed.", code, JsonMessagePackReadStatus.InvalidDateTime);
                }
            }
            else
            {
                if (!TryReadMessagePackInt64(r, code, DateTime.MinValue.Ticks, DateTime.MaxValue.Ticks, out long val, out bool skipped))
                {
                    HandleInvalidData("long", code, throwExceptionOnInvalidData, skipped ? null : r);
                }
                else
                {
                    ret = new DateTime(val);
                }
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next bytes reflect a Int64 (or null), and will read the next bytes as a TimeSpan (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns>A TimeSpan.</returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int64 type and not null.</exception>
        public static TimeSpan ReadMessagePackTimeSpan(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            long val = ReadMessagePackInt64(r, throwExceptionOnWrongType);
            return new TimeSpan(val);
        }
        /// <summary>
        /// Claims that the next bytes reflect a Int64 (or null), and will read the next bytes as a TimeSpan (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns>A nullable TimeSpan.</returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a Int64 type and not null.</exception>
        public static TimeSpan? ReadMessagePackNullableTimeSpan(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            long? val = ReadMessagePackNullableInt64(r, throwExceptionOnWrongType);
            if (!val.HasValue)
            {
                return null;
            }
            return new TimeSpan(val.Value);
        }
        /// <summary>
        /// Claims that the next bytes reflect a string (or null), and will read the next bytes as a string (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="maxLength">Length of the maximum.</param>
        /// <param name="allowNull">if set to <c>true</c> [allow null].</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns>
        /// a ValueTuple Boolean, either set to:
        /// the string, and false indicates that null was received and is not allowed:
        /// null and true indicates that the string received exceeds the max length.
        /// null and false inidicates that null was received and null is allowed.
        /// </returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a string type and not null.</exception>
        public static (string, bool) ReadMessagePackString(BinaryReader r, int? maxLength, bool allowNull, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            bool tooLarge = false;
            string ret = null;
            if (code == 192)
            {
                if (allowNull)
                {
                    return (null, false);
                }
                else
                {
                    HandleInvalidData("string", code, throwExceptionOnWrongType, r);
                }
            }
            else if (!TryReadMessagePackString(r, code, maxLength, out ret, out tooLarge))
            {
                HandleInvalidData("string", code, throwExceptionOnWrongType, r);
            }
            return (ret, tooLarge);
        }

        /// <summary>
        /// Claims that the next bytes reflect a string, and will read the next bytes as a string.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">Thrown if the value read was not a string.</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a string type.</exception>
        public static string ReadMessagePackString(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            return ReadMessagePackString(r, null, true, throwExceptionOnWrongType).Item1;
        }
        /// <summary>
        /// Claims that the next bytes reflect binary data (or null), and will read the next bytes as a byte[] (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="maxLength">Length of the maximum.</param>
        /// <param name="allowNull">if set to <c>true</c> [allow null].</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns>
        /// a ValueTuple Boolean, either set to:
        /// the byte[], and false indicates that null was received and is not allowed:
        /// null and true indicates that the string received exceeds the max length.
        /// null and false inidicates that null was received and null is allowed.
        /// </returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a binary type and not null.</exception>
        public static (byte[], bool) ReadMessagePackBinary(BinaryReader r, int? maxLength, bool allowNull, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            bool tooLarge = false;
            byte[] ret = null;
            if (code == 192)
            {
                if (allowNull)
                {
                    return (null, false);
                }
                else
                {
                    HandleInvalidData("binary", code, throwExceptionOnWrongType, r);
                }
            }
            else if (!TryReadMessagePackBinary(r, code, maxLength, out ret, out tooLarge))
            {
                HandleInvalidData("binary", code, throwExceptionOnWrongType, r);
            }
            return (ret, tooLarge);
        }
        /// <summary>
        /// Claims that the next bytes reflect binary data, and will read the next bytes as a byte[].
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a binary type.</exception>
        public static byte[] ReadMessagePackBinary(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            return ReadMessagePackBinary(r, null, true, throwExceptionOnWrongType).Item1;
        }
        /// <summary>
        /// Claims that the next bytes reflect binary data (or null), and will read the next bytes as a array length (or null).
        /// Array elements must be subsequently read.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a array type and not null.</exception>
        public static int? ReadMessagePackArrayLength(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessageArrayLength(r, code, out int ret))
            {
                HandleInvalidData("array", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next bytes reflect binary data (or null), and will read the next bytes as a array length (or null).
        /// Array elements must be subsequently read.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnWrongType">if set to <c>true</c> [throw exception on wrong type].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnWrongType"/> is set to <c>true</c> and the message is not a array type and not null.</exception>
        public static int? ReadMessagePackMapLength(BinaryReader r, bool throwExceptionOnWrongType = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (!TryReadMessageMapLength(r, code, out int ret))
            {
                HandleInvalidData("map", code, throwExceptionOnWrongType, r);
            }
            return ret;
        }
        /// <summary>
        /// Claims that the next bytes reflect an address, and will read the next bytes as an address.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnInvalidData">if set to <c>true</c> [throw exception on invalid data].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnInvalidData"/> is set to <c>true</c> and the message is not a IPAddress type.</exception>
        public static IPAddress ReadMessagePackIPAddress(BinaryReader r, bool throwExceptionOnInvalidData = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (code == 196)
            {
                var (buffer, length) = ReadIPAddressBuffer(code, r);
                if (buffer != null)
                {
                    byte[] buffer2 = new byte[length];
                    Array.Copy(buffer, buffer2, length);
                    return new IPAddress(buffer2);
                }
                else if (throwExceptionOnInvalidData)
                {
                    if (length == 4 || length == 16)
                    {
                        throw new MessagePackException($"Unable to create IP address from byte array.", code, JsonMessagePackReadStatus.InvalidIPAddress);
                    }
                    else
                    {
                        throw new MessagePackException($"The array length does not match a IPv4 or IPv6.", code, JsonMessagePackReadStatus.InvalidIPAddress);
                    }

                }
            }
            else if (code >= 160 && code < 192)
            {
                TryReadMessagePackString(r, code, out string str);
                if (IPAddress.TryParse(str, out IPAddress ret))
                {
                    return ret;
                }
                else if (throwExceptionOnInvalidData)
                {
                    throw new MessagePackException($"Unable to create IP address from string (string=\"{str}\").", code, JsonMessagePackReadStatus.InvalidIPAddress);
                }
            }
            else
            {
                HandleInvalidData("IPAddress", code, throwExceptionOnInvalidData, r);
            }
            return null;
        }
        /// <summary>
        /// Claims that the next bytes reflect an address, and will read the next bytes as an address.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnInvalidData">if set to <c>true</c> [throw exception on invalid data].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnInvalidData"/> is set to <c>true</c> and the message is not a IPAddress type.</exception>
        public static IPAddressStruct ReadMessagePackIPAddressStruct(BinaryReader r, bool throwExceptionOnInvalidData = true)
        {
            byte code = r.ReadByte();
            if (TryReadMessagePackIPAddressStruct(r, code, throwExceptionOnInvalidData, out IPAddressStruct ret))
            {
                return ret;
            }
            return default;
        }
        /// <summary>
        /// Claims that the next bytes reflect an address (or null), and will read the next bytes as an address (or null).
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="throwExceptionOnInvalidData">if set to <c>true</c> [throw exception on invalid data].</param>
        /// <returns></returns>
        /// <exception cref="InvalidOperationException"><paramref name="throwExceptionOnInvalidData"/> is set to <c>true</c> and the message is not a IPAddress type and not null.</exception>
        public static IPAddressStruct? ReadMessagePackNullableIPAddressStruct(BinaryReader r, bool throwExceptionOnInvalidData = true)
        {
            byte code = r.ReadByte();
            if (code == 192)
            {
                return null;
            }
            if (TryReadMessagePackIPAddressStruct(r, code, throwExceptionOnInvalidData, out IPAddressStruct ret))
            {
                return ret;
            }
            return null;
        }
        private static bool TryReadMessagePackIPAddressStruct(BinaryReader r, byte code, bool throwExceptionOnInvalidData, out IPAddressStruct ret)
        {
            if (code == 196)
            {
                var (buffer, length) = ReadIPAddressBuffer(code, r);
                if (buffer != null)
                {
                    ret = new IPAddressStruct(buffer, length == 4 ? true : (length == 16 ? (bool?)false : null));
                    return true;
                }
                else if (throwExceptionOnInvalidData)
                {
                    if (length == 4 || length == 16)
                    {
                        throw new MessagePackException($"Unable to create IP address from byte array.", code, JsonMessagePackReadStatus.InvalidIPAddress);
                    }
                    else
                    {
                        throw new MessagePackException($"The array length does not match a IPv4 or IPv6.", code, JsonMessagePackReadStatus.InvalidIPAddress);
                    }
                }
            }
            else if (code >= 160 && code < 192)
            {
                TryReadMessagePackString(r, code, out string str);
                if (MivoRia.Common.Core.Web.IPAddressStruct.TryParse(str, out ret))
                {
                    return true;
                }
                else if (throwExceptionOnInvalidData)
                {
                    throw new MessagePackException($"Unable to parse IP address from string (string=\"{str}\").", code, JsonMessagePackReadStatus.InvalidIPAddress);
                }
            }
            else
            {
                HandleInvalidData("IPAddress", code, throwExceptionOnInvalidData, r);
            }
            ret = default;
            return false;
        }

        private static (byte[], int) ReadIPAddressBuffer(byte code, BinaryReader r)
        {
            if (code != 196)
            {
                return (null, 0);
            }
            byte len = r.ReadByte();
            if (len == 4 || len == 16)
            {
                byte[] buffer = GetPreAllocatedBuffer();
                if (len != r.ReadCompat(buffer, 0, len))
                {
                    throw new EndOfStreamException();
                }
                return (buffer, len);
            }
            ReadBytesOffStream(r, len);
            return (null, len);
        }

        /// <summary>
        /// Skip next message pack object in the network stream.
        /// </summary>
        /// <param name="r">The r.</param>
        public static void ReadMessagePackSkip(BinaryReader r, byte? lastByteCode = null)
        {
            SkipMessagePackItem(r, lastByteCode, 0);
        }

        private static void SkipMessagePackItem(BinaryReader r, byte? lastByteCode, int depth)
        {
            byte code = lastByteCode ?? r.ReadByte();
            if (depth > MaxReadMessagePackDepth)
            {
                throw new MessagePackException(
                    "MessagePack skip recursion depth exceeded " +
                    $"{MaxReadMessagePackDepth} (likely corrupt data with nested maps or arrays).", code, JsonMessagePackReadStatus.WrongByteCode);
            }
            if (code >= 224 || code <= 127 || code >= 192 && code <= 195)
            {
                return; // fmt: FixInt, nil, false, true
            }

            int? len = null; // skip (or, if len is null, continue to skip)
            if (code >= 160 && code < 192)
            {
                len = code & ~0xa0; // fmt: FixStr
            }
            else
            {
                switch (code)
                {
                    case 0xc4:
                    case 0xc7:
                    case 0xd9:
                        len = r.ReadByte(); break; // str8, bin8, - ext8 is not skipped, but if found subsequent read fails for the type.
                    case 0xc5:
                    case 0xc8:
                    case 0xda:
                        len = ReadFlipBytesUInt16(r); break; // str16, bin16, - ext16 is not skipped, but if found subsequent read fails for the type.
                    case 0xc6:
                    case 0xc9:
                    case 0xdb:
                        len = ReadFlipBytesInt32(r); break; // str32, bin32, - ext32 is not skipped, but if found subsequent read fails for the type.
                    case 0xcc:
                    case 0xd0:
                        len = 1; break; // uint8, int8
                    case 0xd4:
                        len = 1 + 1; break; // fixext1 (type byte + data)
                    case 0xcd:
                    case 0xd1:
                        len = 2; break; // uint16, int16
                    case 0xd5:
                        len = 1 + 2; break; // fixext2 (type byte + data)
                    case 0xca:
                    case 0xce:
                    case 0xd2:
                        len = 4; break; // float32, uint32, int32
                    case 0xd6:
                        len = 1 + 4; break; // fixext4 (type byte + data)
                    case 0xcb:
                    case 0xcf:
                    case 0xd3:
                        len = 8; break; // float64, uint64, int64
                    case 0xd7:
                        len = 1 + 8; break; // fixext8 (type byte + data)
                    case 0xd8:
                        len = 1 + 16; break; // fixext16 (type byte + data)
                    default:
                        break;
                }
            }
            if (len != null)
            {
                ReadBytesOffStream(r, len.Value);
                return;
            }

            // next is array or map
            if (code < 0x90) // fmt: FixMap
                len = 2 * (code & ~0x80);
            else if (code < 0xa0) // fmt: FixArray
                len = code & ~0x90;
            else if (code == 0xde) // map16
                len = 2 * ReadFlipBytesUInt16(r);
            else if (code == 0xdc) // array16
                len = ReadFlipBytesUInt16(r);
            else if (code == 0xdf) // map32
                len = 2 * ReadFlipBytesInt32(r);
            else if (code == 0xdd) // array32
                len = ReadFlipBytesInt32(r);
            else 
                return; // no further skipping required
            for (int i = 0; i < len.Value; ++i)
                SkipMessagePackItem(r, null, depth + 1);
        }

        private static void HandleInvalidData(string expectedType, byte code, bool raiseException, BinaryReader r)
        {
            if (r != null)
            {
                ReadMessagePackSkip(r, code);
            }
            if (raiseException)
            {
                throw new MessagePackException($"Got {code} expected {expectedType}", code, JsonMessagePackReadStatus.WrongByteCode);
            }
        }
        private static bool TryReadMessagePackInt64(BinaryReader r, byte code, long minValue, long maxValue, out long number, out bool isOutOfRange)
        {
            bool pass = true;
            isOutOfRange = false;
            if (code <= 127)
            {
                number = code;
            }
            else if (code >= 224)
            {
                number = unchecked((sbyte)code);
            }
            else
            {
                switch (code)
                {
                    case 204: // UInt8
                        number = r.ReadByte();
                        break;
                    case 205: // UInt16
                        number = ReadFlipBytesUInt16(r);
                        break;
                    case 206: // UInt32
                        number = ReadFlipBytesUInt32(r);
                        break;
                    case 207: // UInt64
                        ulong uint64 = ReadFlipBytesUInt64(r);
                        if (uint64 > (ulong)long.MaxValue)
                        {
                            number = long.MaxValue;
                            isOutOfRange = true;
                            pass = false;
                        }
                        else
                        {
                            number = (long)uint64;
                        }
                        break;
                    case 208: // Int8
                        number = unchecked((sbyte)r.ReadByte());
                        break;
                    case 209: // Int16
                        number = ReadFlipBytesInt16(r);
                        break;
                    case 210: // Int32
                        number = ReadFlipBytesInt32(r);
                        break;
                    case 211: // Int64
                        number = ReadFlipBytesInt64(r);
                        break;
                    default:
                        number = 0;
                        pass = false;
                        break;
                }
            }
            if (pass)
            {
                if (minValue > number || number > maxValue)
                {
                    isOutOfRange = true;
                    pass = false;
                }
            }
            return pass;
        }
        #endregion MessagePack
    }
}
