/*
 * Decodes MessagePack-encoded values from a BinaryReader into JsonObject instances. The static
 * Try* helpers decode one value of an expected kind from a format byte the caller has already
 * read, and return false when the byte is of another kind. The instance Read* methods store the
 * decoded value in _objectType and _object, and the static (reader, data) handlers forward to them
 * so they can be held as ReadDelegate values. Multi-byte numbers and lengths are big-endian on the
 * wire and are put together by the ReadFlipBytes helpers, which share one buffer from
 * GetPreAllocatedBuffer with the string, skip and float paths, so its contents stay valid only
 * until the next read into it. Arrays and maps recurse by creating child JsonObject instances, and
 * the file also declares the enums for formats, read status, binary size classes, JSON token
 * kinds, value kinds and string checking.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Core.IO;

public partial class JsonObject : BaseVersionedData, IEquatable<JsonObject>, IRandomize
{
    #region MessagePack Read #1

    /// <summary>
    /// Decodes any MessagePack integer encoding except negative fixint into an unsigned value and
    /// checks it against the inclusive range minValue to maxValue. It returns false with
    /// isOutOfRange false when code is not an integer format, so callers can tell a wrong type from
    /// a bad value. It returns false with isOutOfRange true for negative signed values and for
    /// values outside the range. Example: code 0xCD followed by 0x01 0x00 gives 256, which fails
    /// with isOutOfRange set when maxValue is 255.
    /// </summary>
    private static bool TryReadMessagePackUInt64(BinaryReader r, byte code, ulong minValue, ulong maxValue, out ulong number, out bool isOutOfRange)
    {
        var result = true;
        isOutOfRange = false;
        // Positive fixint: the code byte itself is the value, so nothing is read from the stream.
        if (code <= 0x7F)
        {
            //0XXXXXXX is 7-bit positive integer
            //The format byte can contain all the information needed.
            number = code;
        }
        else
        {
            // Signed formats land here first so their sign can be checked before conversion; it
            // stays zero for the unsigned cases and for unknown codes.
            var negativeNumber = 0L;
            number = 0;
            switch (code)
            {
                //XXXXXXXX is 8-bit unsigned integer
                case 0xCC:
                    // BinaryReader.ReadByte throws EndOfStreamException at the end of the stream,
                    // like the ReadFlipBytes helpers do on a short read.
                    number = r.ReadByte();
                    break;
                //XXXXXXXX XXXXXXXX is 16-bit big-endian unsigned integer
                case 0xCD:
                    number = ReadFlipBytesUInt16(r);
                    break;
                //XXXXXXXX XXXXXXXX  XXXXXXXX XXXXXXXX is 32bit big-endian unsigned integer
                case 0xCE:
                    number = ReadFlipBytesUInt32(r);
                    break;
                //XXXXXXXX  XXXXXXXX XXXXXXXX XXXXXXXX  XXXXXXXX XXXXXXXX XXXXXXXX XXXXXXXX is 64-bit big-endian unsigned integer
                case 0xCF:
                    number = ReadFlipBytesUInt64(r);
                    break;
                // Signed formats int8 through int64 (0xD0 to 0xD3) are each widened to long before
                // the sign check below.
                case 0xD0:
                    negativeNumber = r.ReadSByte();
                    break;
                case 0xD1:
                    negativeNumber = ReadFlipBytesInt16(r);
                    break;
                case 0xD2:
                    negativeNumber = ReadFlipBytesInt32(r);
                    break;
                case 0xD3:
                    negativeNumber = ReadFlipBytesInt64(r);
                    break;
                // Unknown code: number stays 0, isOutOfRange stays false, and the range check
                // below is skipped because result is false.
                default:
                    result = false;
                    break;
            }

            // A negative signed value cannot be represented as an unsigned number.
            if (negativeNumber < 0)
            {
                // Example: 0xD0 followed by 0xFF reads -1, which is reported as out of range, and
                // number is reset to 0.
                isOutOfRange = true;
                result = false;
                number = default;
            }
            else if (0 < negativeNumber)
            {
                // Non-negative signed values convert without loss, so 0xD2 carrying 1000 yields
                // 1000 just as an unsigned encoding would.
                number = (ulong)negativeNumber;
            }

            //else number was zero.
        }

        if (result)
        {
            // Both bounds are inclusive; with minValue 1, a decoded 0 is rejected.
            if (minValue > number || number > maxValue)
            {
                isOutOfRange = true;
                result = false;
            }
        }

        return result;
    }

    /// <summary>
    /// Overload with no length limit, so the string is never truncated.
    /// </summary>
    private static bool TryReadMessagePackString(BinaryReader r, byte code, out string stringValue)
    {
        return TryReadMessagePackString(r, code, null, out stringValue, out _);
    }

    /// <summary>
    /// Reads a fixstr, str8, str16 or str32 whose format byte is already consumed. For any other
    /// code it returns false and reads nothing more. Otherwise the length prefix and the whole
    /// payload are consumed, even when the returned text is cut to maxLength characters.
    /// </summary>
    private static bool TryReadMessagePackString(BinaryReader r, byte code, int? maxLength, out string stringValue, out bool wasTruncated)
    {
        int length;
        // Masking with ~0xA0 clears bits 7 and 5. Bit 6 is already zero in this range, so only the
        // low five bits remain; for example, 0xA5 gives length 5.
        if (code >= 0xA0 && code <= 0xBF) //101XXXXX    is a fixed length string ranging from 0xA0 to 0xBF.
        {
            //101XXXXX    is a 5-bit fixed length string lengthInBytes
            length = (byte)(code & ~0xA0); //Clear the format bits, only 5 bits of length left.
        }
        else
        {
            switch (code)
            {
                case 0xD9:  //8-bit length string.
                    length = r.ReadByte();
                    break;
                case 0xDA:
                    length = ReadFlipBytesUInt16(r);
                    break;
                case 0xDB:
                    // The 32-bit length is read as a signed int. A prefix with the high bit set
                    // comes back negative, and ReadMessagePackStringWithTruncation then returns an
                    // empty string for it.
                    length = ReadFlipBytesInt32(r);
                    break;
                default:
                    wasTruncated = false;
                    stringValue = null;
                    return false;
            }
        }

        (stringValue, wasTruncated) = ReadMessagePackStringWithTruncation(r, length, maxLength);
        return true;
    }

    /// <summary>
    /// Reads lengthInBytes UTF-8 bytes and decodes them, limiting the result to maxLengthOfString
    /// characters when a limit is given. One character takes at most four UTF-8 bytes, so only four
    /// bytes per allowed character are read, and the rest of the payload is skipped afterwards;
    /// either way the stream ends just past the string. Example: 20 bytes with a limit of 3 reads
    /// 12 bytes, decodes them, cuts the text to 3 characters if longer, then skips the remaining 8
    /// bytes.
    /// </summary>
    private static (string Value, bool WasTruncated) ReadMessagePackStringWithTruncation(BinaryReader r, int lengthInBytes, int? maxLengthOfString = null)
    {
        bool wasTruncated = false;
        if (0 < lengthInBytes)
        {
            string value;
            // 4 bytes per character
            int cutOffInBytes = 0;
            if (maxLengthOfString != null)
            {
                // Upper bound on the bytes needed for maxLengthOfString characters. A limit of 0
                // makes this 0, so every byte is skipped and the value is empty.
                int max = 4 * maxLengthOfString.Value;

                // Positive only when the payload exceeds the byte budget; zero or negative means
                // nothing is skipped.
                cutOffInBytes = lengthInBytes - max;
                if (0 < cutOffInBytes)
                {
                    lengthInBytes = max;
                }
            }

            if (0 < lengthInBytes)
            {
                byte[] buffer;
                // Payloads smaller than the shared buffer are read into it to avoid an allocation;
                // larger ones go through ReadMessagePackBytes, which checks availability and
                // allocates.
                if (lengthInBytes < BufferSize)
                {
                    // Since we have the whole object here, it's more efficient to read it into an array buffer
                    // rather than reading the string directly from the stream which requires an int per char for decoding.
                    buffer = GetPreAllocatedBuffer();
                    if (lengthInBytes != r.ReadCompat(buffer, 0, lengthInBytes))
                    {
                        throw new EndOfStreamException();
                    }
                }
                else
                {
                    buffer = ReadMessagePackBytes(r, lengthInBytes);
                }
                

                // Decoding must finish here, before ReadBytesOffStream below reuses the same
                // shared buffer for skipping.
                value = Encoding.UTF8.GetString(buffer, 0, lengthInBytes);

                // The decoded text can still exceed the limit when most characters took fewer than
                // four bytes, so the character count is trimmed here as well.
                if (maxLengthOfString != null && value.Length > maxLengthOfString.Value)
                {
                    wasTruncated = true;
                    value = value.Substring(0, maxLengthOfString.Value);
                }
            }
            else
            {
                value = string.Empty;
            }

            // Runs on both branches, after decoding, so any skipped tail is consumed even when the
            // value came out empty.
            ReadBytesOffStream(r, cutOffInBytes);

            return (value, wasTruncated);
        }
        else
        {
            // Zero or negative lengths read nothing and give an empty, untruncated string.
            return (string.Empty, false);
        }
    }

    /// <summary>
    /// Overload with no length limit.
    /// </summary>
    private static bool TryReadMessagePackBinary(BinaryReader r, byte code, out byte[] binaryValue)
    {
        return TryReadMessagePackBinary(r, code, null, out binaryValue, out _);
    }

    /// <summary>
    /// Reads bin8, bin16 or bin32 after the format byte; for any other code it returns false with
    /// nothing more consumed. bin32 lengths are read as signed, and a negative one makes
    /// ReadMessagePackBytes throw InvalidDataException.
    /// </summary>
    private static bool TryReadMessagePackBinary(BinaryReader r, byte code, int? maxLength, out byte[] value, out bool wasTruncated)
    {
        int length;
        switch (code)
        {
            case 0xC4:
                length = r.ReadByte();
                break;
            case 0xC5:
                length = ReadFlipBytesUInt16(r);
                break;
            case 0xC6:
                length = ReadFlipBytesInt32(r);
                break;
            default:
                value = null;
                wasTruncated = false;
                return false;
        }

        (value, wasTruncated) = ReadMessagePackBinaryWithTruncation(r, length, maxLength);
        return true;
    }

    /// <summary>
    /// When maxLength is null, the lifted comparison len &gt; maxLength is false, so the whole
    /// payload is returned. Example: len 10 with maxLength 4 returns the first 4 bytes, skips the
    /// other 6 and reports truncation.
    /// </summary>
    private static (byte[] Value, bool WasTruncated) ReadMessagePackBinaryWithTruncation(BinaryReader r, int len, int? maxLength = null)
    {
        bool wasTruncated = false;
        int cuttOff;
        int read;

        if (len > maxLength)
        {
            read = (int)maxLength;
            cuttOff = len - (int)maxLength;
            wasTruncated = true;
        }
        else
        {
            read = len;
            cuttOff = 0;
        }

        byte[] value = ReadMessagePackBytes(r, read);

        ReadBytesOffStream(r, cuttOff);

        return (value, wasTruncated);
    }

    /// <summary>
    /// Negative lengths, which arise from 32-bit prefixes read as signed, are rejected as invalid
    /// data. On seekable streams, a length larger than the bytes left throws before anything is
    /// allocated. Non-seekable streams cannot be checked here, so any shortfall shows up later as
    /// EndOfStreamException during the read.
    /// </summary>
    private static void EnsureMessagePackAvailable(BinaryReader r, int length)
    {
        if (length < 0)
        {
            throw new InvalidDataException();
        }

        Stream s = r.BaseStream;
        if (s.CanSeek && s.Length - s.Position < length)
        {
            throw new EndOfStreamException();
        }
    }

    /// <summary>
    /// Turns a declared element count into a collection capacity. Each element takes at least one
    /// byte, so a seekable stream with fewer bytes left than count throws. On non-seekable streams
    /// it returns 0, so nothing is preallocated from the declared count alone.
    /// </summary>
    private static int ReadMessagePackCapacity(BinaryReader r, int count)
    {
        EnsureMessagePackAvailable(r, count);
        return r.BaseStream.CanSeek ? count : 0;
    }

    /// <summary>
    /// Returns exactly length bytes or throws. Seekable streams get one exact-size allocation after
    /// the availability check. Otherwise the bytes are copied in chunks through the shared buffer
    /// into a MemoryStream, so memory grows only as data actually arrives.
    /// </summary>
    private static byte[] ReadMessagePackBytes(BinaryReader r, int length)
    {
        EnsureMessagePackAvailable(r, length);
        if (r.BaseStream.CanSeek)
        {
            byte[] value = new byte[length];
            // A zero length skips the read and returns an empty array.
            if (0 < length && length != r.ReadCompat(value, 0, length))
            {
                throw new EndOfStreamException();
            }

            return value;
        }

        using (var ms = new MemoryStream())
        {
            byte[] buffer = GetPreAllocatedBuffer();
            while (0 < length)
            {
                // ReadCompat may return fewer bytes than asked for; the loop continues, and only a
                // return of zero or less counts as end of stream.
                int count = r.ReadCompat(buffer, 0, Math.Min(length, buffer.Length));
                if (count <= 0)
                {
                    throw new EndOfStreamException();
                }

                ms.Write(buffer, 0, count);
                length -= count;
            }

            return ms.ToArray();
        }
    }

    /// <summary>
    /// Reads bytes off the input stream when can't be utilized.
    /// This is used when a string is truncated or binary arrays.
    /// </summary>
    /// <param name="r"></param>
    /// <param name="length"></param>
    /// <exception cref="EndOfStreamException"></exception>
    private static void ReadBytesOffStream(BinaryReader r, int length)
    {
        if (length <= 0)
        {
            return;
        }

        // Large skips on seekable streams move the position directly. Smaller skips, and any skip
        // on a non-seekable stream, read and discard chunks through the shared buffer and throw if
        // a chunk comes back short.
        if (65535 < length && r.BaseStream.CanSeek)
        {
            r.BaseStream.Seek(length, SeekOrigin.Current);
        }
        else
        {
            byte[] buffer = GetPreAllocatedBuffer();
            int bufferSize = buffer.Length;
            while (0 < length)
            {
                int cuttOff = Math.Min(length, bufferSize);
                if (cuttOff != r.ReadCompat(buffer, 0, cuttOff))
                {
                    throw new EndOfStreamException();
                }
                else
                {
                    length -= cuttOff;
                }
            }
        }

    }

    /// <summary>
    /// Accepts every encoding that TryReadMessagePackDouble accepts and narrows the result to
    /// float, so large or precise values lose precision. A false result is passed through with
    /// number 0.
    /// </summary>
    private static bool TryReadMessagePackFloat(BinaryReader r, byte code, out float number)
    {
        bool result = TryReadMessagePackDouble(r, code, out double number64);
        number = (float)number64;

        return result;
    }

    /// <summary>
    /// Accepts any MessagePack integer or float encoding and widens it to double, so callers
    /// expecting a float can read values written as integers. For any other code it returns false
    /// with number 0.
    /// </summary>
    private static bool TryReadMessagePackDouble(BinaryReader r, byte code, out double number)
    {
        bool result = true;
        if (code <= 0x7F)
        {
            number = code;
        }
        else if (code >= 0xE0)
        {
            // Negative fixint: the code byte read as sbyte is the value, so 0xFF gives -1 and 0xE0
            // gives -32.
            number = (sbyte)code;
        }
        else
        {
            switch (code)
            {
                case 0xCC:
                    number = r.ReadByte();
                    return result;
                case 0xD0:
                    number = r.ReadSByte();
                    return result;
                case 0xD1:
                    number = ReadFlipBytesInt16(r);
                    return result;
                case 0xD2:
                    number = ReadFlipBytesInt32(r);
                    return result;
                case 0xD3:
                    number = ReadFlipBytesInt64(r);
                    return result;
                case 0xCD:
                    number = ReadFlipBytesUInt16(r);
                    return result;
                case 0xCE:
                    number = ReadFlipBytesUInt32(r);
                    return result;
                case 0xCF:
                    // Not every uint64 value above 2^53 can be represented exactly as a double, so
                    // such values may be rounded.
                    number = ReadFlipBytesUInt64(r);
                    return result;
                case 0xCA:  //Float single
                    {
                        // Float payloads are big-endian on the wire; the first bytes of the shared
                        // buffer are reversed in place before BitConverter decodes them.
                        byte[] buffer = GetPreAllocatedBuffer();
                        r.ReadCompat(buffer, 0, 4);
                        number = BitConverter.ToSingle(FlipBytes32(buffer), 0);
                        return result;
                    }
                case 0xCB: //Float double
                    {
                        byte[] buffer = GetPreAllocatedBuffer();
                        r.ReadCompat(buffer, 0, 8);
                        number = BitConverter.ToDouble(FlipBytes64(buffer), 0);
                        return result;
                    }
                default:
                    number = 0.0;
                    result = false;
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// Decodes an array header. A fixarray carries the count in the low four bits of the code, so
    /// 0x95 means 5 elements, while array16 and array32 read a big-endian count after the code.
    /// Other codes return false with length 0 and read nothing.
    /// </summary>
    private static bool TryReadMessageArrayLength(BinaryReader r, byte code, out int length)
    {
        bool success = 0x90 <= code && 0x9F >= code;
        if (success)
        {
            length = (byte)(code & ~0x90);
        }
        else
        {
            switch (code)
            {
                case 0xDC:
                    length = ReadFlipBytesUInt16(r);
                    success = true;
                    break;
                case 0xDD:
                    // Read as signed, so a count with the high bit set comes back negative.
                    length = ReadFlipBytesInt32(r);
                    success = true;
                    break;
                default:
                    length = 0;
                    break;
            }
        }

        return success;
    }

    /// <summary>
    /// Same scheme for map headers: fixmap codes 0x80 to 0x8F hold up to 15 entries in their low
    /// four bits, while map16 and map32 read a big-endian count.
    /// </summary>
    private static bool TryReadMessageMapLength(BinaryReader r, byte code, out int length)
    {
        bool success = 0x80 <= code && 0x8F >= code;
        if (success)
        {
            length = (byte)(code & ~0x80);
        }
        else
        {
            switch (code)
            {
                case 0xDE:
                    length = ReadFlipBytesUInt16(r);
                    success = true;
                    break;
                case 0xDF:
                    length = ReadFlipBytesInt32(r);
                    success = true;
                    break;
                default:
                    length = 0;
                    break;
            }
        }

        return success;
    }

    /// <summary>
    /// The bin readers pass on a length prefix of their own width; each stores the payload as
    /// ObjectType.Binary through ReadMessagePackBin.
    /// </summary>
    private void ReadMessagePackBin8(BinaryReader r)
    {
        ReadMessagePackBin(r, r.ReadByte());
        return;
    }

    private void ReadMessagePackBin16(BinaryReader r)
    {
        ReadMessagePackBin(r, ReadFlipBytesUInt16(r));
        return;
    }

    private void ReadMessagePackBin32(BinaryReader r)
    {
        ReadMessagePackBin(r, ReadFlipBytesInt32(r));
        return;
    }

    /// <summary>
    /// The ext readers pass on only the payload length; ReadMessagePackExt then reads the one-byte
    /// extension type before the payload.
    /// </summary>
    private void ReadMessagePackExt8(BinaryReader r)
    {
        ReadMessagePackExt(r, r.ReadByte());
        return;
    }

    private void ReadMessagePackExt16(BinaryReader r)
    {
        ReadMessagePackExt(r, ReadFlipBytesUInt16(r));
        return;
    }

    private void ReadMessagePackExt32(BinaryReader r)
    {
        ReadMessagePackExt(r, ReadFlipBytesInt32(r));
        return;
    }

    /// <summary>
    /// The float32 value is widened to double, so _object holds a double for both float widths.
    /// </summary>
    private void ReadMessagePackFloat32(BinaryReader r)
    {
        _objectType = ObjectType.Float;
        byte[] buff = GetPreAllocatedBuffer();
        r.ReadCompat(buff, 0, 4);
        _object = (double)BitConverter.ToSingle(FlipBytes32(buff), 0);
        return;
    }

    private void ReadMessagePackFloat64(BinaryReader r)
    {
        _objectType = ObjectType.Float;
        byte[] buff = GetPreAllocatedBuffer();
        r.ReadCompat(buff, 0, 8);
        _object = BitConverter.ToDouble(FlipBytes64(buff), 0);
        return;
    }

    /// <summary>
    /// Unsigned values up to 32 bits fit in a long and are boxed as long, like the signed readers.
    /// </summary>
    private void ReadMessagePackUInt8(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = (long)r.ReadByte();
        return;
    }

    private void ReadMessagePackUInt16(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = (long)ReadFlipBytesUInt16(r);
        return;
    }

    private void ReadMessagePackUInt32(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = (long)ReadFlipBytesUInt32(r);
        return;
    }

    /// <summary>
    /// Unlike the other integer readers, this one leaves a boxed ulong in _object, not a long.
    /// </summary>
    private void ReadMessagePackUInt64(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = ReadFlipBytesUInt64(r);
        return;
    }

    /// <summary>
    /// This overload reads a further byte from the stream as the value, while the byte overload
    /// below stores the given code itself.
    /// </summary>
    private void ReadMessagePackFixIntPositive(BinaryReader r)
    {
        ReadMessagePackFixIntPositive(r.ReadByte());
        return;
    }

    private void ReadMessagePackFixIntPositive(byte code)
    {
        _objectType = ObjectType.Integer;
        _object = (long)code;
        return;
    }

    /// <summary>
    /// This overload takes the value from the next stream byte read as signed; the sbyte overload
    /// stores the given value, so 0xF0 becomes -16.
    /// </summary>
    private void ReadMessagePackFixIntNegative(BinaryReader r)
    {
        ReadMessagePackFixIntNegative(r.ReadSByte());
        return;
    }

    private void ReadMessagePackFixIntNegative(sbyte code)
    {
        _objectType = ObjectType.Integer;
        _object = (long)code;
        return;
    }

    private void ReadMessagePackInt8(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = (long)r.ReadSByte();
        return;
    }

    private void ReadMessagePackInt16(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = (long)ReadFlipBytesInt16(r);
        return;
    }

    private void ReadMessagePackInt32(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = (long)ReadFlipBytesInt32(r);
        return;
    }

    private void ReadMessagePackInt64(BinaryReader r)
    {
        _objectType = ObjectType.Integer;
        _object = ReadFlipBytesInt64(r);
        return;
    }

    /// <summary>
    /// The fixext formats have fixed payload sizes of 1, 2, 4, 8 and 16 bytes and no length prefix.
    /// </summary>
    private void ReadMessagePackFixExt1(BinaryReader r)
    {
        ReadMessagePackExt(r, 1);
        return;
    }

    private void ReadMessagePackFixExt2(BinaryReader r)
    {
        ReadMessagePackExt(r, 2);
        return;
    }

    private void ReadMessagePackFixExt4(BinaryReader r)
    {
        ReadMessagePackExt(r, 4);
        return;
    }

    private void ReadMessagePackFixExt8(BinaryReader r)
    {
        ReadMessagePackExt(r, 8);
        return;
    }

    private void ReadMessagePackFixExt16(BinaryReader r)
    {
        ReadMessagePackExt(r, 0x10);
        return;
    }

    /// <summary>
    /// The length is the low five bits of the fixstr code, so 0xA3 reads 3 bytes.
    /// </summary>
    private void ReadMessagePackFixStr(BinaryReader r, byte code)
    {
        ReadMessagePackStr(r, (byte)(code & ~0xA0));
        return;
    }

    private void ReadMessagePackStr8(BinaryReader r)
    {
        ReadMessagePackStr(r, r.ReadByte());
        return;
    }

    private void ReadMessagePackStr16(BinaryReader r)
    {
        ReadMessagePackStr(r, ReadFlipBytesUInt16(r));
        return;
    }

    private void ReadMessagePackStr32(BinaryReader r)
    {
        ReadMessagePackStr(r, ReadFlipBytesInt32(r));
        return;
    }

    /// <summary>
    /// The element count is the low four bits of the fixarray code. This version reads the children
    /// with ReadMessagePack; the ViaDelegate twin below uses ReadMessagePackViaDelegate.
    /// </summary>
    private void ReadMessagePackFixArray(BinaryReader r, byte code)
    {
        ReadMessagePackArray(r, (byte)(code & ~0x90));
        return;
    }

    private void ReadMessagePackFixArrayViaDelegate(BinaryReader r, byte code)
    {
        ReadMessagePackArrayViaDelegate(r, (byte)(code & ~0x90));
        return;
    }

    private void ReadMessagePackArray16(BinaryReader r)
    {
        ReadMessagePackArray(r, ReadFlipBytesUInt16(r));
        return;
    }

    private void ReadMessagePackArray16ViaDelegate(BinaryReader r)
    {
        ReadMessagePackArrayViaDelegate(r, ReadFlipBytesUInt16(r));
        return;
    }

    private void ReadMessagePackArray32(BinaryReader r)
    {
        ReadMessagePackArray(r, ReadFlipBytesInt32(r));
        return;
    }

    private void ReadMessagePackArray32ViaDelegate(BinaryReader r)
    {
        ReadMessagePackArrayViaDelegate(r, ReadFlipBytesInt32(r));
        return;
    }

    /// <summary>
    /// The entry count is the low four bits of the fixmap code, so 0x82 has two entries.
    /// </summary>
    private void ReadMessagePackFixMap(BinaryReader r, byte code)
    {
        ReadMessagePackMap(r, (byte)(code & ~0x80));
        return;
    }

    private void ReadMessagePackMap16(BinaryReader r)
    {
        ReadMessagePackMap(r, ReadFlipBytesUInt16(r));
        return;
    }

    private void ReadMessagePackMap16ViaDelegate(BinaryReader r)
    {
        ReadMessagePackMapViaDelegate(r, ReadFlipBytesUInt16(r));
        return;
    }

    private void ReadMessagePackMap32(BinaryReader r)
    {
        ReadMessagePackMap(r, ReadFlipBytesInt32(r));
        return;
    }

    private void ReadMessagePackMap32ViaDelegate(BinaryReader r)
    {
        ReadMessagePackMapViaDelegate(r, ReadFlipBytesInt32(r));
        return;
    }
    #endregion

    #region MessagePack Read/Extracted Strings

    /// <summary>
    /// Reads exactly len bytes into a fresh array; a negative length throws InvalidDataException.
    /// </summary>
    private void ReadMessagePackBin(BinaryReader r, int len)
    {
        byte[] value = ReadMessagePackBytes(r, len);

        _objectType = ObjectType.Binary;
        _object = value;
        return;
    }

    /// <summary>
    /// The extension type byte is read into _extensionType first, so len counts only the payload
    /// bytes that follow it.
    /// </summary>
    private void ReadMessagePackExt(BinaryReader r, int len)
    {
        _extensionType = r.ReadByte();
        ReadMessagePackBin(r, len);
        return;
    }

    /// <summary>
    /// Decodes like ReadMessagePackStringWithTruncation but without a limit; a length of zero or
    /// less stores an empty string and reads nothing.
    /// </summary>
    private void ReadMessagePackStr(BinaryReader r, int len)
    {
        string str = string.Empty;
        if (0 < len)
        {
            byte[] buffer;
            // Strings up to the buffer size decode from the shared buffer; longer ones go through
            // ReadMessagePackBytes and its availability check.
            if (len <= BufferSize)
            {
                buffer = GetPreAllocatedBuffer();
                if (len != r.ReadCompat(buffer, 0, len))
                {
                    throw new EndOfStreamException();
                }
            }
            else
            {
                buffer = ReadMessagePackBytes(r, len);
            }

            str = Encoding.UTF8.GetString(buffer, 0, len);
        }

        _objectType = ObjectType.String;
        _object = str;
        return;
    }

    /// <summary>
    /// Reads count child values into a new list. Each child copies DeserializeDictionaryAsList, so
    /// nested maps follow the same layout choice as this object. A count of zero or less produces
    /// an empty list without reading.
    /// </summary>
    private void ReadMessagePackArray(BinaryReader r, int count)
    {
        List<JsonObject> l;
        if (0 < count)
        {
            // ReadMessagePackCapacity also throws early when a seekable stream is too short to
            // hold count elements.
            l = new List<JsonObject>(ReadMessagePackCapacity(r, count));
            for (int i = 0; i < count; i++)
            {
                var o = new JsonObject { DeserializeDictionaryAsList = this.DeserializeDictionaryAsList };
                o.ReadMessagePack(r);
                l.Add(o);
            }
        }
        else
        {
            l = new List<JsonObject>();
        }

        _objectType = ObjectType.Array;
        _object = l;
        return;
    }

    /// <summary>
    /// Same as ReadMessagePackArray, except that each child is read through
    /// ReadMessagePackViaDelegate.
    /// </summary>
    private void ReadMessagePackArrayViaDelegate(BinaryReader r, int count)
    {
        List<JsonObject> l;
        if (0 < count)
        {
            l = new List<JsonObject>(ReadMessagePackCapacity(r, count));
            for (int i = 0; i < count; i++)
            {
                var o = new JsonObject { DeserializeDictionaryAsList = this.DeserializeDictionaryAsList };
                o.ReadMessagePackViaDelegate(r);
                l.Add(o);
            }
        }
        else
        {
            l = new List<JsonObject>();
        }

        _objectType = ObjectType.Array;
        _object = l;
        return;
    }

    /// <summary>
    /// With DeserializeDictionaryAsList set, the map comes back as a flat array of alternating keys
    /// and values, so 3 entries become 6 elements. Otherwise the first key chooses the dictionary:
    /// a byte-keyed one for an integer key, a string-keyed one for anything else. Every later entry
    /// goes into that same dictionary.
    /// </summary>
    private void ReadMessagePackMap(BinaryReader r, int count)
    {
        if (DeserializeDictionaryAsList)
        {
            ReadMessagePackArray(r, 2 * count);
            return;
        }

        Dictionary<string, JsonObject> d = null;
        Dictionary<byte, JsonObject> byteDictionary = null;
        if (0 < count)
        {
            int capacity = ReadMessagePackCapacity(r, count);
            // One key object is reused, and each ReadMessagePackViaDelegate call overwrites it;
            // keys are therefore copied out as a byte or a string rather than stored.
            var key = new JsonObject();
            for (int i = 0; i < count; i++)
            {
                key.ReadMessagePackViaDelegate(r);
                if (i == 0)
                {
                    //The first key tells us what kind of dictionary this will be
                    if (key.IsInteger)
                    {
                        byteDictionary = new Dictionary<byte, JsonObject>(capacity);
                    }
                    else
                    {
                        d = new Dictionary<string, JsonObject>(capacity);
                    }
                }

                // Each value is read even when its key is dropped below, so the stream stays
                // aligned on the next entry.
                var v = new JsonObject();
                v.ReadMessagePackViaDelegate(r);

                if (byteDictionary != null)
                {
                    // Writing through the indexer means a repeated key keeps the last value read.
                    byteDictionary[MathUtility.ValidateByte(key.IntegerObject, 255, 0)] = v;
                }
                else if (d != null)
                {
                    //Client must handle validation.
                    if (key.IsString)
                    {
                        // In a string-keyed dictionary, entries whose key is not a string are read
                        // and then discarded.
                        d[key.StringObject] = v;
                    }
                }
            }
        }
        else
        {
            // Even with count zero we have to chose one type, lacking any evidence of another choice, string keys are assumed.
            d = new Dictionary<string, JsonObject>();
        }

        // d is null only when the first key was an integer, since the empty-map branch always sets
        // d.
        if (d == null)
        {
            _objectType = ObjectType.ByteDictionary;
            _object = byteDictionary;
        }
        else
        {
            _objectType = ObjectType.Dictionary;
            _object = d;
        }
    }

    /// <summary>
    /// The flat-list layout reads its children through the delegate path; the dictionary layout is
    /// handled the same as in ReadMessagePackMap.
    /// </summary>
    private void ReadMessagePackMapViaDelegate(BinaryReader r, int count)
    {
        if (DeserializeDictionaryAsList)
        {
            ReadMessagePackArrayViaDelegate(r, 2 * count);
            return;
        }

        ReadMessagePackMap(r, count);
        return;
    }

    #endregion

    #region MessagePack Read/Delegates

    /// <summary>
    /// Shape of the static per-format handlers below: each takes the reader and the target object
    /// and writes the decoded value into that object.
    /// </summary>
    delegate void ReadDelegate(BinaryReader w, JsonObject data);

    private delegate void WriteDelegate(BinaryWriter w, JsonObject data);

    /// <summary>
    /// Nil, false and true carry their whole value in the format byte, so these handlers read
    /// nothing from the stream.
    /// </summary>
    private static void ReadMessagePackNil(BinaryReader r, JsonObject data)
    {
        data._objectType = ObjectType.Null;
        data._object = null;
        return;
    }

    private static void ReadMessagePackFalse(BinaryReader r, JsonObject data)
    {
        data._objectType = ObjectType.Boolean;
        data._object = false;
        return;
    }

    private static void ReadMessagePackTrue(BinaryReader r, JsonObject data)
    {
        data._objectType = ObjectType.Boolean;
        data._object = true;
        return;
    }

    /// <summary>
    /// The static handlers from here on forward to the instance reader of the same name on data,
    /// which lets them be stored as ReadDelegate values.
    /// </summary>
    private static void ReadMessagePackBin8(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackBin8(r);
        return;
    }

    private static void ReadMessagePackBin16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackBin16(r);
        return;
    }

    private static void ReadMessagePackBin32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackBin32(r);
        return;
    }

    private static void ReadMessagePackExt8(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackExt8(r);
        return;
    }

    private static void ReadMessagePackExt16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackExt16(r);
        return;
    }

    private static void ReadMessagePackExt32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackExt32(r);
        return;
    }

    private static void ReadMessagePackFloat32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackFloat32(r);
        return;
    }

    private static void ReadMessagePackFloat64(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackFloat64(r);
        return;
    }

    private static void ReadMessagePackUInt8(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackUInt8(r);
        return;
    }

    private static void ReadMessagePackUInt16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackUInt16(r);
        return;
    }

    private static void ReadMessagePackUInt32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackUInt32(r);
        return;
    }

    private static void ReadMessagePackUInt64(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackUInt64(r);
        return;
    }

    private static void ReadMessagePackInt8(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackInt8(r);
        return;
    }

    private static void ReadMessagePackInt16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackInt16(r);
        return;
    }

    private static void ReadMessagePackInt32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackInt32(r);
        return;
    }

    private static void ReadMessagePackInt64(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackInt64(r);
        return;
    }

    private static void ReadMessagePackFixExt1(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackFixExt1(r);
        return;
    }

    private static void ReadMessagePackFixExt2(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackFixExt2(r);
        return;
    }

    private static void ReadMessagePackFixExt4(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackFixExt4(r);
        return;
    }

    private static void ReadMessagePackFixExt8(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackFixExt8(r);
        return;
    }

    private static void ReadMessagePackFixExt16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackFixExt16(r);
        return;
    }

    private static void ReadMessagePackStr8(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackStr8(r);
        return;
    }

    private static void ReadMessagePackStr16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackStr16(r);
        return;
    }

    private static void ReadMessagePackStr32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackStr32(r);
        return;
    }

    /// <summary>
    /// The collection handlers go through the ViaDelegate variants, so nested elements are read by
    /// the delegate path too.
    /// </summary>
    private static void ReadMessagePackArray16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackArray16ViaDelegate(r);
        return;
    }

    private static void ReadMessagePackArray32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackArray32ViaDelegate(r);
        return;
    }

    private static void ReadMessagePackMap16(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackMap16ViaDelegate(r);
        return;
    }

    private static void ReadMessagePackMap32(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackMap32ViaDelegate(r);
        return;
    }

    /// <summary>
    /// The fix-format handlers take no code argument and expect data._code to already hold the
    /// format byte consumed from the stream.
    /// </summary>
    private static void ReadMessagePackFixStr(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackStr(r, (byte)(data._code & ~0xA0));
        return;
    }

    private static void ReadMessagePackFixArray(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackArrayViaDelegate(r, (byte)(data._code & ~0x90));
        return;
    }

    private static void ReadMessagePackFixMap(BinaryReader r, JsonObject data)
    {
        data.ReadMessagePackMapViaDelegate(r, (byte)(data._code & ~0x80));
        return;
    }

    /// <summary>
    /// The code byte itself is the value, so 0x2A stores 42; no stream bytes are read.
    /// </summary>
    private static void ReadMessagePackFixIntPositive(BinaryReader r, JsonObject data)
    {
        data._objectType = ObjectType.Integer;
        data._object = (long)data._code;
        return;
    }

    /// <summary>
    /// Casting through sbyte restores the sign, so code 0xE0 becomes -32.
    /// </summary>
    private static void ReadMessagePackFixIntNegative(BinaryReader r, JsonObject data)
    {
        data._objectType = ObjectType.Integer;
        data._object = (long)(sbyte)data._code;
        return;
    }

    /// <summary>
    /// Each ReadFlipBytes helper reads a big-endian value into the front of the shared buffer,
    /// throws EndOfStreamException on a short read, and assembles the result most significant byte
    /// first. Example: bytes 0x01 0x02 give 258.
    /// </summary>
    private static short ReadFlipBytesInt16(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (2 != reader.ReadCompat(buff, 0, 2))
        {
            throw new EndOfStreamException();
        }

        // The cast to short reinterprets the 16 bits, so 0xFF 0xFE gives -2.
        return (short)(buff[1] | buff[0] << 8);
    }

    private static ushort ReadFlipBytesUInt16(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (2 != reader.ReadCompat(buff, 0, 2))
        {
            throw new EndOfStreamException();
        }

        return (ushort)(buff[1] | buff[0] << 8);
    }

    private static int ReadFlipBytesInt32(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (4 != reader.ReadCompat(buff, 0, 4))
        {
            throw new EndOfStreamException();
        }

        // A bit shifted into position 31 makes the int negative, so 0xFF 0xFF 0xFF 0xFE gives -2.
        return buff[3] | buff[2] << 8 | buff[1] << 16 | buff[0] << 24;
    }

    private static uint ReadFlipBytesUInt32(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (4 != reader.ReadCompat(buff, 0, 4))
        {
            throw new EndOfStreamException();
        }

        return (uint)(buff[3] | buff[2] << 8 | buff[1] << 16 | buff[0] << 24);
    }

    /// <summary>
    /// Same flip and decode as the 0xCA case of TryReadMessagePackDouble, but with a check for a
    /// short read.
    /// </summary>
    private static float ReadFlipBytesSingle(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (4 != reader.ReadCompat(buff, 0, 4))
        {
            throw new EndOfStreamException();
        }

        return BitConverter.ToSingle(FlipBytes32(buff), 0);
    }

    private static long ReadFlipBytesInt64(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (8 != reader.ReadCompat(buff, 0, 8))
        {
            throw new EndOfStreamException();
        }

        // The value is built from two 32-bit halves: y holds the first four bytes and is shifted
        // into the high half, and x holds the last four. Because x is a uint, it widens without
        // sign extension.
        var x = (uint)(buff[7] | buff[6] << 8 | buff[5] << 16 | buff[4] << 24);
        var y = (uint)(buff[3] | buff[2] << 8 | buff[1] << 16 | buff[0] << 24);
        return (long)y << 32 | x;
    }

    private static ulong ReadFlipBytesUInt64(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (8 != reader.ReadCompat(buff, 0, 8))
        {
            throw new EndOfStreamException();
        }

        uint x = (uint)(buff[7] | buff[6] << 8 | buff[5] << 16 | buff[4] << 24);
        uint y = (uint)(buff[3] | buff[2] << 8 | buff[1] << 16 | buff[0] << 24);
        return (ulong)y << 32 | x;
    }

    private static double ReadFlipBytesDouble(BinaryReader reader)
    {
        byte[] buff = GetPreAllocatedBuffer();
        if (8 != reader.ReadCompat(buff, 0, 8))
        {
            throw new EndOfStreamException();
        }

        return BitConverter.ToDouble(FlipBytes64(buff), 0);
    }

    #endregion

    #region Buffer management

    /// <summary>
    /// Returns a per thread buffer that is reused to avoid needless allocations and deallocations in tight loops.
    /// It can be reused since it's not handed outside the thread.
    /// </summary>
    private static byte[] GetPreAllocatedBuffer()
    {
        // The array is created on first use, holding BufferSize bytes, and the same array is
        // returned on later calls. Its contents therefore stay valid only until the next helper
        // reads into it, so callers must use the bytes before another read.
        if (Buffer == null) { Buffer = new byte[BufferSize]; }
        return Buffer;
    }
    #endregion

    #region Byte swaping methods

    private static byte[] FlipBytes16(byte[] data)
    {
        return FlipBytes(data, 2, 1);
    }

    private static byte[] FlipBytes32(byte[] data)
    {
        return FlipBytes(data, 4, 2);
    }

    private static byte[] FlipBytes64(byte[] data)
    {
        return FlipBytes(data, 8, 4);
    }

    /// <summary>
    /// Reverses the first len bytes of data in place by swapping half pairs and returns the same
    /// array. For FlipBytes32, bytes 0 and 3 swap, then 1 and 2; bytes past len are untouched.
    /// </summary>
    private static byte[] FlipBytes(byte[] data, byte len, byte half)
    {
        for (byte ii = 0; ii < half; ii++)
        {
            byte temp = data[ii];
            var floor = (byte)(len - (ii + 1));
            data[ii] = data[floor];
            data[floor] = temp;
        }

        return data;
    }

    #endregion

    /// <summary>
    /// Json is 0, and the next two members take 1 and 2 implicitly.
    /// </summary>
    public enum Format
    {
        Json = 0,
        Bson,
        ByteBson
    }

    /// <summary>
    /// Ok is 0, so a default-initialised status reads as success.
    /// </summary>
    public enum JsonMessagePackReadStatus
    {
        /// <summary>
        /// Operation completed successfully.
        /// </summary>
        Ok = 0,

        /// <summary>
        /// Byte code prefix not recognized.
        /// </summary>
        WrongByteCode,

        /// <summary>
        /// Obejct is too big.
        /// </summary>
        TooLong,

        /// <summary>
        /// Expected IPV4 or IPV6 address but got something else encoded in json.
        /// </summary>
        InvalidIPAddress,


        /// <summary>
        /// Encoded value don't look like date and time. Also check DateTimeZone.
        /// </summary>
        InvalidDateTime
    }

    #region Types

    /// <summary>
    /// The explicit byte values run from 0x01 to 0x12 without gaps. None shares 0 with Unknown, so
    /// the two cannot be told apart at run time.
    /// </summary>
    public enum BinaryObjectType : byte
    {
        /// <summary>Not a valid value</summary>
        Unknown = 0x00,
        /// <summary>Size class not computed yet (see UpdateBinaryObjectType)</summary>
        None = Unknown,
        Null = 0x01,

        /// <summary>Length 2</summary>
        String1 = 0x02,

        /// <summary>Length 3</summary>
        String2 = 0x03,

        /// <summary>Length 4</summary>
        String4 = 0x04,

        /// <summary>Length 2</summary>
        Integer1 = 0x05,

        /// <summary>Length 3</summary>
        Integer2 = 0x06,

        /// <summary>Length 5</summary>
        Integer4 = 0x07,

        /// <summary>Length 9</summary>
        Integer8 = 0x08,

        /// <summary>Length 5</summary>
        Float4 = 0x09,

        /// <summary>Length 9</summary>
        Float8 = 0x0A,

        /// <summary>Length 2 + N</summary>
        Array1 = 0x0B,

        /// <summary>Length 5 + N </summary>
        Array4 = 0x0C,

        /// <summary>Length 2</summary>
        Dictionary1 = 0x0D,

        /// <summary>Length 5</summary>
        Dictionary4 = 0x0E,

        /// <summary>Length 1</summary>
        Boolean = 0x0F,

        /// <summary>Length 2</summary>
        ByteArray1 = 0x10,

        /// <summary>Length 3</summary>
        ByteArray2 = 0x11,

        /// <summary>Length 5</summary>
        ByteArray4 = 0x12
    }

    /// <summary>
    /// Unknown is -1 and Integer starts at 0, so Max equals 10, the number of kinds from Integer to
    /// WhiteSpace.
    /// </summary>
    internal enum FindType
    {
        Unknown = -1,
        Integer = 0,
        DoubleQuote,            //"
        CurlyBracketStart,      //{
        CurlyBracketEnd,        //}
        SquareBracketStart,     //[
        SquareBracketEnd,       //]
        Null,
        True,
        False,
        WhiteSpace,
        Max
    }

    /// <summary>
    /// Here Max is an alias of TrueFalseOrNull, the last real member with value 2, not a count one
    /// past the end.
    /// </summary>
    internal enum IndexFindType
    {
        Integer = 0,
        DoubleQuoteOrBracket,
        TrueFalseOrNull,    // b,n,f
        Max = TrueFalseOrNull
    }

    /// <summary>
    /// MaxValue aliases ByteDictionary, the highest kind, so the values from Unknown to MaxValue
    /// cover every member.
    /// </summary>
    public enum ObjectType : byte
    {
        Unknown = 0x00,
        Null = 0x01,
        String = 0x02,
        Integer = 0x03,
        Float = 0x04,
        Array = 0x05,    // a list of objects IObject
        Dictionary = 0x06,    // Name:Value     Name is a string, value can be any object.
        Boolean = 0x07,   // true, false
        Binary = 0x08,   // MessagePack extension encoded as byte[] aray, not used by JSON encoding.
        ByteDictionary = 0x09,    // Byte:Value     Name is a byte, value can be any object. MessagePack extension.
        MaxValue = ByteDictionary
    }

    //Delegates for converting keys between their string form and the object they stand for.
    public delegate object ConvertStringToObjectDelegate(string key);

    public delegate string ConvertObjectToStringDelegate(object key);

    /// <summary>
    /// Only Ascii and AsciiNoEscaped have values of their own, 1 and 2. Every other name is an
    /// alias of Any, so those names compare equal to Any and to each other.
    /// </summary>
    public enum StringType
    {
        /// <summary>
        /// Don't check, emit proper JSON anyway.
        /// </summary>
        Any = 0,
        Undefined = Any, // spelling used by callers

        /// <summary>
        /// Force ASCII only string and validate against CPrintAscii. Performance impact! Whole string must be validated.
        /// </summary>
        Ascii,

        /// <summary>
        /// Forse ASCII only string iws validated and will fail on control characters.
        /// </summary>
        AsciiNoEscaped,

        None = Any, // spelling used by callers
        // spellings of the back-end data objects: no character check
        Auto = Any, Content = Any, Dictionary = Any, Full = Any, IgnoreWhenNotAlone = Any, Json = Any, NotSpecified = Any,
        QuotationMark = Any, Single = Any, Strict = Any,
        Decoded = Any, Escaped = Any, QuotedOnly = Any, // spellings of the Hawk synthetic library (009)
    }

    #endregion
}
