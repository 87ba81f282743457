/*
 * Stores a fixed set of bits packed into a byte array. Bit i lives in byte i/8 under the mask 1 <<
 * (i%8), least significant bit first. The int and BitArray constructors and the Randomize
 * overloads round the requested bit count up to whole bytes, so BitLength is always the byte count
 * times eight, and the spare high bits of the last byte start at zero. Get, Set and the indexer
 * share one bounds check on the byte index, and the counting and highest-bit queries use two byte
 * lookup tables built once in the static constructor. Copying the struct value shares the same
 * array, while the copy constructor and Clone allocate a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Utility
{
	public struct BitArrayStruct : IBinaryReaderWriter, ICloneable, IComparable<BitArrayStruct>, IEquatable<BitArray>, IEquatable<BitArrayStruct>, IRandomize
	{
		public const string ClassName = "BitArrayStruct";

		/// <summary>
		/// These key strings are given to the two static parameters below, which the Randomize
		/// overloads pass to RandomizeUtility together with the caller's dictionary.
		/// </summary>
		public const string RandomizeBitKey = ClassName + ".Bit";
		public const string RandomizeBitLengthKey = ClassName + ".BitLength";

		private static RandomizeParameter RandomizeBit;
		private static RandomizeParameter RandomizeBitLength;

		private const int MinBitLength = 1;
		private const int MaxBitLength = 2147483647; // 2 ^ 31 - 1

		// This is a static lookup table that allows us to compute the number of set bits for any byte pattern.
		private static readonly byte[] ByteArrayToBitsLookup;

		/// <summary>
		/// Holds the index of the highest set bit for each byte value (the floor of log2), e.g.
		/// 0x28 = 40 maps to 5. Entry 0 stays 0 and is never read, because GetMaxBitSet skips zero
		/// bytes.
		/// </summary>
		private static readonly byte[] ByteToMaxBitLookup;

		/// <summary>
		/// A default value has a null array: Length and BitLength read as 0, and any Get or Set
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		private byte[] _array;

		public int BitLength => (_array?.Length ?? 0) << 3;

		public int Length => _array?.Length ?? 0;

		static BitArrayStruct()
		{
			RandomizeBit = new BooleanRandomizeParameter(RandomizeBitKey);
			RandomizeBitLength = new RandomizeParameter(RandomizeBitLengthKey, 4, 8, 16, 32, 64, 128, 256, 512, 1024);

			ByteArrayToBitsLookup = new byte[256];
			for (var i = 0; i < 256; i++)
			{
				// Adds each of the eight bits of i, shifted down to 0 or 1, to give its set-bit
				// count: i = 0xB5 (10110101) yields 5.
				ByteArrayToBitsLookup[i] = (byte)((i & 1) + ((i & 2) >> 1) + ((i & 4) >> 2) + ((i & 8) >> 3) + ((i & 16) >> 4) + ((i & 32) >> 5) + ((i & 64) >> 6) + ((i & 128) >> 7));
			}

			// 20190619 Our own lookup table
			ByteToMaxBitLookup = new byte[256];
			ByteToMaxBitLookup[1] = 0;
			ByteToMaxBitLookup[2] = 1;
			ByteToMaxBitLookup[3] = 1;
			for (var i = 4; i < 8; i++) ByteToMaxBitLookup[i] = 2;
			for (var i = 8; i < 16; i++) ByteToMaxBitLookup[i] = 3;
			for (var i = 16; i < 32; i++) ByteToMaxBitLookup[i] = 4;
			for (var i = 32; i < 64; i++) ByteToMaxBitLookup[i] = 5;
			for (var i = 64; i < 128; i++) ByteToMaxBitLookup[i] = 6;
			for (var i = 128; i < 256; i++) ByteToMaxBitLookup[i] = 7;
		}

		/// <summary>
		/// Throws for bitLength below 1. bitLength 9 gives last index 8 and byte index 1, so two
		/// bytes are allocated and BitLength reports 16.
		/// </summary>
		public BitArrayStruct(int bitLength)
		{
			if (bitLength < MinBitLength || bitLength > MaxBitLength)
			{
				throw new ArgumentException("Invalid bit-length");
			}

			// Since you always start indexing from 0, if bitLength = 9, index from 0 to 8,
			// so arrayIndex = bitIndex/8
			int arrayLength = 1 + ConvertBitArrayIndexToArrayIndex(bitLength - 1);

			_array = new byte[arrayLength];
		}

		/// <summary>
		/// Copies the bytes so later changes to the caller's array don't reach this value. An empty
		/// array gives bitLength 0 and is rejected.
		/// </summary>
		public BitArrayStruct(byte[] array)
		{
			if (array == null)
			{
				throw new ArgumentNullException("bytes");
			}

			int arrayLength = array.Length;
			int bitLength = arrayLength << 3;

			if (bitLength < MinBitLength || bitLength > MaxBitLength)
			{
				throw new ArgumentException("Invalid bit-length");
			}

			_array = new byte[arrayLength];
			Array.Copy(array, _array, arrayLength);
		}

		/// <summary>
		/// Allocates a new array of the same byte length and copies into it, so the two values no
		/// longer share storage.
		/// </summary>
		public BitArrayStruct(BitArrayStruct other)
		{
			int arrayLength = other.Length;
			_array = new byte[arrayLength];
			Array.Copy(other._array, _array, arrayLength);
		}

		/// <summary>
		/// Rounds other.Length up to whole bytes and copies bit by bit through Set. A 10-bit
		/// BitArray yields two bytes whose bits 10 to 15 stay zero.
		/// </summary>
		public BitArrayStruct(BitArray other)
		{
			int bitLength = other.Length;

			if (bitLength < MinBitLength || bitLength > MaxBitLength)
			{
				throw new ArgumentException("Invalid bit-length");
			}

			int arrayLength = 1 + ConvertBitArrayIndexToArrayIndex(bitLength - 1);
			_array = new byte[arrayLength];
			for (var i = 0; i < bitLength; i++)
			{
				Set(i, other[i]);
			}
		}

		private static int ConvertBitArrayIndexToArrayIndex(int index)
		{
			return index >> 3; // index / 8
		}

		/// <summary>
		/// Gives the bit mask within the byte: index 13 gives 13 % 8 = 5, so mask 0x20.
		/// </summary>
		private static byte ConvertBitArrayIndexToByteValue(int index)
		{
			return (byte)(1 << (index % 8));
		}

		public bool this[int index]
		{
			get { return Get(index); }
			set { Set(index, value); }
		}

		public object Clone()
		{
			return new BitArrayStruct(this);
		}

		/// <summary>
		/// Orders by byte count first, so a 2-byte value sorts before any 3-byte one. Equal counts
		/// fall back to the first differing byte, compared as unsigned values from index 0 upward,
		/// and equal bytes give 0.
		/// </summary>
		public int CompareTo(BitArrayStruct other)
		{
			// Compare length first so we don't have to compare the whole sequence
			int retVal = Length;

			var nRetVal = retVal.CompareTo(other.Length);
			if (nRetVal == 0)
			{
				for (int i = 0, len = Length; i < len; i++)
				{
					nRetVal = _array[i].CompareTo(other._array[i]);
					if (nRetVal != 0)
					{
						break;
					}
				}

				retVal = nRetVal;
			}
			else
			{
				retVal = nRetVal;
			}

			return retVal;
		}

		/// <summary>
		/// Writes the byte count as an Int32 followed by the raw bytes, which is the layout Read
		/// expects.
		/// </summary>
		public void Write(BinaryWriter writer)
		{
			var length = Length;
			writer.Write(length);
			for (var i = 0; i < length; i++)
			{
				writer.Write(_array[i]);
			}
		}

		/// <summary>
		/// Reuses the existing array when the stored length matches and otherwise allocates one. A
		/// reused array may be shared with struct copies, and those copies see the new bytes too.
		/// </summary>
		public void Read(BinaryReader reader)
		{
			int length = reader.ReadInt32();
			if (length != (_array?.Length ?? 0))
			{
				_array = new byte[length];
			}
			for (var i = 0; i < length; i++)
			{
				_array[i] = reader.ReadByte();
			}
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Picks a bit length through RandomizeUtility and the RandomizeBitLength parameter,
			// then fills the bits through the overload below.
			Randomize(parameters, RandomizeUtility.RandomInt(parameters, RandomizeBitLength));
		}

		public void Randomize(IDictionary<string, RandomizeParameter> parameters, int bitLength)
		{
			// Clamps into [1, int.MaxValue] instead of throwing, then allocates a fresh array,
			// which drops the old contents and any sharing with copies. bitLength 12 gives two
			// bytes, and bits 12 to 15 stay zero because only the first 12 are drawn.
			bitLength = Math.Max(MinBitLength, Math.Min(MaxBitLength, bitLength));
			int arrayLength = 1 + ConvertBitArrayIndexToArrayIndex(bitLength - 1);
			_array = new byte[arrayLength];
			for (var i = 0; i < bitLength; i++)
			{
				Set(i, RandomizeUtility.RandomBoolean(parameters, RandomizeBit));
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is BitArrayStruct)
			{
				var other = (BitArrayStruct)obj;
				return Equals(other);
			}

			return false;
		}

		public bool Equals(BitArrayStruct other)
		{
			return ObjectUtility.Equals(_array, other._array);
		}

		public bool Equals(BitArray other)
		{
			var bitLength = other.Length;
			// Byte counts must match after rounding other.Length up, and then only the first
			// other.Length bits are compared. A 2-byte value equals a 12-bit BitArray when those
			// 12 bits agree, whatever bits 12 to 15 hold.
			bool found = Length == 1 + ConvertBitArrayIndexToArrayIndex(bitLength - 1);
			if (found)
			{
				for (var i = 0; i < bitLength; i++)
				{
					var a = Get(i);
					var b = other[i];
					if (a != b)
					{
						found = false;
						break;
					}
				}
			}

			return found;
		}

		public override int GetHashCode()
		{
			int hashCode = 0;
			for (int i = 0, len = Length; i < len; i++)
			{
				// Folds the bytes in order with multiplier 23, so both content and position affect
				// the hash. An empty or null array hashes to 0.
				hashCode = hashCode * 23 + _array[i].GetHashCode();
			}

			return hashCode;
		}

		public BitArray ToBitArrayObject()
		{
			// BitArray reads each byte least significant bit first, matching this layout, so the
			// result has BitLength bits, padding bits included.
			return new BitArray(_array);
		}

		public bool Get(int index)
		{
			// A negative index shifts to a negative byte index and is rejected by the same check.
			int arrayIndex = ConvertBitArrayIndexToArrayIndex(index);
			if (arrayIndex < 0 || arrayIndex >= Length)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			return (_array[arrayIndex] & ConvertBitArrayIndexToByteValue(index)) != 0;
		}

		public byte[] GetBytes()
		{
			var length = Length;
			var bytes = new byte[length];
			Array.Copy(_array, bytes, length);
			return bytes;
		}

		/// <summary>
		/// With startBit 0, whole bytes are counted through the lookup table, so padding bits set
		/// in the last byte are counted too.
		/// </summary>
		public int GetCountSet(int startBit = 0) // [0; BitLength)
		{
			if (startBit > 0)
			{
				return GetCountSet(startBit, BitLength);
			}

			int retVal = 0;

			var nLen = Length;
			// The loop runs over whole bytes, so a start above 0 is counted by the ranged
			// overload above instead.
			for (var i = startBit; i < nLen; i++)
			{
				retVal += ByteArrayToBitsLookup[_array[i]]; // A static lookup of raw bits
			}
			return retVal;
		}

		/// <summary>
		/// isEndInclusive turns [start, end] into [start, end+1), so the end check below applies
		/// after that increment.
		/// </summary>
		public int GetCountSet(int startBit, int endBit, bool isEndInclusive = false) // [start; end), [start; end]
		{
			if (isEndInclusive)
			{
				endBit++;
			}

			if (startBit < 0) throw new ArgumentOutOfRangeException(nameof(startBit));
			if (endBit > BitLength) throw new ArgumentOutOfRangeException(nameof(endBit));

			if (startBit >= endBit)
			{
				return 0;
			}

			var startByteIndex = startBit >> 3;
			var endByteIndex = endBit >> 3;
			var retVal = 0;

			var startModByteIndex = startBit % 8;
			var endModByteIndex = endBit % 8;
			// Example startBit 3, endBit 13: the start and end bytes differ, so bits 3 to 7 of
			// byte 0 and bits 0 to 4 of byte 1 are tested one by one, and no whole byte lies
			// between them.
			if (startByteIndex == endByteIndex)
			{
				var value = _array[startByteIndex];
				for (var i = startModByteIndex; i < endModByteIndex; i++)
				{
					if ((value & (1 << i)) > 0)
					{
						retVal++;
					}
				}
			}
			else
			{
				{
					var value = _array[startByteIndex];
					for (var i = startModByteIndex; i < 8; i++)
					{
						if ((value & (1 << i)) > 0)
						{
							retVal++;
						}
					}
				}

				// When endBit equals BitLength, endByteIndex is one past the array and
				// endModByteIndex is 0, so there is no partial end byte to read.
				if (endByteIndex < Length)
				{
					var value = _array[endByteIndex];
					for (var i = 0; i < endModByteIndex; i++)
					{
						if ((value & (1 << i)) > 0)
						{
							retVal++;
						}
					}
				}

				// Bytes strictly between the two partial ones are counted whole through the lookup
				// table.
				for (var i = startByteIndex + 1; i < endByteIndex; i++)
				{
					retVal += ByteArrayToBitsLookup[_array[i]];
				}
			}
			return retVal;
		}

		public int GetCountUnset() // [0; BitLength)
		{
			return BitLength - GetCountSet();
		}

		public int GetCountUnset(int startBit, int endBit, bool isEndInclusive = false) // [start; end), [start; end]
		{
			if (isEndInclusive)
			{
				endBit++;
			}

			if (startBit < 0) throw new ArgumentOutOfRangeException(nameof(startBit));
			if (endBit > BitLength) throw new ArgumentOutOfRangeException("endBit");

			if (startBit >= endBit)
			{
				return 0;
			}

			// Returns the range length minus the set bits. The bounds were already checked here,
			// and GetCountSet receives the adjusted exclusive end.
			return (endBit - startBit) - GetCountSet(startBit, endBit);
		}

		/// <summary>
		/// Scans bytes from the highest index down and returns the byte index times 8 plus the top
		/// bit of the first nonzero byte: 0x12 at index 2 gives 16 + 4 = 20. Returns -1 when no bit
		/// is set or the array is empty or null.
		/// </summary>
		public int GetMaxBitSet()
		{
			var nLen = Length;
			for (var i = nLen - 1; i >= 0; i--)
			{
				var nModSum = _array[i];
				if (nModSum > 0)
				{
					return (i << 3) + ByteToMaxBitLookup[nModSum];
				}
			}

			return -1;
		}

		// Bitwise And of two equal-sized BitArrays
		public void BitWiseAnd(BitArrayStruct a, BitArrayStruct b)
		{
			// Works over the shortest of the three byte lengths, and bytes of this value past that
			// length are left unchanged. The result may be written into a or b itself, since each
			// byte is read before it is written.
			var len = Math.Min(Length, Math.Min(a.Length, b.Length));
			for (var i = 0; i < len; i++)
			{
				_array[i] = (byte)(a._array[i] & b._array[i]);
			}
		}

		// Bitwise Or of two equal-sized BitArrays
		public void BitWiseOr(BitArrayStruct a, BitArrayStruct b)
		{
			var len = Math.Min(Length, Math.Min(a.Length, b.Length));
			for (var i = 0; i < len; i++)
			{
				_array[i] = (byte)(a._array[i] | b._array[i]);
			}
		}

		// Bitwise Xor of two equal-sized BitArrays
		public void BitWiseXor(BitArrayStruct a, BitArrayStruct b)
		{
			var len = Math.Min(Length, Math.Min(a.Length, b.Length));
			for (var i = 0; i < len; i++)
			{
				_array[i] = (byte)(a._array[i] ^ b._array[i]);
			}
		}

		public void Clear()
		{
			if (_array != null)
			{
				Array.Clear(_array, 0, _array.Length);
			}
		}

		/// <summary>
		/// Sets every byte to 0xff, including padding bits above the bit length requested at
		/// construction, which GetCountSet then counts.
		/// </summary>
		public void Mask()
		{
			var length = Length;
			for (var i = 0; i < length; i++)
			{
				_array[i] = 0xff;
			}
		}

		public void Set(int index, bool value)
		{
			int arrayIndex = ConvertBitArrayIndexToArrayIndex(index);
			if (arrayIndex < 0 || arrayIndex >= Length)
			{
				throw new ArgumentOutOfRangeException("index");
			}

			var bValue = ConvertBitArrayIndexToByteValue(index);
			if (value)
			{
				_array[arrayIndex] |= bValue;
			}
			else
			{
				// Clears the single bit by ANDing with the inverted mask, leaving the other seven
				// bits of the byte untouched.
				_array[arrayIndex] &= (byte)~bValue;
			}
		}
	}
}
