/*
 * Reads and writes a compact binary format through extension methods on BinaryWriter and
 * BinaryReader, with no type tags on the wire, so every Write call needs the Read call of the same
 * width, made in the same order. Strings, byte blobs, arrays, lists, collections and dictionaries
 * carry a length prefix of one, two or four bytes. Nullable values and objects carry a presence
 * flag. Dictionary writers store only values unless keys are written explicitly, and the readers
 * rebuild keys from the values. Readers size new collections from the bytes left in the stream,
 * and string encoding and decoding share one scratch buffer per thread. The file also has
 * variable-width counters, compressed blobs, DateTime and TimeSpan layouts of set precision, and
 * binary XML through DataContractSerializer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.IO
{
	/// <summary>
	/// A value written with a one-byte helper must be read with the one-byte reader. Reading it
	/// with the two-byte one takes an extra byte as part of the count, and every later field is
	/// then misread.
	/// </summary>
	public static class BinaryFileUtility
	{
		/// <summary>
		/// Marker byte expected after a header. WriteEndOfHeader and ReadEndOfHeader without an
		/// argument use the literal 10, which equals this value. Changing the constant alone
		/// therefore does not change what those overloads write or expect.
		/// </summary>
		public const byte EndOfHeader = 0x0A;

		/// <summary>
		/// Record marker, read and written as the literal 10 by the overloads that take no
		/// argument, just as the header marker is.
		/// </summary>
		public const byte EndOfRecord = 0x0A;

		/// <summary>
		/// Headroom multiplier for dictionaries created by the ref readers: the capacity becomes 1
		/// + (int)(1.5 * n), where n is the count capped by GetInitialCapacity.
		/// </summary>
		internal const double DictionaryScaleFactor = 1.5;

		/// <summary>
		/// Composite format filled with the method name and the largest allowed count.
		/// WriteVarBinary2Compressed formats it with the invariant culture, so the message does not
		/// depend on the current locale.
		/// </summary>
		private const string FormatOverflowException = "The 'BinaryFileUtility.{0}' method cannot accept data that is larger than {1} items long.";

		/// <summary>
		/// The compressed writers compress inputs of 350 bytes or more and store anything smaller
		/// as it is. A 349-byte array is written raw with the flag false.
		/// </summary>
		private const int MinLengthToApplyCompression = 350;

		/// <summary>
		/// Size of the per-thread scratch buffer. It is also the cap GetInitialCapacity applies
		/// when the stream cannot seek and its remaining length is unknown.
		/// </summary>
		private const int SmallBufferSize = 4096;

		/// <summary>
		/// A char encodes to at most three UTF-8 bytes, so a 2048-char string can need 6144 bytes,
		/// more than the 4096-byte buffer. GetUTF8Bytes catches that case and allocates a new array
		/// instead.
		/// </summary>
		private const int MaxStringSizeToUseBuffer = 2048;

		/// <summary>
		/// Largest forward distance that FastReadSeek covers by reading and discarding bytes
		/// instead of calling Seek.
		/// </summary>
		private const int FastSeekBufferSize = 65536;

		/// <summary>
		/// Created lazily by FastReadSeek and kept for the life of the process. Its contents are
		/// never read back.
		/// </summary>
		private static byte[] _fastSeekBuffer;

		/// <summary>
		/// String writes, string reads and ReadIPAddress for IPAddressStruct all use this buffer.
		/// Bytes placed in it last only until the next such call on the same thread, so callers
		/// must copy or decode them first.
		/// </summary>
		[ThreadStatic]
		private static byte[] _smallBuffer;

		/// <summary>
		/// Writes the one-byte marker that ReadEndOfHeader checks. The overload with an argument
		/// lets a format pick another marker, and both sides must then pass the same byte.
		/// </summary>
		public static void WriteEndOfHeader(this BinaryWriter writer)
		{
			writer.Write((byte)10);
		}

		public static void WriteEndOfHeader(this BinaryWriter writer, byte endOfHeader)
		{
			writer.Write(endOfHeader);
		}

		/// <summary>
		/// Writes the record marker that ReadEndOfRecord checks. As with the header, a custom
		/// marker must be given to both the writer and the reader.
		/// </summary>
		public static void WriteEndOfRecord(this BinaryWriter writer)
		{
			writer.Write((byte)10);
		}

		public static void WriteEndOfRecord(this BinaryWriter writer, byte endOfRecord)
		{
			writer.Write(endOfRecord);
		}

		/// <summary>
		/// A boolean presence flag comes first so that ReadObject can restore null. After it, the
		/// object's own Write decides the layout, and its Read must consume exactly what it wrote.
		/// </summary>
		public static void WriteObject(this BinaryWriter writer, IBinaryWriter data)
		{
			var hasData = (data != null);
			writer.Write(hasData);
			if (hasData)
			{
				data.Write(writer);
			}
		}

		/// <summary>
		/// Writes a one-byte length, then the bytes. lengthToWrite overrides data.Length, which
		/// lets callers write part of a larger buffer. Null data with no lengthToWrite gives a
		/// single 0 byte, which ReadVarBinary1 turns back into null.
		/// </summary>
		public static void WriteVarBinary1(this BinaryWriter writer, byte[] data, int? lengthToWrite = null)
		{
			const int max = byte.MaxValue;
			// The length is silently capped at 255, and data is truncated to match. Example: a
			// 300-byte array writes a prefix of 255 followed by its first 255 bytes.
			var len = (byte)Math.Min(max, lengthToWrite ?? data?.Length ?? 0);

			writer.Write(len);

			if (len > 0)
			{
				// When lengthToWrite is given, data must hold at least len bytes. The string
				// writers pass a shared buffer that may be longer than the payload.
				writer.Write(data, 0, len);
			}
		}

		/// <summary>
		/// Same layout as WriteVarBinary1 but with a two-byte little-endian ushort length, for
		/// payloads of up to 65535 bytes.
		/// </summary>
		public static void WriteVarBinary2(this BinaryWriter writer, byte[] data, int? lengthToWrite = null)
		{
			const int max = ushort.MaxValue;
			// The length is capped at 65535, and longer data is truncated without error.
			var len = (ushort)Math.Min(max, lengthToWrite ?? data?.Length ?? 0);

			writer.Write(len);

			if (len > 0)
			{
				writer.Write(data, 0, len);
			}
		}

		/// <summary>
		/// Four-byte signed length, read back by ReadVarBinary4 or ReadVarString4. Those readers
		/// check the length against a seekable stream before they allocate.
		/// </summary>
		public static void WriteVarBinary4(this BinaryWriter writer, byte[] data, int? lengthToWrite = null)
		{
			// No cap applies here. A negative lengthToWrite writes a negative prefix and no data.
			var len = lengthToWrite ?? data?.Length ?? 0;

			writer.Write(len);

			if (len > 0)
			{
				writer.Write(data, 0, len);
			}
		}

		/// <summary>
		/// Encodes value as UTF-8 with a one-byte length. The cap applies to encoded bytes, not
		/// chars, so a 200-char string of two-byte characters needs 400 bytes, loses its tail, and
		/// the cut can fall inside a multi-byte character.
		/// </summary>
		public static void WriteVarString1(this BinaryWriter writer, string value)
		{
			// data may be the thread's shared small buffer, valid only until the next call on this
			// thread. len, not data.Length, gives the payload size.
			var (data, len) = GetUTF8Bytes(value);
			WriteVarBinary1(writer, data, len);
		}

		/// <summary>
		/// Two-byte length variant. The UTF-8 byte count, not the char count, must stay within
		/// 65535 for the string to come back whole.
		/// </summary>
		public static void WriteVarString2(this BinaryWriter writer, string value)
		{
			var (data, len) = GetUTF8Bytes(value);
			WriteVarBinary2(writer, data, len);
		}

		/// <summary>
		/// Four-byte length variant with no cap on the encoded size. Strings over 2048 chars bypass
		/// the shared buffer and get their own array.
		/// </summary>
		public static void WriteVarString4(this BinaryWriter writer, string value)
		{
			var (data, len) = GetUTF8Bytes(value);
			WriteVarBinary4(writer, data, len);
		}

		/// <summary>
		/// When the source has more than 255 elements, only the first 255 are written. The count
		/// byte always matches the number of items that follow.
		/// </summary>
		public static void WriteArray1<T>(this BinaryWriter writer, T[] array) where T : IBinaryWriter
		{
			// count stays 0 for a null array, so only the zero byte is written, and ReadArray1
			// gives back null, not an empty array.
			byte count = 0;
			var useMax = false;
			if (array != null)
			{
				if (255 >= array.Length)
				{
					count = (byte)array.Length;
				}
				else
				{
					count = 255;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteArray(writer, array);
				}
				else
				{
					// The max overload stops after count items, so the prefix and the payload stay
					// consistent.
					WriteArray(writer, array, count);
				}
			}
		}

		/// <summary>
		/// Two-byte count. Arrays over 65535 elements are cut to their first 65535, following the
		/// same rule as WriteArray1.
		/// </summary>
		public static void WriteArray2<T>(this BinaryWriter writer, T[] array) where T : IBinaryWriter
		{
			ushort count = 0;
			var useMax = false;
			if (array != null)
			{
				if (65535 >= array.Length)
				{
					count = (ushort)array.Length;
				}
				else
				{
					count = 65535;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteArray(writer, array);
				}
				else
				{
					WriteArray(writer, array, count);
				}
			}
		}

		/// <summary>
		/// Four-byte count with no cap. Elements follow back to back with no separators, each laid
		/// out by its own Write, so the reader must know T to find where each one ends.
		/// </summary>
		public static void WriteArray4<T>(this BinaryWriter writer, T[] array) where T : IBinaryWriter
		{
			// A null array writes count 0, and the reader then gives back null rather than an
			// empty array.
			var count = (array != null) ? array.Length : 0;
			writer.Write(count);
			if (0 < count)
			{
				WriteArray(writer, array);
			}
		}

		/// <summary>
		/// Collection form of WriteArray1. When the collection is capped, the 255 items kept are
		/// the first 255 its enumerator yields, so the order of an unordered collection decides
		/// which items survive.
		/// </summary>
		public static void WriteCollection1<T>(this BinaryWriter writer, ICollection<T> collection) where T : IBinaryWriter
		{
			byte count = 0;
			var useMax = false;

			if (collection != null)
			{
				if (255 >= collection.Count)
				{
					count = (byte)collection.Count;
				}
				else
				{
					count = 255;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteCollection(writer, collection);
				}
				else
				{
					WriteCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// CalcUshortCountMax applies the same capping as WriteArray2: a count of up to 65535, and
		/// a flag telling the helper to stop early.
		/// </summary>
		public static void WriteCollection2<T>(this BinaryWriter writer, ICollection<T> collection) where T : IBinaryWriter
		{
			CalcUshortCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteCollection(writer, collection);
				}
				else
				{
					WriteCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// Writes a one-byte count, then four bytes per int. ReadIntList1 reads it back as a new
		/// List&lt;int&gt;, not into the original collection type.
		/// </summary>
		public static void WriteIntCollection1(this BinaryWriter writer, ICollection<int> collection)
		{
			CalcByteCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteIntCollection(writer, collection);
				}
				else
				{
					WriteIntCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// Two-byte count of ints, read back by ReadIntList2.
		/// </summary>
		public static void WriteIntCollection2(this BinaryWriter writer, ICollection<int> collection)
		{
			CalcUshortCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteIntCollection(writer, collection);
				}
				else
				{
					WriteIntCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// Takes a List&lt;long&gt;, while the other one-byte writers take an ICollection. Each
		/// element costs eight bytes, and ReadLongList1 reads them back.
		/// </summary>
		public static void WriteLongCollection1(this BinaryWriter writer, List<long> collection)
		{
			CalcByteCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteLongCollection(writer, collection);
				}
				else
				{
					WriteLongCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// One-byte count followed by raw bytes, one per element, read back by ReadByteList1.
		/// </summary>
		public static void WriteByteCollection1(this BinaryWriter writer, ICollection<byte> collection)
		{
			CalcByteCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteByteCollection(writer, collection);
				}
				else
				{
					WriteByteCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// One-byte count, then two bytes per short. ReadShortList1 reads it back as a list and
		/// ReadShortHashSet1 as a set.
		/// </summary>
		public static void WriteShortCollection1(this BinaryWriter writer, ICollection<short> collection)
		{
			CalcByteCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteShortCollection(writer, collection);
				}
				else
				{
					WriteShortCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// ushort count, then eight bytes per long, read back by ReadLongList2.
		/// </summary>
		public static void WriteLongCollection2(this BinaryWriter writer, ICollection<long> collection)
		{
			CalcUshortCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteLongCollection(writer, collection);
				}
				else
				{
					WriteLongCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// Int count. The helper receives count as its max, and because count equals the collection
		/// size, the cap never stops the loop early. ReadLongList4 reads the result back.
		/// </summary>
		public static void WriteLongCollection4(this BinaryWriter writer, ICollection<long> collection)
		{
			// Unlike the other writers, a null collection throws here. An empty collection writes
			// only the zero count.
			var count = collection.Count;

			writer.Write(count);
			WriteLongCollection(writer, collection, count);
		}

		/// <summary>
		/// ushort count, then two bytes per short, read back by ReadShortList2.
		/// </summary>
		public static void WriteShortCollection2(this BinaryWriter writer, ICollection<short> collection)
		{
			CalcUshortCountMax(collection, out var count, out var useMax);

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteShortCollection(writer, collection);
				}
				else
				{
					WriteShortCollection(writer, collection, count);
				}
			}
		}

		/// <summary>
		/// Four-byte count with no cap. Pairs with ReadCollection4, which clears the target
		/// collection before adding items.
		/// </summary>
		public static void WriteCollection4<T>(this BinaryWriter writer, ICollection<T> collection) where T : IBinaryWriter
		{
			var count = (collection != null) ? collection.Count : 0;
			writer.Write(count);
			if (0 < count)
			{
				WriteCollection(writer, collection);
			}
		}

		/// <summary>
		/// Each key is the same object as its value, so only values are written, and
		/// ReadDictionary1&lt;T&gt; uses each object it reads as both key and value.
		/// </summary>
		public static void WriteDictionary1<T>(this BinaryWriter writer, IDictionary<T, T> dictionary) where T : IBinaryWriter
		{
			WriteDictionary1<T, T>(writer, dictionary);
		}

		/// <summary>A sorted dictionary whose values carry their keys: the same form as WriteDictionary1 (count byte, then the values).</summary>
		public static void WriteDictionary<TKey, TValue>(this BinaryWriter writer, SortedDictionary<TKey, TValue> dictionary) where TValue : IBinaryWriter
		{
			// The explicit type arguments send the call to the IDictionary overload, which writes
			// the count byte and then the values.
			WriteDictionary1<TKey, TValue>(writer, dictionary);
		}

		/// <summary>
		/// One-byte count, then values only. The reader must be able to derive each key from its
		/// value, which ReadDictionary1&lt;TKey, TValue&gt; does through IKey.Key.
		/// </summary>
		public static void WriteDictionary1<TKey, TValue>(this BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TValue : IBinaryWriter
		{
			byte count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (255 >= dictionary.Count)
				{
					count = (byte)dictionary.Count;
				}
				else
				{
					count = 255;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionary(writer, dictionary);
				}
				else
				{
					WriteDictionary(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// Writes each key and then its value, both through IBinaryWriter, so neither has to carry
		/// the other. Pairs with ReadDictionaryKeyValue1.
		/// </summary>
		public static void WriteDictionaryKeyValue1<TKey, TValue>(this BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryWriter where TValue : IBinaryWriter
		{
			byte count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (255 >= dictionary.Count)
				{
					count = (byte)dictionary.Count;
				}
				else
				{
					count = 255;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionaryKeyValue(writer, dictionary);
				}
				else
				{
					WriteDictionaryKeyValue(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// String-keyed form. Each key is written as a VarString2 before its value, to match
		/// ReadDictionary1&lt;T&gt; for IDictionary&lt;string, T&gt;.
		/// </summary>
		public static void WriteDictionary1<T>(this BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			byte count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (255 >= dictionary.Count)
				{
					count = (byte)dictionary.Count;
				}
				else
				{
					count = 255;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionary(writer, dictionary);
				}
				else
				{
					WriteDictionary(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// Same as the string-keyed WriteDictionary1 but with one-byte key lengths, which saves a
		/// byte per key. Read it with ReadDictionarySmallKey1.
		/// </summary>
		public static void WriteDictionarySmallKey1<T>(this BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			byte count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (255 >= dictionary.Count)
				{
					count = (byte)dictionary.Count;
				}
				else
				{
					count = 255;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionarySmallKey(writer, dictionary);
				}
				else
				{
					WriteDictionarySmallKey(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// Reads the Int16 count that WriteDictionary2 writes for string-to-double maps. An
		/// existing dictionary is cleared and refilled in place, and a null one is created.
		/// </summary>
		public static void ReadDictionary2(this BinaryReader reader, ref Dictionary<string, double> dictionary)
		{
			var count = reader.ReadInt16();
			// A count of zero or less leaves the passed dictionary untouched rather than clearing
			// it.
			if (0 < count)
			{
				if (dictionary == null)
				{
					// The capacity comes straight from the count. An Int16 count is at most 32767,
					// which bounds the allocation without GetInitialCapacity.
					dictionary = new Dictionary<string, double>(count);
				}
				else
				{
					dictionary.Clear();
				}

				for (short index = 0; index < count; ++index)
				{
					// Keys use BinaryReader.ReadString, matching the 7-bit length prefix that
					// WriteDictionary2 wrote with BinaryWriter.Write(string).
					var key = reader.ReadString();
					var value = reader.ReadDouble();
					// Add is used rather than the indexer, so a duplicate key in the data throws
					// ArgumentException and leaves the dictionary partly filled.
					dictionary.Add(key, value);
				}
			}
		}

		public static void WriteDictionary2(this BinaryWriter writer, Dictionary<string, double> dictionary)
		{
			// The count is cast to short. With more than 32767 entries it turns negative, the body
			// is skipped, and the reader sees a non-positive count.
			var count = (short)(dictionary?.Count ?? 0);
			writer.Write(count);
			if (0 < count)
			{
				// Keys go through BinaryWriter.Write(string), which uses a 7-bit-encoded length,
				// not the VarString prefixes used elsewhere. A null key throws.
				foreach (var pair in dictionary)
				{
					writer.Write(pair.Key);
					writer.Write(pair.Value);
				}
			}
		}

		/// <summary>
		/// Int32-valued twin of the double reader above, with the same count, clearing and Add
		/// rules.
		/// </summary>
		public static void ReadDictionary2(this BinaryReader reader, ref Dictionary<string, int> dictionary)
		{
			var count = reader.ReadInt16();
			if (0 < count)
			{
				if (dictionary == null)
				{
					dictionary = new Dictionary<string, int>(count);
				}
				else
				{
					dictionary.Clear();
				}

				for (short index = 0; index < count; ++index)
				{
					var key = reader.ReadString();
					var value = reader.ReadInt32();
					dictionary.Add(key, value);
				}
			}
		}

		/// <summary>
		/// Int32-valued twin of the double writer above: short count, then a ReadString-compatible
		/// key and four bytes per value.
		/// </summary>
		public static void WriteDictionary2(this BinaryWriter writer, Dictionary<string, int> dictionary)
		{
			var count = (short)(dictionary?.Count ?? 0);
			writer.Write(count);
			if (0 < count)
			{
				foreach (var pair in dictionary)
				{
					writer.Write(pair.Key);
					writer.Write(pair.Value);
				}
			}
		}

		/// <summary>
		/// Values double as keys, so only values are written after a ushort count.
		/// </summary>
		public static void WriteDictionary2<T>(this BinaryWriter writer, IDictionary<T, T> dictionary) where T : IBinaryWriter
		{
			WriteDictionary2<T, T>(writer, dictionary);
		}

		/// <summary>
		/// ushort count, then values only. Dictionaries over 65535 entries are cut to the first
		/// 65535 values the enumerator yields.
		/// </summary>
		public static void WriteDictionary2<TKey, TValue>(this BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TValue : IBinaryWriter
		{
			ushort count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (65535 >= dictionary.Count)
				{
					count = (ushort)dictionary.Count;
				}
				else
				{
					count = 65535;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionary(writer, dictionary);
				}
				else
				{
					WriteDictionary(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// ushort count, then the key and value of each entry, each through its own Write.
		/// </summary>
		public static void WriteDictionaryKeyValue2<TKey, TValue>(this BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryWriter where TValue : IBinaryWriter
		{
			ushort count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (65535 >= dictionary.Count)
				{
					count = (ushort)dictionary.Count;
				}
				else
				{
					count = 65535;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionaryKeyValue(writer, dictionary);
				}
				else
				{
					WriteDictionaryKeyValue(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// ushort count, with keys written as VarString2 before each value.
		/// </summary>
		public static void WriteDictionary2<T>(this BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			ushort count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (65535 >= dictionary.Count)
				{
					count = (ushort)dictionary.Count;
				}
				else
				{
					count = 65535;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionary(writer, dictionary);
				}
				else
				{
					WriteDictionary(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// ushort count, with keys written as VarString1, so each key is limited to 255 UTF-8
		/// bytes.
		/// </summary>
		public static void WriteDictionarySmallKey2<T>(this BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			ushort count = 0;
			var useMax = false;

			if (dictionary != null)
			{
				if (65535 >= dictionary.Count)
				{
					count = (ushort)dictionary.Count;
				}
				else
				{
					count = 65535;
					useMax = true;
				}
			}

			writer.Write(count);
			if (0 < count)
			{
				if (!useMax)
				{
					WriteDictionarySmallKey(writer, dictionary);
				}
				else
				{
					WriteDictionarySmallKey(writer, dictionary, count);
				}
			}
		}

		/// <summary>
		/// Four-byte count with no cap. Values stand in for keys, as in the one- and two-byte
		/// forms.
		/// </summary>
		public static void WriteDictionary4<T>(this BinaryWriter writer, IDictionary<T, T> dictionary) where T : IBinaryWriter
		{
			WriteDictionary4<T, T>(writer, dictionary);
		}

		/// <summary>
		/// Four-byte count followed by values only, paired with ReadDictionary4&lt;TKey,
		/// TValue&gt;.
		/// </summary>
		public static void WriteDictionary4<TKey, TValue>(this BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TValue : IBinaryWriter
		{
			var count = (dictionary != null) ? dictionary.Count : 0;
			writer.Write(count);
			if (0 < count)
			{
				WriteDictionary(writer, dictionary);
			}
		}

		/// <summary>
		/// Four-byte count, then a key and a value per entry.
		/// </summary>
		public static void WriteDictionaryKeyValue4<TKey, TValue>(this BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryWriter where TValue : IBinaryWriter
		{
			var count = (dictionary != null) ? dictionary.Count : 0;
			writer.Write(count);
			if (0 < count)
			{
				WriteDictionaryKeyValue(writer, dictionary);
			}
		}

		/// <summary>
		/// Four-byte count, with VarString2 keys.
		/// </summary>
		public static void WriteDictionary4<T>(this BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			var count = (dictionary != null) ? dictionary.Count : 0;
			writer.Write(count);
			if (0 < count)
			{
				WriteDictionary(writer, dictionary);
			}
		}

		/// <summary>
		/// Four-byte count, with VarString1 keys.
		/// </summary>
		public static void WriteDictionarySmallKey4<T>(this BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			var count = (dictionary != null) ? dictionary.Count : 0;
			writer.Write(count);
			if (0 < count)
			{
				WriteDictionarySmallKey(writer, dictionary);
			}
		}

		public static void WriteDictionary(this BinaryWriter writer, IDictionary<short, bool> dictionary)
		{
			// Only keys are written, because the reader sets every value to true. The count is a
			// short here but an int in the int and long overloads.
			var count = (short)(dictionary != null ? dictionary.Count : 0);
			writer.Write(count);
			if (0 < count)
			{
				foreach (var kvp in dictionary)
				{
					// Two bytes per key. ReadDictionary for short keys reads them with ReadInt16
					// and sets each value to true.
					writer.Write(kvp.Key);
				}
			}
		}

		/// <summary>
		/// Int count, then four bytes per key. Values are not stored, as in the short form.
		/// </summary>
		public static void WriteDictionary(this BinaryWriter writer, IDictionary<int, bool> dictionary)
		{
			var count = (dictionary != null) ? dictionary.Count : 0;
			writer.Write(count);
			if (0 < count)
			{
				foreach (var kvp in dictionary)
				{
					writer.Write(kvp.Key);
				}
			}
		}

		/// <summary>
		/// Int count, then eight bytes per key.
		/// </summary>
		public static void WriteDictionary(this BinaryWriter writer, IDictionary<long, bool> dictionary)
		{
			var count = (dictionary != null) ? dictionary.Count : 0;
			writer.Write(count);
			if (0 < count)
			{
				foreach (var kvp in dictionary)
				{
					writer.Write(kvp.Key);
				}
			}
		}

		/// <summary>
		/// One length byte, then the address bytes: 4 for IPv4 and 16 for IPv6, as
		/// IPAddress.GetAddressBytes returns them. A null address throws, so WriteNullableIPAddress
		/// is the overload for values that may be absent.
		/// </summary>
		public static void WriteIPAddress(this BinaryWriter writer, IPAddress ipAddr)
		{
			WriteVarBinary1(writer, ipAddr.GetAddressBytes());
		}

		/// <summary>
		/// Same variable-length form for IPAddressStruct. ReadIPAddress with a ref IPAddressStruct
		/// reads it back.
		/// </summary>
		public static void WriteIPAddress(this BinaryWriter writer, IPAddressStruct ipAddr)
		{
			WriteVarBinary1(writer, ipAddr.GetAddressBytes());
		}

		/// <summary>
		/// No length byte is written here. The fixed form must be read with ReadIPAddressFixed.
		/// </summary>
		public static void WriteIPAddressFixed(this BinaryWriter w, IPAddressStruct ipAddr)
		{
			ipAddr.WriteFixed(w);
		}

		/// <summary>
		/// Presence flag, then the VarBinary1 address when present.
		/// </summary>
		public static void WriteNullableIPAddress(this BinaryWriter writer, IPAddress ipAddr)
		{
			var hasIPAddr = (ipAddr != null);
			writer.Write(hasIPAddr);
			if (hasIPAddr)
			{
				WriteIPAddress(writer, ipAddr);
			}
		}

		public static void WriteNullableIPAddress(this BinaryWriter writer, IPAddressStruct? ipAddr)
		{
			// The nullable struct form writes the same flag-then-address layout as the IPAddress
			// overload above.
			var hasIPAddr = ipAddr.HasValue;
			writer.Write(hasIPAddr);
			if (hasIPAddr)
			{
				WriteIPAddress(writer, ipAddr.Value);
			}
		}

		/// <summary>
		/// Null is written as default(IPAddressStruct) rather than skipped, so the reader always
		/// consumes one fixed-form address.
		/// </summary>
		public static void WriteNullableIPAddressFixed(this BinaryWriter w, IPAddressStruct? ipAddr)
		{
			if (ipAddr.HasValue)
			{
				ipAddr.Value.WriteFixed(w);
			}
			else
			{
				default(IPAddressStruct).WriteFixed(w);
			}
		}

		/// <summary>
		/// Count byte capped at 255, then that many elements taken by index. The loop bound itself
		/// applies the cap, so no separate capped helper is needed.
		/// </summary>
		public static void WriteList1<T>(this BinaryWriter writer, List<T> list) where T : IBinaryWriter
		{
			var len = (byte)Math.Min(255, list?.Count ?? 0);
			writer.Write(len);

			for (byte index = 0; index < len; ++index)
			{
				list[index].Write(writer);
			}
		}

		/// <summary>
		/// ushort count capped at 65535, then elements by index.
		/// </summary>
		public static void WriteList2<T>(this BinaryWriter writer, List<T> list) where T : IBinaryWriter
		{
			var len = (ushort)Math.Min(65535, list?.Count ?? 0);
			writer.Write(len);

			for (ushort index = 0; index < len; ++index)
			{
				list[index].Write(writer);
			}
		}

		/// <summary>
		/// Int count, then every element. A null list writes only the zero count.
		/// </summary>
		public static void WriteList4<T>(this BinaryWriter writer, List<T> list) where T : IBinaryWriter
		{
			var len = list?.Count ?? 0;
			writer.Write(len);

			for (var index = 0; index < len; ++index)
			{
				list[index].Write(writer);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, bool? data)
		{
			// Encoded as 0 for null, 1 for false and 2 for true. The readers map any other byte to
			// null.
			writer.Write((byte)(data.HasValue ? (data.Value ? 2 : 1) : 0));
		}

		/// <summary>
		/// Presence flag, then the value only when present: null costs one byte and a value costs
		/// one byte plus its size. The overloads below follow the same pattern for each numeric
		/// type.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, byte? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, sbyte? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, short? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, ushort? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, int? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, uint? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, long? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, ulong? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, float? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, double? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		public static void WriteNullable(this BinaryWriter writer, decimal? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				writer.Write(data.Value);
			}
		}

		/// <summary>
		/// The value follows as eight bytes of ticks from WriteDateTime. ReadNullable(out
		/// DateTime?) reads it back with Utc kind.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, DateTime? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				WriteDateTime(writer, data.Value);
			}
		}

		/// <summary>
		/// The format decides how many bytes follow the flag. The reader must pass the same format,
		/// or it reads the wrong number of bytes.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, DateTime? data, DateTimeUtility.Format format)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				WriteDateTime(writer, data.Value, format);
			}
		}

		/// <summary>
		/// Ticks of the TimeSpan follow the flag as eight bytes.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, TimeSpan? data)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				WriteTimeSpan(writer, data.Value);
			}
		}

		/// <summary>
		/// The format decides the width after the flag and must match on the reading side.
		/// </summary>
		public static void WriteNullable(this BinaryWriter writer, TimeSpan? data, TimeSpanUtility.Format format)
		{
			var hasData = data.HasValue;
			writer.Write(hasData);
			if (hasData)
			{
				WriteTimeSpan(writer, data.Value, format);
			}
		}

		/// <summary>
		/// Used by the two-byte writers. Null gives count 0, a size that fits in a ushort is used
		/// as is, and larger sizes give 65535 with useMax set so the capped writer stops there.
		/// Example: 70000 items give count 65535 and useMax true.
		/// </summary>
		private static void CalcUshortCountMax<T>(ICollection<T> collection, out ushort count, out bool useMax)
		{
			count = 0;
			useMax = false;

			if (collection != null)
			{
				if (65535 >= collection.Count)
				{
					count = (ushort)collection.Count;
				}
				else
				{
					count = 65535;
					useMax = true;
				}
			}
		}

		/// <summary>
		/// One-byte version of the above. Example: 300 items give count 255 and useMax true, and
		/// 255 items give count 255 with useMax false.
		/// </summary>
		private static void CalcByteCountMax<T>(ICollection<T> collection, out byte count, out bool useMax)
		{
			count = 0;
			useMax = false;

			if (collection != null)
			{
				if (255 >= collection.Count)
				{
					count = (byte)collection.Count;
				}
				else
				{
					count = 255;
					useMax = true;
				}
			}
		}

		/// <summary>
		/// Writes every element. The caller has already written a count that equals array.Length.
		/// </summary>
		private static void WriteArray<T>(BinaryWriter writer, T[] array) where T : IBinaryWriter
		{
			foreach (var item in array)
			{
				// The cast is to the interface T is constrained to, so for a value-type T it boxes
				// each element before calling Write.
				var data = (IBinaryWriter)item;
				data.Write(writer);
			}
		}

		/// <summary>
		/// Stops once max items are written. The increment comes before the test, so with max 255
		/// the 256th item breaks the loop without being written.
		/// </summary>
		private static void WriteArray<T>(BinaryWriter writer, T[] array, int max) where T : IBinaryWriter
		{
			var count = 0;
			foreach (var item in array)
			{
				var data = (IBinaryWriter)item;
				if (++count > max)
				{
					break;
				}
				data.Write(writer);
			}
		}

		/// <summary>
		/// Writes every item in enumeration order. The caller's count equals collection.Count.
		/// </summary>
		private static void WriteCollection<T>(BinaryWriter writer, ICollection<T> collection) where T : IBinaryWriter
		{
			foreach (var item in collection)
			{
				var data = (IBinaryWriter)item;
				data.Write(writer);
			}
		}

		/// <summary>
		/// max defaults to -1, meaning no cap. The one- and two-byte writers pass 255 or 65535 only
		/// when the collection is larger than that.
		/// </summary>
		private static void WriteIntCollection(BinaryWriter writer, ICollection<int> collection, int max = -1)
		{
			var count = 0;
			foreach (var item in collection)
			{
				// max is -1 when no cap applies, and the second test keeps -1 from stopping the
				// loop on the first item.
				if (++count > max && max != -1)
				{
					break;
				}
				writer.Write(item);
			}
		}

		/// <summary>
		/// Same capped-loop pattern as the int writer, for bytes.
		/// </summary>
		private static void WriteByteCollection(BinaryWriter writer, ICollection<byte> collection, int max = -1)
		{
			var count = 0;
			foreach (byte item in collection)
			{
				if (++count > max && max != -1)
				{
					break;
				}
				// One byte per element on the wire, as ReadByteList reads it.
				writer.Write(item);
			}
		}

		/// <summary>
		/// Same capped-loop pattern, eight bytes per long.
		/// </summary>
		private static void WriteLongCollection(BinaryWriter writer, ICollection<long> collection, int max = -1)
		{
			var count = 0;
			foreach (var item in collection)
			{
				if (++count > max && max != -1)
				{
					break;
				}
				writer.Write(item);
			}
		}

		/// <summary>
		/// Same capped-loop pattern, two bytes per short.
		/// </summary>
		private static void WriteShortCollection(BinaryWriter writer, ICollection<short> collection, int max = -1)
		{
			var count = 0;
			foreach (var item in collection)
			{
				if (++count > max && max != -1)
				{
					break;
				}
				writer.Write(item);
			}
		}

		/// <summary>
		/// Capped form for IBinaryWriter items. Example: max 65535 over 70000 items writes exactly
		/// 65535 of them.
		/// </summary>
		private static void WriteCollection<T>(BinaryWriter writer, ICollection<T> collection, int max) where T : IBinaryWriter
		{
			var count = 0;
			foreach (var item in collection)
			{
				var data = (IBinaryWriter)item;
				if (++count > max)
				{
					break;
				}
				data.Write(writer);
			}
		}

		/// <summary>
		/// Only values are written; keys are not. Readers rebuild each key from the value: the
		/// value itself, or its IKey.Key.
		/// </summary>
		private static void WriteDictionary<TKey, TValue>(BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TValue : IBinaryWriter
		{
			WriteCollection(writer, dictionary.Values);
		}

		private static void WriteDictionary<TKey, TValue>(BinaryWriter writer, IDictionary<TKey, TValue> dictionary, int max) where TValue : IBinaryWriter
		{
			WriteCollection(writer, dictionary.Values, max);
		}

		/// <summary>
		/// Key then value for each entry, in the dictionary's enumeration order.
		/// </summary>
		private static void WriteDictionaryKeyValue<TKey, TValue>(BinaryWriter writer, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryWriter where TValue : IBinaryWriter
		{
			foreach (var item in dictionary)
			{
				item.Key.Write(writer);
				item.Value.Write(writer);
			}
		}

		/// <summary>
		/// Capped key-value form. The break comes before the key is written, so no half-written
		/// entry is left.
		/// </summary>
		private static void WriteDictionaryKeyValue<TKey, TValue>(BinaryWriter writer, IDictionary<TKey, TValue> dictionary, int max) where TKey : IBinaryWriter where TValue : IBinaryWriter
		{
			var count = 0;
			foreach (var item in dictionary)
			{
				if (++count > max)
				{
					break;
				}
				item.Key.Write(writer);
				item.Value.Write(writer);
			}
		}

		/// <summary>
		/// Keys are written in full. The caller has already written the count, capped or not.
		/// </summary>
		private static void WriteDictionary<T>(BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			foreach (var pair in dictionary)
			{
				// Keys use a 2-byte length prefix, so the matching reader must be ReadDictionary,
				// not the SmallKey variant.
				WriteVarString2(writer, pair.Key);
				pair.Value.Write(writer);
			}
		}

		/// <summary>
		/// Capped form of the VarString2-keyed writer.
		/// </summary>
		private static void WriteDictionary<T>(BinaryWriter writer, IDictionary<string, T> dictionary, int max) where T : IBinaryWriter
		{
			var count = 0;
			foreach (var pair in dictionary)
			{
				if (++count > max)
				{
					break;
				}
				WriteVarString2(writer, pair.Key);
				pair.Value.Write(writer);
			}
		}

		/// <summary>
		/// Each value follows its one-byte-length key immediately.
		/// </summary>
		private static void WriteDictionarySmallKey<T>(BinaryWriter writer, IDictionary<string, T> dictionary) where T : IBinaryWriter
		{
			foreach (var pair in dictionary)
			{
				// SmallKey uses a 1-byte length prefix, so keys longer than 255 UTF-8 bytes are
				// truncated.
				WriteVarString1(writer, pair.Key);
				pair.Value.Write(writer);
			}
		}

		/// <summary>
		/// Capped form of the VarString1-keyed writer.
		/// </summary>
		private static void WriteDictionarySmallKey<T>(BinaryWriter writer, IDictionary<string, T> dictionary, int max) where T : IBinaryWriter
		{
			var count = 0;
			foreach (var pair in dictionary)
			{
				if (++count > max)
				{
					break;
				}
				WriteVarString1(writer, pair.Key);
				pair.Value.Write(writer);
			}
		}

		/// <summary>
		/// Reads one byte and throws InvalidDataException unless it is 10, the byte
		/// WriteEndOfHeader writes.
		/// </summary>
		public static void ReadEndOfHeader(this BinaryReader reader)
		{
			var value = reader.ReadByte();
			if (value != 10)
			{
				throw new InvalidDataException("The EOH byte is invalid.");
			}
		}

		/// <summary>
		/// Overload for a caller-chosen marker, which must equal the byte given to
		/// WriteEndOfHeader.
		/// </summary>
		public static void ReadEndOfHeader(this BinaryReader reader, byte expected)
		{
			var value = reader.ReadByte();
			if (value != expected)
			{
				throw new InvalidDataException("The EOH byte is invalid.");
			}
		}

		/// <summary>
		/// Unlike the header check, the message includes the byte found, so a lost record boundary
		/// shows what was read there instead.
		/// </summary>
		public static void ReadEndOfRecord(this BinaryReader reader)
		{
			var value = reader.ReadByte();
			if (value != 10)
			{
				throw new InvalidDataException($"The EOR byte is invalid: {value}.");
			}
		}

		/// <summary>
		/// Caller-chosen marker. The message does not include the byte found.
		/// </summary>
		public static void ReadEndOfRecord(this BinaryReader reader, byte expected)
		{
			var value = reader.ReadByte();
			if (value != expected)
			{
				throw new InvalidDataException("The EOR byte is invalid.");
			}
		}

		/// <summary>
		/// A zero length sets data to null. Otherwise data is reused when it is large enough;
		/// forceExactSize also requires it to be exactly len long. The return value is the number
		/// of bytes that count.
		/// </summary>
		public static int ReadVarBinary1(this BinaryReader reader, ref byte[] data, bool forceExactSize = true)
		{
			// The length is a single byte, so at most 255 bytes are read.
			var len = reader.ReadByte();

			if (0 < len)
			{
				var size = data?.Length ?? 0;
				// With forceExactSize false, a larger existing buffer is kept, and bytes past len
				// are left from earlier contents.
				if ((size < len) || (forceExactSize && (size > len)))
				{
					data = new byte[len];
				}

				reader.ReadCompat(data, 0, len);
			}
			else
			{
				data = null;
			}

			return len;
		}

		/// <summary>
		/// Allocating form. It returns a new array of exactly the stored length, or null when the
		/// length is 0.
		/// </summary>
		public static byte[] ReadVarBinary1(this BinaryReader reader)
		{
			byte[] data = null;
			var len = reader.ReadByte();

			if (0 < len)
			{
				data = new byte[len];
				reader.ReadCompat(data, 0, len);
			}

			return data;
		}

		/// <summary>
		/// ushort-length twin of the ref ReadVarBinary1, with the same reuse and forceExactSize
		/// rules.
		/// </summary>
		public static int ReadVarBinary2(this BinaryReader reader, ref byte[] data, bool forceExactSize = true)
		{
			var len = reader.ReadUInt16();

			if (0 < len)
			{
				var size = data?.Length ?? 0;
				if ((size < len) || (forceExactSize && (size > len)))
				{
					data = new byte[len];
				}

				reader.ReadCompat(data, 0, len);
			}
			else
			{
				data = null;
			}

			return len;
		}

		/// <summary>
		/// Allocating ushort-length form. A zero length returns null.
		/// </summary>
		public static byte[] ReadVarBinary2(this BinaryReader reader)
		{
			byte[] data = null;
			var len = reader.ReadUInt16();

			if (0 < len)
			{
				data = new byte[len];
				reader.ReadCompat(data, 0, len);
			}

			return data;
		}

		/// <summary>
		/// Int32-length form. A four-byte length can claim up to 2 GB, so EnsureAvailable checks it
		/// against a seekable stream first. A negative length is handled like zero, setting data to
		/// null, but is still returned as is.
		/// </summary>
		public static int ReadVarBinary4(this BinaryReader reader, ref byte[] data, bool forceExactSize = true)
		{
			var len = reader.ReadInt32();

			if (0 < len)
			{
				EnsureAvailable(reader, len);
				var size = data?.Length ?? 0;
				if ((size < len) || (forceExactSize && (size > len)))
				{
					data = new byte[len];
				}

				reader.ReadCompat(data, 0, len);
			}
			else
			{
				data = null;
			}

			return len;
		}

		/// <summary>
		/// Allocating Int32-length form, with the same availability check before the array is
		/// created.
		/// </summary>
		public static byte[] ReadVarBinary4(this BinaryReader reader)
		{
			byte[] data = null;
			var len = reader.ReadInt32();

			if (0 < len)
			{
				EnsureAvailable(reader, len);
				data = new byte[len];
				reader.ReadCompat(data, 0, len);
			}

			return data;
		}

		/// <summary>
		/// Reads a one-byte length and the UTF-8 bytes after it. The return value is the byte
		/// count, not the string length: a two-byte character such as é stored alone returns 2.
		/// </summary>
		public static int ReadVarString1(this BinaryReader reader, ref string value)
		{
			return ReadVarString(reader, ref value, reader.ReadByte());
		}

		/// <summary>
		/// Allocating counterpart that returns the string, or null for a zero length.
		/// </summary>
		public static string ReadVarString1(this BinaryReader reader)
		{
			return ReadVarString(reader, reader.ReadByte());
		}

		/// <summary>
		/// ushort-length string reader, the counterpart of WriteVarString2.
		/// </summary>
		public static int ReadVarString2(this BinaryReader reader, ref string value)
		{
			return ReadVarString(reader, ref value, reader.ReadUInt16());
		}

		public static string ReadVarString2(this BinaryReader reader)
		{
			return ReadVarString(reader, reader.ReadUInt16());
		}

		/// <summary>
		/// Int32-length string reader, the counterpart of WriteVarString4.
		/// </summary>
		public static int ReadVarString4(this BinaryReader reader, ref string value)
		{
			return ReadVarString(reader, ref value, reader.ReadInt32());
		}

		public static string ReadVarString4(this BinaryReader reader)
		{
			return ReadVarString(reader, reader.ReadInt32());
		}

		private static string ReadVarString(BinaryReader reader, int len)
		{
			// A zero length maps to null, not to an empty string.
			if (len == 0)
			{
				return null;
			}

			EnsureAvailable(reader, len);
			// For lengths up to 4096 the bytes land in the shared per-thread buffer. Decoding them
			// immediately makes the string independent of that buffer.
			var data = GetBuffer(len);
			reader.ReadCompat(data, 0, len);
			return Encoding.UTF8.GetString(data, 0, len);
		}

		/// <summary>
		/// The ref form assigns value and also returns len, so the caller learns both the string
		/// and how many bytes it took up.
		/// </summary>
		private static int ReadVarString(BinaryReader reader, ref string value, int len)
		{
			if (len == 0)
			{
				value = null;
			}
			else
			{
				EnsureAvailable(reader, len);
				var data = GetBuffer(len);
				reader.ReadCompat(data, 0, len);

				value = Encoding.UTF8.GetString(data, 0, len);
			}

			return len;
		}

		/// <summary>
		/// Each width reads its count and hands it to ReadArray. The array is always replaced or
		/// set to null, never filled in place.
		/// </summary>
		public static int ReadArray1<T>(this BinaryReader reader, ref T[] array) where T : class, IBinaryReader, new()
		{
			return ReadArray(reader, ref array, reader.ReadByte());
		}

		public static int ReadArray2<T>(this BinaryReader reader, ref T[] array) where T : class, IBinaryReader, new()
		{
			return ReadArray(reader, ref array, reader.ReadUInt16());
		}

		public static int ReadArray4<T>(this BinaryReader reader, ref T[] array) where T : class, IBinaryReader, new()
		{
			return ReadArray(reader, ref array, reader.ReadInt32());
		}

		/// <summary>
		/// Clears the caller's collection and adds len new items. The collection object itself is
		/// kept, so references to it stay valid.
		/// </summary>
		public static int ReadCollection1<T>(this BinaryReader reader, ICollection<T> collection) where T : IBinaryReader, new()
		{
			return ReadCollection(reader, collection, reader.ReadByte());
		}
		
		public static int ReadCollection2<T>(this BinaryReader reader, ICollection<T> collection) where T : IBinaryReader, new()
		{
			return ReadCollection(reader, collection, reader.ReadUInt16());
		}

		/// <summary>
		/// Lists of primitives always come back as new lists, empty rather than null for a zero
		/// count.
		/// </summary>
		public static List<int> ReadIntList2(this BinaryReader reader)
		{
			return ReadIntList(reader, reader.ReadUInt16());
		}

		public static List<int> ReadIntList1(this BinaryReader reader)
		{
			return ReadIntList(reader, reader.ReadByte());
		}

		public static List<long> ReadLongList4(this BinaryReader reader)
		{
			return ReadLongList(reader, reader.ReadInt32());
		}

		public static List<long> ReadLongList2(this BinaryReader reader)
		{
			return ReadLongList(reader, reader.ReadUInt16());
		}

		public static List<long> ReadLongList1(this BinaryReader reader)
		{
			return ReadLongList(reader, reader.ReadByte());
		}

		public static List<short> ReadShortList2(this BinaryReader reader)
		{
			return ReadShortList(reader, reader.ReadUInt16());
		}

		public static List<short> ReadShortList1(this BinaryReader reader)
		{
			return ReadShortList(reader, reader.ReadByte());
		}

		/// <summary>
		/// Unlike the list readers, the hash-set readers return null for a zero count.
		/// </summary>
		public static HashSet<short> ReadShortHashSet1(this BinaryReader reader)
		{
			return ReadShortHashSet(reader, reader.ReadByte());
		}

		public static HashSet<short> ReadShortHashSet2(this BinaryReader reader)
		{
			return ReadShortHashSet(reader, reader.ReadInt16());
		}

		public static HashSet<int> ReadIntHashSet1(this BinaryReader reader)
		{
			return ReadIntHashSet(reader, reader.ReadByte());
		}

		/// <summary>
		/// Reads one byte per element, matching WriteByteCollection1.
		/// </summary>
		public static List<byte> ReadByteList1(this BinaryReader reader)
		{
			return ReadByteList(reader, reader.ReadByte());
		}

		public static int ReadCollection4<T>(this BinaryReader reader, ICollection<T> collection) where T : IBinaryReader, new()
		{
			return ReadCollection(reader, collection, reader.ReadInt32());
		}

		/// <summary>
		/// Pairs with WriteList1, WriteArray1 or WriteCollection1, which all write a count byte and
		/// then the elements.
		/// </summary>
		public static int ReadList1<T>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader, new()
		{
			return ReadList(reader, ref list, reader.ReadByte());
		}

		/// <summary>
		/// A failing element is caught and the stream is rewound to the end of the last complete
		/// element. This overload discards the exception.
		/// </summary>
		public static int ReadList1Safe<T>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader, new()
		{
			return ReadListSafe(reader, ref list, reader.ReadByte(), out _);
		}

		/// <summary>
		/// Reports the caught exception through exCaught, or null when none was caught.
		/// </summary>
		public static int ReadList1Safe<T>(this BinaryReader reader, ref List<T> list, out Exception exCaught) where T : IBinaryReader, new()
		{
			return ReadListSafe(reader, ref list, reader.ReadByte(), out exCaught);
		}

		/// <summary>
		/// Creates TDerived instances and stores them as T, for element types that are abstract or
		/// lack a public parameterless constructor.
		/// </summary>
		public static int ReadList1<T, TDerived>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader where TDerived : T, new()
		{
			return ReadList<T, TDerived>(reader, ref list, reader.ReadByte());
		}

		/// <summary>
		/// ushort count form of ReadList1.
		/// </summary>
		public static int ReadList2<T>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader, new()
		{
			return ReadList(reader, ref list, reader.ReadUInt16());
		}

		public static int ReadList2Safe<T>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader, new()
		{
			return ReadListSafe(reader, ref list, reader.ReadUInt16(), out _);
		}

		public static int ReadList2Safe<T>(this BinaryReader reader, ref List<T> list, out Exception exCaught) where T : IBinaryReader, new()
		{
			return ReadListSafe(reader, ref list, reader.ReadUInt16(), out exCaught);
		}

		public static int ReadList2<T, TDerived>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader where TDerived : T, new()
		{
			return ReadList<T, TDerived>(reader, ref list, reader.ReadUInt16());
		}

		/// <summary>
		/// Int32 count form of ReadList1.
		/// </summary>
		public static int ReadList4<T>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader, new()
		{
			return ReadList(reader, ref list, reader.ReadInt32());
		}

		public static int ReadList4Safe<T>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader, new()
		{
			return ReadListSafe(reader, ref list, reader.ReadInt32(), out _);
		}

		public static int ReadList4Safe<T>(this BinaryReader reader, ref List<T> list, out Exception exCaught) where T : IBinaryReader, new()
		{
			return ReadListSafe(reader, ref list, reader.ReadInt32(), out exCaught);
		}

		/// <summary>
		/// Example: with a stored count of 10 and len 3, three elements are read and the other
		/// seven stay unread in the stream.
		/// </summary>
		public static int ReadList4SafeAndOverrideLength<T>(this BinaryReader reader, ref List<T> list, int len) where T : IBinaryReader, new()
		{
		    // The stored count is read only to advance past it; len from the caller replaces it.
		    int count = reader.ReadInt32();
			return ReadListSafe(reader, ref list, len, out _);
		}

		public static int ReadList4<T, TDerived>(this BinaryReader reader, ref List<T> list) where T : IBinaryReader where TDerived : T, new()
		{
			return ReadList<T, TDerived>(reader, ref list, reader.ReadInt32());
		}

		/// <summary>
		/// Mirrors WriteObject. A false flag sets data to null, even when the caller passed an
		/// instance.
		/// </summary>
		public static void ReadObject<T>(this BinaryReader reader, ref T data, bool reuseObject = false) where T : class, IBinaryReader, new()
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				// An existing instance is reused only when reuseObject is set, so callers get a
				// fresh object by default.
				if (!reuseObject || (data == null))
				{
					data = new T();
				}

				data.Read(reader);
			}
			else
			{
				data = null;
			}
		}

		/// <summary>
		/// Reads values only and uses each object as its own key, to pair with
		/// WriteDictionary1&lt;T&gt;. Existing entries are cleared first.
		/// </summary>
		public static int ReadDictionary1<T>(this BinaryReader reader, IDictionary<T, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, dictionary, reader.ReadByte());
		}

		/// <summary>
		/// currentCapacity tells the reader what size the existing dictionary was built for. A
		/// count at or above it makes the reader allocate a new, larger dictionary instead of
		/// growing the old one, and 0 turns that check off.
		/// </summary>
		public static int ReadDictionary1<T>(this BinaryReader reader, ref Dictionary<T, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, ref dictionary, reader.ReadByte(), currentCapacity);
		}

		/// <summary>
		/// String-keyed reader with VarString2 keys, paired with the string-keyed WriteDictionary1.
		/// </summary>
		public static int ReadDictionary1<T>(this BinaryReader reader, IDictionary<string, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, dictionary, reader.ReadByte());
		}

		/// <summary>
		/// Reads VarString1 keys, paired with WriteDictionarySmallKey1.
		/// </summary>
		public static int ReadDictionarySmallKey1<T>(this BinaryReader reader, IDictionary<string, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionarySmallKey(reader, dictionary, reader.ReadByte());
		}

		public static int ReadDictionary1<T>(this BinaryReader reader, ref Dictionary<string, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, ref dictionary, reader.ReadByte(), currentCapacity);
		}

		public static int ReadDictionarySmallKey1<T>(this BinaryReader reader, ref Dictionary<string, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionarySmallKey(reader, ref dictionary, reader.ReadByte(), currentCapacity);
		}

		/// <summary>Reads what WriteDictionary(SortedDictionary) wrote; each value's IKey.Key is its key.</summary>
		public static int ReadDictionary<TKey, TValue>(this BinaryReader reader, ref SortedDictionary<TKey, TValue> dictionary) where TValue : IBinaryReader, IKey, new()
		{
			dictionary ??= new SortedDictionary<TKey, TValue>();
			dictionary.Clear();
			return ReadDictionary1<TKey, TValue>(reader, dictionary);
		}

		/// <summary>
		/// Pairs with WriteDictionary1&lt;TKey, TValue&gt;. The one-byte count limits such
		/// dictionaries to 255 entries.
		/// </summary>
		public static int ReadDictionary1<TKey, TValue>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TValue : IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValue>(reader, dictionary, reader.ReadByte());
		}

		/// <summary>
		/// Reads a key and then a value per entry, both through IBinaryReader, to pair with
		/// WriteDictionaryKeyValue1.
		/// </summary>
		public static int ReadDictionaryKeyValue1<TKey, TValue>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValue : IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValue>(reader, dictionary, reader.ReadByte());
		}

		public static int ReadDictionary1<TKey, TValue>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TValue : IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValue>(reader, ref dictionary, reader.ReadByte(), currentCapacity);
		}

		public static int ReadDictionaryKeyValue1<TKey, TValue>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TKey : IBinaryReader, new() where TValue : IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValue>(reader, ref dictionary, reader.ReadByte(), currentCapacity);
		}

		/// <summary>
		/// TValueDerived is the concrete type created. It must implement IKey, because the key is
		/// taken from it.
		/// </summary>
		public static int ReadDictionary1<TKey, TValue, TValueDerived>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadByte());
		}

		public static int ReadDictionaryKeyValue1<TKey, TValue, TValueDerived>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadByte());
		}

		public static int ReadDictionary1<TKey, TValue, TValueDerived>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValueDerived>(reader, ref dictionary, reader.ReadByte(), currentCapacity);
		}

		public static int ReadDictionaryKeyValue1<TKey, TValue, TValueDerived>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(reader, ref dictionary, reader.ReadByte(), currentCapacity);
		}

		/// <summary>
		/// The two- and four-byte readers below mirror the one-byte ones and differ only in how the
		/// count is read: ReadUInt16 here, ReadInt32 further down.
		/// </summary>
		public static int ReadDictionary2<T>(this BinaryReader reader, IDictionary<T, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, dictionary, reader.ReadUInt16());
		}

		public static int ReadDictionary2<T>(this BinaryReader reader, ref Dictionary<T, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, ref dictionary, reader.ReadUInt16(), currentCapacity);
		}

		public static int ReadDictionary2<T>(this BinaryReader reader, IDictionary<string, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, dictionary, reader.ReadUInt16());
		}

		public static int ReadDictionarySmallKey2<T>(this BinaryReader reader, IDictionary<string, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionarySmallKey(reader, dictionary, reader.ReadUInt16());
		}

		public static int ReadDictionary2<T>(this BinaryReader reader, ref Dictionary<string, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, ref dictionary, reader.ReadUInt16(), currentCapacity);
		}

		public static int ReadDictionarySmallKey2<T>(this BinaryReader reader, ref Dictionary<string, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionarySmallKey(reader, ref dictionary, reader.ReadUInt16(), currentCapacity);
		}

		public static int ReadDictionary2<TKey, TValue>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TValue : IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValue>(reader, dictionary, reader.ReadUInt16());
		}

		public static int ReadDictionaryKeyValue2<TKey, TValue>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValue : IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValue>(reader, dictionary, reader.ReadUInt16());
		}

		public static int ReadDictionary2<TKey, TValue>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TValue : IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValue>(reader, ref dictionary, reader.ReadUInt16(), currentCapacity);
		}

		public static int ReadDictionaryKeyValue2<TKey, TValue>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TKey : IBinaryReader, new() where TValue : IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValue>(reader, ref dictionary, reader.ReadUInt16(), currentCapacity);
		}

		public static int ReadDictionary2<TKey, TValue, TValueDerived>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadUInt16());
		}

		public static int ReadDictionaryKeyValue2<TKey, TValue, TValueDerived>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadUInt16());
		}

		public static int ReadDictionary2<TKey, TValue, TValueDerived>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValueDerived>(reader, ref dictionary, reader.ReadUInt16(), currentCapacity);
		}

		public static int ReadDictionaryKeyValue2<TKey, TValue, TValueDerived>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadUInt16());
		}

		/// <summary>
		/// From here on the count is a four-byte ReadInt32, to match the writers ending in 4.
		/// </summary>
		public static int ReadDictionary4<T>(this BinaryReader reader, IDictionary<T, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, dictionary, reader.ReadInt32());
		}

		public static int ReadDictionary4<T>(this BinaryReader reader, ref Dictionary<T, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, ref dictionary, reader.ReadInt32(), currentCapacity);
		}

		public static int ReadDictionary4<T>(this BinaryReader reader, IDictionary<string, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, dictionary, reader.ReadInt32());
		}

		public static int ReadDictionarySmallKey4<T>(this BinaryReader reader, IDictionary<string, T> dictionary) where T : IBinaryReader, new()
		{
			return ReadDictionarySmallKey(reader, dictionary, reader.ReadInt32());
		}

		public static int ReadDictionary4<T>(this BinaryReader reader, ref Dictionary<string, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionary(reader, ref dictionary, reader.ReadInt32(), currentCapacity);
		}

		public static int ReadDictionarySmallKey4<T>(this BinaryReader reader, ref Dictionary<string, T> dictionary, int currentCapacity = 0) where T : IBinaryReader, new()
		{
			return ReadDictionarySmallKey(reader, ref dictionary, reader.ReadInt32(), currentCapacity);
		}

		public static int ReadDictionary4<TKey, TValue>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TValue : IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValue>(reader, dictionary, reader.ReadInt32());
		}

		public static int ReadDictionaryKeyValue4<TKey, TValue>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValue : IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValue>(reader, dictionary, reader.ReadInt32());
		}

		public static int ReadDictionary4<TKey, TValue>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TValue : IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValue>(reader, ref dictionary, reader.ReadInt32(), currentCapacity);
		}

		public static int ReadDictionaryKeyValue4<TKey, TValue>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TKey : IBinaryReader, new() where TValue : IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValue>(reader, ref dictionary, reader.ReadInt32(), currentCapacity);
		}

		public static int ReadDictionary4<TKey, TValue, TValueDerived>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadInt32());
		}

		public static int ReadDictionaryKeyValue4<TKey, TValue, TValueDerived>(this BinaryReader reader, IDictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadInt32());
		}

		public static int ReadDictionary4<TKey, TValue, TValueDerived>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int currentCapacity = 0) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			return ReadDictionary<TKey, TValue, TValueDerived>(reader, ref dictionary, reader.ReadInt32(), currentCapacity);
		}

		public static int ReadDictionaryKeyValue4<TKey, TValue, TValueDerived>(this BinaryReader reader, ref Dictionary<TKey, TValue> dictionary) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			return ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(reader, dictionary, reader.ReadInt32());
		}

		public static void ReadDictionary(this BinaryReader reader, ref Dictionary<short, bool> dictionary, int currentCapacity = 0)
		{
			// assume a null bool value
			var count = reader.ReadInt16();
			// The dictionary is recreated when the count reaches the caller's known capacity, so
			// that reads do not trigger a rehash. Its capacity is 1 + 2 * count.
			if ((dictionary == null) || ((0 < currentCapacity) && (count >= currentCapacity)))
			{
				// Unlike the int and long overloads, the raw count sizes the dictionary here. An
				// Int16 count keeps that at most 1 + 2 * 32767 = 65535.
				dictionary = new Dictionary<short, bool>(1 + (2 * count));
			}
			else
			{
				dictionary.Clear();
			}

			if (0 < count)
			{
				for (var index = 0; index < count; ++index)
				{
					// The indexer is used rather than Add, so duplicate keys in the data overwrite
					// each other instead of throwing.
					dictionary[reader.ReadInt16()] = true;
				}
			}
		}

		/// <summary>
		/// The non-ref form clears the given dictionary, which must not be null, and fills it. No
		/// capacity decisions are made.
		/// </summary>
		public static void ReadDictionary(this BinaryReader reader, IDictionary<short, bool> dictionary)
		{
			// assume a null bool value
			var count = reader.ReadInt16();
			dictionary.Clear();

			if (0 < count)
			{
				for (var index = 0; index < count; ++index)
				{
					dictionary[reader.ReadInt16()] = true;
				}
			}
		}

		/// <summary>
		/// Int32 count and keys. GetInitialCapacity bounds the capacity: a count of 1000 with 400
		/// bytes left gives 1 + 2 * 400 = 801.
		/// </summary>
		public static void ReadDictionary(this BinaryReader reader, ref Dictionary<int, bool> dictionary, int currentCapacity = 0)
		{
			// assume a null bool value
			var count = reader.ReadInt32();
			if ((dictionary == null) || ((0 < currentCapacity) && (count >= currentCapacity)))
			{
				dictionary = new Dictionary<int, bool>(1 + (2 * GetInitialCapacity(reader, count)));
			}
			else
			{
				dictionary.Clear();
			}

			if (0 < count)
			{
				for (var index = 0; index < count; ++index)
				{
					dictionary[reader.ReadInt32()] = true;
				}
			}
		}

		public static void ReadDictionary(this BinaryReader reader, IDictionary<int, bool> dictionary)
		{
			// assume a null bool value
			var count = reader.ReadInt32();
			dictionary.Clear();

			if (0 < count)
			{
				for (var index = 0; index < count; ++index)
				{
					dictionary[reader.ReadInt32()] = true;
				}
			}
		}

		/// <summary>
		/// Int32 count with eight-byte keys, paired with WriteDictionary for long keys.
		/// </summary>
		public static void ReadDictionary(this BinaryReader reader, ref Dictionary<long, bool> dictionary, int currentCapacity = 0)
		{
			// assume a null bool value
			var count = reader.ReadInt32();
			if ((dictionary == null) || ((0 < currentCapacity) && (count >= currentCapacity)))
			{
				dictionary = new Dictionary<long, bool>(1 + (2 * GetInitialCapacity(reader, count)));
			}
			else
			{
				dictionary.Clear();
			}

			if (0 < count)
			{
				for (var index = 0; index < count; ++index)
				{
					dictionary[reader.ReadInt64()] = true;
				}
			}
		}

		public static void ReadDictionary(this BinaryReader reader, IDictionary<long, bool> dictionary)
		{
			// assume a null bool value
			var count = reader.ReadInt32();
			dictionary.Clear();

			if (0 < count)
			{
				for (var index = 0; index < count; ++index)
				{
					dictionary[reader.ReadInt64()] = true;
				}
			}
		}

		/// <summary>
		/// A zero length gives null rather than an empty address. Otherwise the bytes become a new
		/// IPAddress, whose constructor accepts 4 or 16 bytes.
		/// </summary>
		public static void ReadIPAddress(this BinaryReader reader, ref IPAddress ipAddr)
		{
			byte[] data = null;
			ReadVarBinary1(reader, ref data);
			ipAddr = (data != null) ? new IPAddress(data) : null;
		}

		public static void ReadIPAddress(this BinaryReader reader, ref IPAddressStruct ipAddr)
		{
			// This reads into the shared per-thread buffer with forceExactSize true. A length of
			// exactly 4096 reuses it; any other length allocates. The length decides IPv4 (4
			// bytes) versus other.
			var data = GetPreAllocatedBuffer();
			var length = ReadVarBinary1(reader, ref data);
			ipAddr = new IPAddressStruct(data, (length == 4));
		}

		/// <summary>
		/// Reads into the caller's struct in place, the counterpart of WriteIPAddressFixed.
		/// </summary>
		public static void ReadIPAddressFixed(this BinaryReader r, ref IPAddressStruct ipAddr)
		{
			ipAddr.ReadFixed(r);
		}

		/// <summary>
		/// Flag first. A false flag sets the reference to null without reading any address bytes.
		/// </summary>
		public static void ReadNullableIPAddress(this BinaryReader reader, ref IPAddress ipAddr)
		{
			var hasIPAddr = reader.ReadBoolean();
			if (hasIPAddr)
			{
				ReadIPAddress(reader, ref ipAddr);
			}
			else
			{
				ipAddr = null;
			}
		}

		/// <summary>
		/// Reads into a local struct and then assigns it, because the Value of a nullable cannot be
		/// passed by ref.
		/// </summary>
		public static void ReadNullableIPAddress(this BinaryReader reader, ref IPAddressStruct? ipAddr)
		{
			var hasIPAddr = reader.ReadBoolean();
			if (hasIPAddr)
			{
				var tempIPAddr = new IPAddressStruct();
				ReadIPAddress(reader, ref tempIPAddr);
				ipAddr = tempIPAddr;
			}
			else
			{
				ipAddr = null;
			}
		}

		public static void ReadNullableIPAddressFixed(this BinaryReader r, out IPAddressStruct? ipAddr)
		{
			var tempIPAddr = new IPAddressStruct();
			tempIPAddr.ReadFixed(r);

			// The fixed form has no presence flag, so an empty address stands for null.
			// WriteNullableIPAddressFixed writes default(IPAddressStruct) for null to match.
			ipAddr = !tempIPAddr.IsEmpty ? tempIPAddr : (IPAddressStruct?)null;
		}

		/// <summary>
		/// Creates a new T and fills it from the stream's current position.
		/// </summary>
		public static T ReadFromStream<T>(Stream stream) where T : class, IBinaryReader, new()
		{
			var data = new T();
			ReadFromStream(stream, data);
			return data;
		}

		public static void ReadFromStream<T> (Stream stream, T data) where T : IBinaryReader
		{
			// The reader is not disposed, so the stream stays open for the caller.
			var reader = new BinaryReader(stream);
			data.Read(reader);
		}

		/// <summary>
		/// Adds the bytes that data.Read consumed to countBytes, so a caller can total sizes over
		/// several reads.
		/// </summary>
		public static void ReadAndCountBytes(this BinaryReader reader, IBinaryReader data, ref long countBytes)
		{
			var stream = reader.BaseStream;

			var sizeBeforeRead = stream.Position;

			data.Read(reader);

			// The count is the change in stream position, so the stream must support Position.
			countBytes += (stream.Position - sizeBeforeRead);
		}

		public static void FastReadSeek (Stream stream, long position)
		{
			// Short forward moves are done by reading and discarding into a buffer. This also
			// works on streams that cannot seek. Backward and longer moves use Seek.
			var forward = (position - stream.Position);

			// For movements forward < FastSeekBufferSize, just read
			// Otherwise, call stream.Seek()
			if ((forward > 0) && (forward <= FastSeekBufferSize))
			{
				if (_fastSeekBuffer == null)
				{
					// The buffer is a plain static, not ThreadStatic, so concurrent callers share
					// it. Only the discarded bytes go into it.
					_fastSeekBuffer = new byte[FastSeekBufferSize];
				}

				// Example: moving from position 100 to 1100 makes forward 1000, so 1000 bytes are
				// read and discarded. A short read means the stream ended before the target and
				// throws.
				var lenRead = stream.ReadCompat(_fastSeekBuffer, 0, (int)forward);
				if (lenRead < forward)
				{
					throw new EndOfStreamException();
				}
			}
			else if (forward != 0)
			{
				// Handles backward moves and jumps of more than 65536 bytes. A stream that cannot
				// seek throws NotSupportedException here.
				stream.Seek(position, SeekOrigin.Begin);
			}
		}

		public static void ReadNullable(this BinaryReader reader, out bool? data)
		{
			// Bytes other than 1 and 2 also read as null, not as an error.
			data = reader.ReadByte() switch
			{
				2 => true,
				1 => false,
				_ => null
			};
		}

		/// <summary>
		/// Return-value form of ReadNullable(out bool?), with the same byte mapping.
		/// </summary>
		public static bool? ReadNullableBool(this BinaryReader reader)
		{
			return reader.ReadByte() switch
			{
				2 => true,
				1 => false,
				_ => null
			};
		}

		/// <summary>
		/// Reads the presence flag, then the value only when the flag is true. The out and
		/// return-value overloads that follow do the same for each type.
		/// </summary>
		public static void ReadNullable(this BinaryReader reader, out byte? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
			    data = reader.ReadByte();
			}
			else
			{
				data = null;
			}
		}

		public static byte? ReadNullableByte(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadByte() : (byte?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out sbyte? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
			    data = reader.ReadSByte();
			}
			else
			{
				data = null;
			}
		}

		public static sbyte? ReadNullableSByte(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadSByte() : (sbyte?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out short? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = reader.ReadInt16();
			}
			else
			{
				data = null;
			}
		}

		public static short? ReadNullableShort(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadInt16() : (short?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out ushort? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = reader.ReadUInt16();
			}
			else
			{
				data = null;
			}
		}

		public static ushort? ReadNullableUShort(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadUInt16() : (ushort?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out int? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
			    data = reader.ReadInt32();
			}
			else
			{
				data = null;
			}
		}

		public static int? ReadNullableInt(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadInt32() : (int?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out uint? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = reader.ReadUInt32();
			}
			else
			{
				data = null;
			}
		}

		public static uint? ReadNullableUInt(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadUInt32() : (uint?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out long? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = reader.ReadInt64();
			}
			else
			{
				data = null;
			}
		}

		public static long? ReadNullableLong(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadInt64() : (long?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out ulong? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
			    data = reader.ReadUInt64();
			}
			else
			{
				data = null;
			}
		}

		public static ulong? ReadNullableULong(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadUInt64() : (ulong?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out float? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = reader.ReadSingle();
			}
			else
			{
				data = null;
			}
		}

		public static float? ReadNullableFloat(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadSingle() : (float?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out double? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = reader.ReadDouble();
			}
			else
			{
				data = null;
			}
		}

		public static double? ReadNullableDouble(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadDouble() : (double?) null;
		}

		public static void ReadNullable(this BinaryReader reader, out decimal? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = reader.ReadDecimal();
			}
			else
			{
				data = null;
			}
		}

		public static decimal? ReadNullableDecimal(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? reader.ReadDecimal() : (decimal?) null;
		}

		/// <summary>
		/// A present value is read as eight bytes of ticks with Utc kind.
		/// </summary>
		public static void ReadNullable(this BinaryReader reader, out DateTime? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = ReadDateTime(reader);
			}
			else
			{
				data = null;
			}
		}

		public static DateTime? ReadNullableDateTime(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? ReadDateTime(reader) : (DateTime?) null;
		}

		/// <summary>
		/// The starting MinValue is always overwritten, because every branch of ReadDateTime with a
		/// format assigns dateTime.
		/// </summary>
		public static void ReadNullable(this BinaryReader reader, out DateTime? data, DateTimeUtility.Format format)
		{
			var hasData = reader.ReadBoolean();

			if (hasData)
			{
				var tempData = DateTime.MinValue;
				ReadDateTime(reader, ref tempData, format);
				data = tempData;
			}
			else
			{
				data = null;
			}
		}

		public static DateTime? ReadNullableDateTime(this BinaryReader reader, DateTimeUtility.Format format)
		{
			var hasData = reader.ReadBoolean();

			if (hasData)
			{
				var tempData = DateTime.MinValue;
				ReadDateTime(reader, ref tempData, format);
				return tempData;
			}

			return null;
		}

		/// <summary>
		/// A present value is read as eight bytes of ticks.
		/// </summary>
		public static void ReadNullable(this BinaryReader reader, out TimeSpan? data)
		{
			var hasData = reader.ReadBoolean();
			if (hasData)
			{
				data = ReadTimeSpan(reader);
			}
			else
			{
				data = null;
			}
		}

		public static TimeSpan? ReadNullableTimeSpan(this BinaryReader reader)
		{
			var hasData = reader.ReadBoolean();
			return hasData ? ReadTimeSpan(reader) : (TimeSpan?) null;
		}

		/// <summary>
		/// The format must match the one passed to WriteNullable, or the wrong number of bytes is
		/// consumed.
		/// </summary>
		public static void ReadNullable(this BinaryReader reader, out TimeSpan? data, TimeSpanUtility.Format format)
		{
			var hasData = reader.ReadBoolean();

			if (hasData)
			{
				var tempData = TimeSpan.Zero;
				ReadTimeSpan(reader, ref tempData, format);
				data = tempData;
			}
			else
			{
				data = null;
			}
		}

		public static TimeSpan? ReadNullableTimeSpan(this BinaryReader reader, TimeSpanUtility.Format format)
		{
			var hasData = reader.ReadBoolean();

			if (hasData)
			{
				var tempData = TimeSpan.Zero;
				ReadTimeSpan(reader, ref tempData, format);
				return tempData;
			}

			return null;
		}

		/// <summary>
		/// Reads len new items into a list and copies them to an array. A zero or negative len sets
		/// a non-null array to null, so empty comes back as null.
		/// </summary>
		private static int ReadArray<T>(BinaryReader reader, ref T[] array, int len) where T : class, IBinaryReader, new()
		{
			T data;

			var count = 0;
			if (0 < len)
			{
				var items = new List<T>(GetInitialCapacity(reader, len));
				while (count < len)
				{
					data = new T();
					data.Read(reader);
					items.Add(data);
					++count;
				}

				// The items are collected in a list sized from the bytes left in the stream, so a
				// bogus count cannot pre-allocate a huge array.
				array = items.ToArray();
			}
			else if (array != null)
			{
				array = null;
			}

			return len;
		}

		/// <summary>
		/// The caller's collection is cleared even when len is zero, so a zero count empties it.
		/// </summary>
		private static int ReadCollection<T>(BinaryReader reader, ICollection<T> collection, int len) where T : IBinaryReader, new()
		{
			var count = 0;

			collection.Clear();

			if (0 < len)
			{
				// count++ < len runs the body exactly len times, because count goes from 0 to len
				// - 1 before the test fails.
				while (count++ < len)
				{
					var data = new T();
					data.Read(reader);
					collection.Add(data);
				}
			}

			return len;
		}

		/// <summary>
		/// Pre-sized with GetInitialCapacity. A count larger than the data makes ReadInt32 reach
		/// the end of the stream and throw.
		/// </summary>
		private static List<int> ReadIntList(BinaryReader reader, int len)
		{
			var list = new List<int>(GetInitialCapacity(reader, len));
			for (var count = 0; count < len; ++count)
			{
				list.Add(reader.ReadInt32());
			}

			return list;
		}

		private static List<long> ReadLongList(BinaryReader reader, int len)
		{
			var list = new List<long>(GetInitialCapacity(reader, len));
			for (var count = 0; count < len; ++count)
			{
				list.Add(reader.ReadInt64());
			}

			return list;
		}

		private static List<short> ReadShortList(BinaryReader reader, int len)
		{
			var list = new List<short>(GetInitialCapacity(reader, len));
			for (var count = 0; count < len; ++count)
			{
				list.Add(reader.ReadInt16());
			}

			return list;
		}

		private static HashSet<short> ReadShortHashSet(BinaryReader reader, int len)
		{
			// An empty set is returned as null, not as an empty HashSet.
			if (len == 0)
			{
				return null;
			}

			// No pre-sizing here. Duplicate values in the data collapse, so the set may hold fewer
			// than len items.
			var set = new HashSet<short>();
			for (var count = 0; count < len; ++count)
			{
				set.Add(reader.ReadInt16());
			}

			return set;
		}

		private static HashSet<int> ReadIntHashSet(BinaryReader reader, int len)
		{
			if (len == 0)
			{
				return null;
			}

			var set = new HashSet<int>();
			for (var count = 0; count < len; ++count)
			{
				set.Add(reader.ReadInt32());
			}

			return set;
		}

		private static List<byte> ReadByteList(BinaryReader reader, int len)
		{
			var list = new List<byte>(GetInitialCapacity(reader, len));
			for (var count = 0; count < len; ++count)
			{
				list.Add(reader.ReadByte());
			}

			return list;
		}

		/// <summary>
		/// True when there is no dictionary, or when the count reaches the capacity the caller
		/// reports. A currentCapacity of 0 never forces an existing dictionary to be recreated.
		/// </summary>
		private static bool DoesDictionaryNeedCreating<TKey, TValue>(Dictionary<TKey, TValue> dictionary, int count, int currentCapacity)
		{
			return ((dictionary == null) || ((0 < currentCapacity) && (count >= currentCapacity)));
		}

		/// <summary>
		/// Non-ref value-as-key reader. The indexer overwrites, so two objects that compare equal
		/// leave a single entry.
		/// </summary>
		private static int ReadDictionary<T>(BinaryReader reader, IDictionary<T, T> dictionary, int len) where T : IBinaryReader, new()
		{
			var count = 0;

			dictionary.Clear();

			if (0 < len)
			{
				while (count++ < len)
				{
					var data = new T();
					data.Read(reader);
					dictionary[data] = data;
				}
			}

			return len;
		}

		/// <summary>
		/// Works on any IDictionary, including the SortedDictionary passed by
		/// ReadDictionary&lt;TKey, TValue&gt;.
		/// </summary>
		private static int ReadDictionary<TKey, TValue, TValueDerived>(BinaryReader reader, IDictionary<TKey, TValue> dictionary, int len) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			var count = 0;

			dictionary.Clear();

			if (0 < len)
			{
				while (count++ < len)
				{
					var data = new TValueDerived();
					data.Read(reader);
					// The key comes from the value's IKey.Key, cast through object. TKey must be
					// the runtime type of Key or the cast throws.
					dictionary[(TKey)(object)data.Key] = data;
				}
			}

			return len;
		}

		private static int ReadDictionary<T>(BinaryReader reader, ref Dictionary<T, T> dictionary, int len, int currentCapacity) where T : IBinaryReader, new()
		{
			var count = 0;

			// The dictionary is cleared before the length check. A zero length therefore leaves an
			// empty, existing dictionary, not null.
			dictionary?.Clear();

			if (0 < len)
			{
				if (DoesDictionaryNeedCreating(dictionary, len, currentCapacity))
				{
					// Example: with len 100 and the bytes available, the capacity is 1 + (int)(1.5
					// * 100) = 151. This headroom keeps loading from triggering a resize.
					dictionary = new Dictionary<T, T>(1 + (int)(DictionaryScaleFactor * GetInitialCapacity(reader, len)));
				}

				while (count++ < len)
				{
					var data = new T();
					data.Read(reader);
					dictionary[data] = data;
				}
			}

			return len;
		}

		/// <summary>
		/// Non-ref string-keyed reader. The key variable is reused across iterations, and
		/// ReadVarString2 overwrites it each time, setting null for a zero length.
		/// </summary>
		private static int ReadDictionary<T>(BinaryReader reader, IDictionary<string, T> dictionary, int len) where T : IBinaryReader, new()
		{
			var count = 0;
			T value;
			string key = null;

			dictionary.Clear();

			if (0 < len)
			{
				while (count++ < len)
				{
					ReadVarString2(reader, ref key);
					value = new T();
					value.Read(reader);
					// A null or empty key is stored under string.Empty, so both collapse into one
					// entry and a later one overwrites an earlier one.
					dictionary[key ?? string.Empty] = value;
				}
			}

			return len;
		}

		/// <summary>
		/// Same as the reader above but with one-byte key lengths, to match the SmallKey writers.
		/// </summary>
		private static int ReadDictionarySmallKey<T>(BinaryReader reader, IDictionary<string, T> dictionary, int len) where T : IBinaryReader, new()
		{
			var count = 0;
			T value;
			string key = null;

			dictionary.Clear();

			if (0 < len)
			{
				while (count++ < len)
				{
					ReadVarString1(reader, ref key);
					value = new T();
					value.Read(reader);
					dictionary[key ?? string.Empty] = value;
				}
			}

			return len;
		}

		/// <summary>
		/// ref string-keyed reader. Whether a new dictionary is made follows
		/// DoesDictionaryNeedCreating.
		/// </summary>
		private static int ReadDictionary<T>(BinaryReader reader, ref Dictionary<string, T> dictionary, int len, int currentCapacity) where T : IBinaryReader, new()
		{
			var count = 0;
			T value;
			string key = null;

			dictionary?.Clear();

			if (0 < len)
			{
				if (DoesDictionaryNeedCreating(dictionary, len, currentCapacity))
				{
					dictionary = new Dictionary<string, T>(1 + (int)(DictionaryScaleFactor * GetInitialCapacity(reader, len)));
				}

				while (count++ < len)
				{
					ReadVarString2(reader, ref key);
					value = new T();
					value.Read(reader);
					dictionary[key ?? string.Empty] = value;
				}
			}

			return len;
		}

		/// <summary>
		/// ref SmallKey reader, with the same creation and clearing rules as the VarString2
		/// version.
		/// </summary>
		private static int ReadDictionarySmallKey<T>(BinaryReader reader, ref Dictionary<string, T> dictionary, int len, int currentCapacity) where T : IBinaryReader, new()
		{
			var count = 0;
			T value;
			string key = null;

			dictionary?.Clear();

			if (0 < len)
			{
				if (DoesDictionaryNeedCreating(dictionary, len, currentCapacity))
				{
					dictionary = new Dictionary<string, T>(1 + (int)(DictionaryScaleFactor * GetInitialCapacity(reader, len)));
				}

				while (count++ < len)
				{
					ReadVarString1(reader, ref key);
					value = new T();
					value.Read(reader);
					dictionary[key ?? string.Empty] = value;
				}
			}

			return len;
		}

		/// <summary>
		/// ref reader that takes keys from IKey.Key, with the capacity handling of the other ref
		/// readers.
		/// </summary>
		private static int ReadDictionary<TKey, TValue, TValueDerived>(BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int len, int currentCapacity) where TValueDerived : TValue, IBinaryReader, IKey, new()
		{
			var count = 0;

			dictionary?.Clear();

			if (0 < len)
			{
				if (DoesDictionaryNeedCreating(dictionary, len, currentCapacity))
				{
					dictionary = new Dictionary<TKey, TValue>(1 + (int)(DictionaryScaleFactor * GetInitialCapacity(reader, len)));
				}

				while (count++ < len)
				{
					var data = new TValueDerived();
					data.Read(reader);
					dictionary[(TKey)(object)data.Key] = data;
				}
			}

			return len;
		}

		/// <summary>
		/// Each key is a new TKey object, so entries match by TKey's equality. With default
		/// reference equality, every key read is distinct.
		/// </summary>
		private static int ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(BinaryReader reader, IDictionary<TKey, TValue> dictionary, int len) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			var count = 0;

			dictionary.Clear();

			if (0 < len)
			{
				while (count++ < len)
				{
					var key = new TKey();
					var value = new TValueDerived();

					key.Read(reader);
					value.Read(reader);
					dictionary[key] = value;
				}
			}

			return len;
		}

		/// <summary>
		/// ref key-value reader with the same creation rule. Keys and values are read in the same
		/// order the key-value writers used.
		/// </summary>
		private static int ReadDictionaryKeyValue<TKey, TValue, TValueDerived>(BinaryReader reader, ref Dictionary<TKey, TValue> dictionary, int len, int currentCapacity) where TKey : IBinaryReader, new() where TValueDerived : TValue, IBinaryReader, new()
		{
			var count = 0;

			dictionary?.Clear();

			if (0 < len)
			{
				if (DoesDictionaryNeedCreating(dictionary, len, currentCapacity))
				{
					dictionary = new Dictionary<TKey, TValue>(1 + (int)(DictionaryScaleFactor * GetInitialCapacity(reader, len)));
				}

				while (count++ < len)
				{
					var key = new TKey();
					var value = new TValueDerived();

					key.Read(reader);
					value.Read(reader);
					dictionary[key] = value;
				}
			}

			return len;
		}

		/// <summary>
		/// Clears the caller's list first, so a zero or negative len leaves it empty, or null if it
		/// was null.
		/// </summary>
		private static int ReadList<T>(BinaryReader reader, ref List<T> list, int len) where T : IBinaryReader, new()
		{
			var count = 0;

			list?.Clear();

			if (0 < len)
			{
				if (list == null)
				{
					list = new List<T>(GetInitialCapacity(reader, len));
				}
				else
				{
					// This resets capacity after the Clear above. Setting Capacity below Count
					// would throw, and the list is empty here.
					list.Capacity = GetInitialCapacity(reader, len);
				}

				while (count++ < len)
				{
					var data = new T();
					data.Read(reader);
					list.Add(data);
				}
			}

			return len;
		}

		/// <summary>
		/// On a failed element, the stream is rewound to the end of the last complete one and the
		/// exception is reported through exCaught. The list keeps the elements read so far, but the
		/// returned count is still the stored length.
		/// </summary>
		private static int ReadListSafe<T>(BinaryReader reader, ref List<T> list, int len, out Exception exCaught) where T : IBinaryReader, new()
		{
			var count = 0;
			var stream = reader.BaseStream;
			exCaught = null;

			if (!stream.CanSeek)
			{
				// Without seeking there is no way to rewind, so this falls back to the plain
				// reader and exceptions propagate.
				return ReadList(reader, ref list, len);
			}

			list?.Clear();

			T data;
			// The starting position is the rewind point if the first element fails.
			var position = stream.Position;

			if (0 < len)
			{
				if (list == null)
				{
					list = new List<T>(GetInitialCapacity(reader, len));
				}
				else
				{
					list.Capacity = GetInitialCapacity(reader, len);
				}

				try
				{
					while (count++ < len)
					{
						data = new T();
						data.Read(reader);
						list.Add(data);
						// The position is recorded only after an element is fully read and added,
						// which makes it the rewind point on failure.
						position = stream.Position;
					}
				}
				catch (Exception ex)
				{
					exCaught = ex;
					// Rewinding leaves the stream at the start of the element that failed. That
					// element is not in the list.
					stream.Seek(position, SeekOrigin.Begin);
				}
			}

			return len;
		}

		/// <summary>
		/// Same as ReadList but creates TDerived and stores it as T.
		/// </summary>
		private static int ReadList<T, TDerived>(BinaryReader reader, ref List<T> list, int len) where T : IBinaryReader where TDerived : T, new()
		{
			var count = 0;

			list?.Clear();

			if (0 < len)
			{
				if (list == null)
				{
					list = new List<T>(GetInitialCapacity(reader, len));
				}
				else
				{
					list.Capacity = GetInitialCapacity(reader, len);
				}

				while (count++ < len)
				{
					T data = new TDerived();
					data.Read(reader);
					list.Add(data);
				}
			}

			return len;
		}

		/// <summary>
		/// Serializes with DataContractSerializer into binary XML, which is not the IBinaryWriter
		/// layout used above. FromBinary reads it back.
		/// </summary>
		public static byte[] ToBinary<T>(T value) where T : class
		{
			var serializer = new DataContractSerializer(typeof(T));

			using (var stream = new MemoryStream())
			{
				using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
				{
					serializer.WriteObject(writer, value);
				}
				// ToArray is called after the XML writer is disposed, because disposing flushes
				// its remaining output into the stream.
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Copies data into a new MemoryStream and rewinds it before reading. Null data throws.
		/// </summary>
		public static T FromBinary<T>(byte[] data) where T : class
		{
			var type = typeof(T);
			var serializer = new DataContractSerializer(type);

			var value = (T) null;
			using (var stream = new MemoryStream())
			{
				stream.Write(data, 0, data.Length);
				stream.Position = 0;

				// Max quotas remove the binary XML reader's size limits for this payload.
				using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
				{
					value = (T) serializer.ReadObject(reader);
				}
			}

			return value;
		}

		/// <summary>
		/// Reads a binary XML payload from the stream's current position, with the same maximum
		/// quotas as the array overload.
		/// </summary>
		public static T FromBinary<T> (Stream stream) where T : class
		{
			var type = typeof(T);
			var serializer = new DataContractSerializer(type);

			var value = (T) null;

			using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
			{
				value = (T) serializer.ReadObject(reader);
			}

			return value;
		}

		/// <summary>
		/// Wraps data in a MemoryStream without copying it and reads one T from its start. Any
		/// bytes after the object are ignored.
		/// </summary>
		public static T ConvertFromByteArray<T>(byte[] data) where T : class, IBinaryReader, new()
		{
			T d;

			using (var stream = new MemoryStream(data))
			{
				d = ConvertFromStream<T>(stream);
			}

			return d;
		}

		/// <summary>
		/// The BinaryReader is not disposed, so the stream stays open and positioned after the
		/// object.
		/// </summary>
		public static T ConvertFromStream<T>(Stream stream) where T : class, IBinaryReader, new()
		{
			var reader = new BinaryReader(stream);
			var d = new T();
			d.Read(reader);
			return d;
		}

		/// <summary>
		/// Reads the list layout that ConvertToByteArray with a List writes.
		/// </summary>
		public static List<T> ConvertFromByteArrayToList<T>(byte[] data) where T : class, IBinaryReader, new()
		{
			List<T> d;

			using (var stream = new MemoryStream(data))
			{
				d = ConvertFromStreamToList<T>(stream);
			}

			return d;
		}

		/// <summary>
		/// Reads an Int32 count, then that many T, each by its own Read.
		/// </summary>
		public static List<T> ConvertFromStreamToList<T>(Stream stream) where T : class, IBinaryReader, new()
		{
			var reader = new BinaryReader(stream);

			// A zero count returns null, not an empty list.
			var count = reader.ReadInt32();
			if (count == 0)
			{
				return null;
			}

			var list = new List<T>(GetInitialCapacity(reader, count));
			for (var index = 0; index < count; ++index)
			{
				var data = new T();
				data.Read(reader);
				list.Add(data);
			}

			return list;
		}

		/// <summary>
		/// capacity only pre-sizes the MemoryStream. It does not limit the output.
		/// </summary>
		public static byte[] ConvertToByteArray<T>(T data, int capacity) where T : IBinaryWriter
		{
			byte[] d;

			using (var stream = new MemoryStream(capacity))
			{
				// The writer is never disposed or flushed. BinaryWriter writes straight into the
				// MemoryStream, so ToArray sees everything.
				var writer = new BinaryWriter(stream);
				data.Write(writer);
				d = stream.ToArray();
			}

			return d;
		}

		/// <summary>
		/// Writes an Int32 count, then each element. A null list gives four zero bytes, which
		/// ConvertFromStreamToList reads back as null.
		/// </summary>
		public static byte[] ConvertToByteArray<T>(List<T> listData, int capacity) where T : IBinaryWriter
		{
			byte[] d;

			using (var stream = new MemoryStream(capacity))
			{
				var writer = new BinaryWriter(stream);

				var count = listData?.Count ?? 0;

				writer.Write(count);
				for (var index = 0; index < count; ++index)
				{
					listData[index].Write(writer);
				}

				d = stream.ToArray();
			}

			return d;
		}

		public static void WriteToStream(IBinaryWriter data, MemoryStream stream)
		{
			// The position is reset without truncating. A shorter write leaves stale bytes after
			// it, and Length still reports the old size.
			stream.Position = 0;
			var writer = new BinaryWriter(stream);
			data.Write(writer);
		}

		/// <summary>
		/// For Short, Integer and Long, the tag value is also the payload width in bytes.
		/// </summary>
		private enum CounterType
		{
			Zero = 0, Byte = 1, Short = 2, Integer = 4, Long = 8
		}

		/// <summary>
		/// Thresholds match the payload widths. Up to 127 fits in seven bits, up to 65535 in a
		/// ushort, and up to 4294967295 in a uint. Negative counts fall through to Byte, and the
		/// shift then writes only their low bits.
		/// </summary>
		private static CounterType GetCounterType(long count)
		{
			if (count != 0)
			{
				if (count > 127)
				{
					if (count > 65535)
					{
						if (count > 4294967295)
						{
							return CounterType.Long;
						}

						return CounterType.Integer;
					}

					return CounterType.Short;
				}

				return CounterType.Byte;
			}

			return CounterType.Zero;
		}

		/// <summary>
		/// The uint version has no Long case, because a uint never exceeds 4294967295.
		/// </summary>
		private static CounterType GetCounterType(uint count)
		{
			if (count != 0)
			{
				if (count > 127)
				{
					if (count > 65535)
					{
						return CounterType.Integer;
					}

					return CounterType.Short;
				}

				return CounterType.Byte;
			}

			return CounterType.Zero;
		}

		/// <summary>
		/// Example: 300 becomes tag 2 plus a ushort, three bytes in all, and 70000 becomes tag 4
		/// plus a uint, five bytes.
		/// </summary>
		public static void WriteCounter(this BinaryWriter writer, long count)
		{
			var counterType = GetCounterType(count);
			// Zero also takes this branch. It writes only the tag byte 0 with no payload, because
			// the switch has no case for Zero.
			if (counterType != CounterType.Byte)
			{
				// A tag byte is written here. Zero, Short, Integer and Long are all even, so the
				// reader tells a tag from an inline value by the low bit alone.
				writer.Write((byte)counterType);
				switch (counterType)
				{
					case CounterType.Short:
						writer.Write((ushort)count);
						break;
					case CounterType.Integer:
						writer.Write((uint)count);
						break;
					case CounterType.Long:
						writer.Write(count);
						break;
				}
			}
			else
			{
				// Values 1..127 are packed into one byte as (count << 1) | 1, so the low bit marks
				// an inline value. Example: count 100 is written as 201, and the reader recovers
				// 201 >> 1 = 100.
				writer.Write((byte)(1 + (count << 1)));
			}
		}

		/// <summary>
		/// Same scheme for uint. A value of 0 writes only the tag byte.
		/// </summary>
		public static void WriteCounter(this BinaryWriter writer, uint count)
		{
			var counterType = GetCounterType(count);
			if (counterType != CounterType.Byte)
			{
				writer.Write((byte)counterType);
				switch (counterType)
				{
					case CounterType.Short:
						writer.Write((ushort)count);
						break;
					case CounterType.Integer:
						writer.Write(count);
						break;
				}
			}
			else
			{
				writer.Write((byte)(1 + (count << 1)));
			}
		}

		public static long ReadCounter(this BinaryReader reader)
		{
			var counter = 0L;
			// The out overload always assigns counter, so this initial value is never read.
			ReadCounter(reader, out counter);

			return counter;
		}

		/// <summary>
		/// Example: first byte 201 is odd and decodes to 100. An even byte of 2 reads a ushort, 4
		/// reads a uint and 8 reads a long.
		/// </summary>
		public static void ReadCounter(this BinaryReader reader, out long counter)
		{
			var contents = reader.ReadByte();
			// An even byte is a type tag; an odd byte carries the value itself in its upper seven
			// bits.
			if ((contents & 0x1) == 0)
			{
				switch ((CounterType)contents)
				{
					case CounterType.Zero:
						counter = 0;
						break;
					// A Byte tag (1) is odd, so WriteCounter never emits it as a tag. If it
					// appears in this branch it decodes as 0 and reads no payload.
					case CounterType.Byte:
						counter = 0;
						break;
					case CounterType.Short:
						counter = reader.ReadUInt16();
						break;
					case CounterType.Integer:
						counter = reader.ReadUInt32();
						break;
					case CounterType.Long:
						counter = reader.ReadInt64();
						break;
					// An unknown even tag gives 0 and consumes no payload bytes, so the stream
					// position stays just after the tag.
					default:
						counter = 0;
						break;
				}
			}
			else
			{
				counter = (contents >> 1);
			}
		}

		/// <summary>
		/// uint form. A Long tag of 8 written by the long writer falls into default here and reads
		/// as 0 without consuming its eight bytes.
		/// </summary>
		public static void ReadCounter(this BinaryReader reader, out uint counter)
		{
			var contents = reader.ReadByte();
			if ((contents & 0x1) == 0)
			{
				switch ((CounterType)contents)
				{
					case CounterType.Zero:
						counter = 0;
						break;
					case CounterType.Byte:
						counter = 0;
						break;
					case CounterType.Short:
						counter = reader.ReadUInt16();
						break;
					case CounterType.Integer:
						counter = reader.ReadUInt32();
						break;
					default:
						counter = 0;
						break;
				}
			}
			else
			{
				counter = (uint)(contents >> 1);
			}
		}

		/// <summary>
		/// Writes only the eight-byte Ticks. The DateTimeKind is not stored.
		/// </summary>
		public static void WriteDateTime(this BinaryWriter writer, DateTime dateTime)
		{
			writer.Write(dateTime.Ticks);
		}

		/// <summary>
		/// Example: YYYYMMDDHHMI takes six bytes, two for the year and then one each for month,
		/// day, hour and minute.
		/// </summary>
		public static void WriteDateTime(this BinaryWriter writer, DateTime dateTime, DateTimeUtility.Format format)
		{
			switch (format)
			{
				case DateTimeUtility.Format.YYYY:
					// Year is stored as a 2-byte short. Month, day and the time parts are one byte
					// each, and anything below the chosen precision is dropped.
					writer.Write((short)dateTime.Year);
					break;
				case DateTimeUtility.Format.YYYYMM:
					writer.Write((short)dateTime.Year);
					writer.Write((byte)dateTime.Month);
					break;
				case DateTimeUtility.Format.YYYYMMDD:
					writer.Write((short)dateTime.Year);
					writer.Write((byte)dateTime.Month);
					writer.Write((byte)dateTime.Day);
					break;
				case DateTimeUtility.Format.YYYYMMDDHHMI:
					writer.Write((short)dateTime.Year);
					writer.Write((byte)dateTime.Month);
					writer.Write((byte)dateTime.Day);
					writer.Write((byte)dateTime.Hour);
					writer.Write((byte)dateTime.Minute);
					break;
				case DateTimeUtility.Format.YYYYMMDDHHMISS:
					writer.Write((short)dateTime.Year);
					writer.Write((byte)dateTime.Month);
					writer.Write((byte)dateTime.Day);
					writer.Write((byte)dateTime.Hour);
					writer.Write((byte)dateTime.Minute);
					writer.Write((byte)dateTime.Second);
					break;
				case DateTimeUtility.Format.YYYYMMDDHHMISSMSC:
					writer.Write((short)dateTime.Year);
					writer.Write((byte)dateTime.Month);
					writer.Write((byte)dateTime.Day);
					writer.Write((byte)dateTime.Hour);
					writer.Write((byte)dateTime.Minute);
					writer.Write((byte)dateTime.Second);
					// Milliseconds run from 0 to 999, so they need two bytes.
					writer.Write((short)dateTime.Millisecond);
					break;
				// Any other format falls back to the full eight-byte Ticks.
				default:
					writer.Write(dateTime.Ticks);
					break;
			}
		}

		/// <summary>
		/// Eight bytes of Ticks. Negative spans keep their sign.
		/// </summary>
		public static void WriteTimeSpan(this BinaryWriter writer, TimeSpan span)
		{
			writer.Write(span.Ticks);
		}

		public static void WriteTimeSpan(this BinaryWriter writer, TimeSpan span, TimeSpanUtility.Format format)
		{
			switch (format)
			{
				case TimeSpanUtility.Format.SSMSC:
					// TotalSeconds is truncated to int. Example: 90.75 s is written as 90 plus 750
					// ms.
					writer.Write((int)span.TotalSeconds);
					writer.Write((short)span.Milliseconds);
					break;
				case TimeSpanUtility.Format.HHMISS:
					// TotalHours is truncated to int, so whole days fold into hours: 1 day and 2
					// hours writes 26.
					writer.Write((int)span.TotalHours);
					writer.Write((byte)span.Minutes);
					writer.Write((byte)span.Seconds);
					break;
				case TimeSpanUtility.Format.HHMISSMSC:
					writer.Write((int)span.TotalHours);
					writer.Write((byte)span.Minutes);
					writer.Write((byte)span.Seconds);
					writer.Write((short)span.Milliseconds);
					break;
				case TimeSpanUtility.Format.DDHHMISS:
					// Days is stored in full; only hours, minutes and seconds are narrowed to one
					// byte, where they always fit.
					writer.Write(span.Days);
					writer.Write((byte)span.Hours);
					writer.Write((byte)span.Minutes);
					writer.Write((byte)span.Seconds);
					break;
				default:
					// Formats not listed fall back to the full tick count.
					writer.Write(span.Ticks);
					break;
			}
		}

		public static void WriteDateTimeDynamic(this BinaryWriter writer, DateTime dateTime)
		{
			// DateTime.MinValue is written as a single false byte and read back as MinValue. Every
			// other value costs 9 bytes.
			var hasTime = !dateTime.Equals(DateTime.MinValue);
			writer.Write(hasTime);
			if (hasTime)
			{
				WriteDateTime(writer, dateTime);
			}
		}

		public static void ReadDateTime(this BinaryReader reader, ref DateTime dateTime)
		{
			// Ticks are read back with Utc kind whatever the kind was when written.
			dateTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
		}

		public static DateTime ReadDateTime(this BinaryReader reader)
		{
			return new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
		}

		/// <summary>
		/// Must be called with the format used for writing. Fields below the precision come back as
		/// the smallest valid value, day 1 at midnight, and the kind is Utc.
		/// </summary>
		public static void ReadDateTime(this BinaryReader reader, ref DateTime dateTime, DateTimeUtility.Format format)
		{
			switch (format)
			{
				case DateTimeUtility.Format.YYYY:
					dateTime = new DateTime(reader.ReadInt16(), 1, 1, 0, 0, 0, DateTimeKind.Utc);
					break;
				case DateTimeUtility.Format.YYYYMM:
					dateTime = new DateTime(reader.ReadInt16(), reader.ReadByte(), 1, 0, 0, 0, DateTimeKind.Utc);
					break;
				case DateTimeUtility.Format.YYYYMMDD:
					dateTime = new DateTime(reader.ReadInt16(), reader.ReadByte(), reader.ReadByte(), 0, 0, 0, DateTimeKind.Utc);
					break;
				case DateTimeUtility.Format.YYYYMMDDHHMI:
					dateTime = new DateTime(reader.ReadInt16(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 0, DateTimeKind.Utc);
					break;
				case DateTimeUtility.Format.YYYYMMDDHHMISS:
					dateTime = new DateTime(reader.ReadInt16(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), DateTimeKind.Utc);
					break;
				case DateTimeUtility.Format.YYYYMMDDHHMISSMSC:
					dateTime = new DateTime(reader.ReadInt16(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadInt16(), DateTimeKind.Utc);
					break;
				default:
					dateTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
					break;
			}
		}

		/// <summary>
		/// Pairs with WriteDateTimeDynamic. A false flag returns MinValue without reading ticks.
		/// </summary>
		public static DateTime ReadDateTimeDynamic(this BinaryReader reader)
		{
			return reader.ReadBoolean() ? ReadDateTime(reader) : DateTime.MinValue;
		}

		public static void ReadDateTimeDynamic(this BinaryReader reader, out DateTime dateTime)
		{
			if (reader.ReadBoolean())
			{
				dateTime = ReadDateTime(reader);
			}
			else
			{
				dateTime = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Reads eight bytes of ticks into the caller's span.
		/// </summary>
		public static void ReadTimeSpan(this BinaryReader reader, ref TimeSpan span)
		{
			span = new TimeSpan(reader.ReadInt64());
		}

		public static TimeSpan ReadTimeSpan(this BinaryReader reader)
		{
			return new TimeSpan(reader.ReadInt64());
		}

		public static void ReadTimeSpan(this BinaryReader reader, ref TimeSpan span, TimeSpanUtility.Format format)
		{
			switch (format)
			{
				case TimeSpanUtility.Format.SSMSC:
					// The argument order is days, hours, minutes, seconds, milliseconds. The
					// stored total seconds go into the seconds slot, which may exceed 59; TimeSpan
					// normalizes that.
					span = new TimeSpan(0, 0, 0, reader.ReadInt32(), reader.ReadInt16());
					break;
				case TimeSpanUtility.Format.HHMISS:
					// The three-int constructor takes hours, minutes and seconds, and hours over
					// 23 roll into days.
					span = new TimeSpan(reader.ReadInt32(), reader.ReadByte(), reader.ReadByte());
					break;
				case TimeSpanUtility.Format.HHMISSMSC:
					// Total hours go into the hours slot with zero days, matching how the writer
					// stored TotalHours.
					span = new TimeSpan(0, reader.ReadInt32(), reader.ReadByte(), reader.ReadByte(), reader.ReadInt16());
					break;
				case TimeSpanUtility.Format.DDHHMISS:
					// The four-int constructor takes days, hours, minutes and seconds, matching
					// the DDHHMISS writer.
					span = new TimeSpan(reader.ReadInt32(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
					break;
				default:
					span = new TimeSpan(reader.ReadInt64());
					break;
			}
		}

		// To store >=65k bytes, call WriteVarBinary4Compressed
		public static void WriteVarBinary2Compressed(this BinaryWriter writer, byte[] data)
		{
			// Null data is never compressed. It writes a false flag with length 0, which
			// ReadVarBinary2Compressed turns into null.
			var doCompression = IsDataLargeEnoughToCompress(data);

			// The length prefix below counts the compressed bytes, not the original ones. The
			// boolean flag tells the reader whether to decompress.
			var newData = doCompression ? CompressionUtility.Compress(data) : data;
			ushort len = 0;
			if (newData != null)
			{
				// The check runs after compression. Input over 65535 bytes is accepted here if it
				// compresses small enough, and throws only when the compressed result still does
				// not fit.
				if (newData.Length > ushort.MaxValue)
				{
					throw new OverflowException(string.Format(CultureInfo.InvariantCulture, FormatOverflowException, nameof (WriteVarBinary2Compressed), ushort.MaxValue));
				}

				len = (ushort)newData.Length;
			}

			// The order on the wire is flag, then length, then bytes. ReadVarBinary2Compressed
			// reads them in the same order.
			writer.Write(doCompression);
			writer.Write(len);
			if (0 < len)
			{
				writer.Write(newData);
			}
		}

		/// <summary>
		/// Int32 length with no overflow check, in the same flag-length-bytes order as the two-byte
		/// form.
		/// </summary>
		public static void WriteVarBinary4Compressed(this BinaryWriter writer, byte[] data)
		{
			var doCompression = IsDataLargeEnoughToCompress(data);

			var newData = doCompression ? CompressionUtility.Compress(data) : data;
			var len = (newData != null) ? newData.Length : 0;

			writer.Write(doCompression);
			writer.Write(len);
			if (0 < len)
			{
				writer.Write(newData);
			}
		}

		// To store >=65k bytes, call WriteVarString4Compressed
		public static void WriteVarString2Compressed(this BinaryWriter writer, string value)
		{
			// Uses Encoding.UTF8.GetBytes for an exact-length array rather than the shared buffer.
			// An empty string gives length 0 and reads back as null.
			var data = (value != null) ? Encoding.UTF8.GetBytes(value) : null;
			WriteVarBinary2Compressed(writer, data);
		}

		public static void WriteVarString4Compressed(this BinaryWriter writer, string value)
		{
			// Four-byte form of the compressed string writer, for encoded strings over 65535
			// bytes.
			var data = (value != null) ? Encoding.UTF8.GetBytes(value) : null;
			WriteVarBinary4Compressed(writer, data);
		}

		// To read >=65k bytes, call ReadVarString4Compressed
		public static int ReadVarString2Compressed(this BinaryReader reader, ref string value)
		{
			// data starts as null, and ReadVarBinary2Compressed always reassigns it.
			byte[] data = null;
			// The length returned is the stored (compressed) byte count, not the decoded string
			// length.
			var len = ReadVarBinary2Compressed(reader, ref data, true);
			if (0 < len)
			{
				value = Encoding.UTF8.GetString(data);
			}
			else
			{
				value = null;
			}

			return len;
		}

		public static int ReadVarString4Compressed(this BinaryReader reader, ref string value)
		{
			byte[] data = null;
			// Four-byte counterpart. A zero length sets value to null.
			var len = ReadVarBinary4Compressed(reader, ref data, true);
			if (0 < len)
			{
				value = Encoding.UTF8.GetString(data);
			}
			else
			{
				value = null;
			}

			return len;
		}

		// The 'doDecompression' argument allows for lazy decompression
		public static int ReadVarBinary2Compressed(this BinaryReader reader, ref byte[] data, bool doDecompression)
		{
			var doCompression = reader.ReadBoolean();
			// The length is read whether or not the data is compressed. When doDecompression is
			// false, data keeps the raw compressed bytes and the caller must decompress them
			// later.
			var len = reader.ReadUInt16();

			if (0 < len)
			{
				// A new array of exactly the stored size is always allocated, whatever data held
				// before.
				data = new byte[len];
				var lenRead = reader.ReadCompat(data, 0, len);
				// A short read means the stream ended inside the payload.
				if (lenRead < len)
				{
					throw new EndOfStreamException();
				}

				if (doCompression && doDecompression)
				{
					data = CompressionUtility.Decompress(data);
				}
			}
			else
			{
				data = null;
			}

			// Returns the stored length, not the size of the decompressed data.
			return len;
		}

		// The 'doDecompression' argument allows for lazy decompression
		public static int ReadVarBinary4Compressed(this BinaryReader reader, ref byte[] data, bool doDecompression = true)
		{
			// Same layout as the two-byte reader but with an Int32 length. Decompression happens
			// by default.
			var doCompression = reader.ReadBoolean();
			var len = reader.ReadInt32();

			if (0 < len)
			{
				// This checks the length prefix against the bytes left in a seekable stream before
				// allocating. A corrupt Int32 length then fails fast instead of allocating up to 2
				// GB.
				EnsureAvailable(reader, len);
				data = new byte[len];
				var lenRead = reader.ReadCompat(data, 0, len);
				if (lenRead < len)
				{
					throw new EndOfStreamException();
				}

				if (doCompression && doDecompression)
				{
					data = CompressionUtility.Decompress(data);
				}
			}
			else
			{
				data = null;
			}

			return len;
		}

		private static bool IsDataLargeEnoughToCompress(byte[] data)
		{
			if (data == null)
			{
				return false;
			}

			// Compression is decided by the original length only
			return (data.Length >= MinLengthToApplyCompression);
		}

		/// <summary>
		/// Example: version 3 with maxVersion 2 throws, naming the object's runtime type and
		/// versionVariable.
		/// </summary>
		public static void ValidateVersion(this object o, string versionVariable, byte version, byte maxVersion)
		{
			// This throws for data from a newer format than this code supports. Equal and lower
			// versions pass.
			if (version > maxVersion)
			{
				throw new InvalidDataException($"For {o.GetType().Name}.{versionVariable}, version {version} exceeds the maximum allowable version {maxVersion}.");
			}
		}

		/// <summary>
		/// Calls ValidateVersion on each non-null element. A null list passes.
		/// </summary>
		public static void ValidateListVersion<T>(this List<T> list) where T : IVersionValidator
		{
			if (list != null)
			{
				foreach (var item in list)
				{
					// Null items are skipped rather than treated as errors.
					item?.ValidateVersion();
				}
			}
		}

		/// <summary>
		/// Checks keys and values. TKey is constrained to IVersionValidator as well.
		/// </summary>
		public static void ValidateDictionaryVersion<TKey, TValue>(IDictionary<TKey, TValue> dictionary) where TKey : IVersionValidator where TValue : IVersionValidator
		{
			if (dictionary != null)
			{
				foreach (var pair in dictionary)
				{
					pair.Key?.ValidateVersion();
					pair.Value?.ValidateVersion();
				}
			}
		}

		/// <summary>
		/// Checks values only, for dictionaries whose keys carry no version.
		/// </summary>
		public static void ValidateDictionaryValueOnlyVersion<TKey, TValue>(IDictionary<TKey, TValue> dictionary) where TValue : IVersionValidator
		{
			if (dictionary != null)
			{
				foreach (var pair in dictionary)
				{
					pair.Value?.ValidateVersion();
				}
			}
		}

		/// <summary>
		/// Reads of up to 4096 bytes share the per-thread buffer. Callers must copy the data out,
		/// as the UTF-8 decode does, before the next read on that thread.
		/// </summary>
		private static byte[] GetBuffer(int size)
		{
			// Example: size 5000 allocates a new array, while size 4096 reuses the shared buffer.
			return size > SmallBufferSize ? new byte[size] : GetPreAllocatedBuffer();
		}

		private static byte[] GetPreAllocatedBuffer()
		{
			// The buffer is lazily created once per thread because _smallBuffer is ThreadStatic.
			// Concurrent threads therefore never share it.
			return _smallBuffer ?? (_smallBuffer = new byte[SmallBufferSize]);
		}

		/// <summary>
		/// Non-seekable streams are not checked here; a short read then surfaces later in
		/// ReadCompat or in the caller.
		/// </summary>
		private static void EnsureAvailable(BinaryReader reader, int len)
		{
			// Example: with 10 bytes left and len 20, this throws EndOfStreamException before
			// anything is allocated.
			var stream = reader.BaseStream;
			if (stream.CanSeek && (len > (stream.Length - stream.Position)))
			{
				throw new EndOfStreamException();
			}
		}

		/// <summary>
		/// This caps pre-sizing by the bytes left in a seekable stream, or by 4096 otherwise. A
		/// corrupt count then cannot force a huge allocation; the list still grows if the count is
		/// genuine. A negative len gives a negative capacity and throws.
		/// </summary>
		private static int GetInitialCapacity(BinaryReader reader, int len)
		{
			// Example: len 1000 with 400 bytes left in a seekable stream returns 400. On a stream
			// that cannot seek it returns the smaller of 1000 and 4096, which is 1000.
			var stream = reader.BaseStream;
			var available = stream.CanSeek ? Math.Max(0L, stream.Length - stream.Position) : SmallBufferSize;
			return (int)Math.Min(len, available);
		}

		/// <summary>
		/// Returns the encoded bytes and how many of them count. data can be longer than len when
		/// it is the shared buffer.
		/// </summary>
		private static (byte[] data, int len) GetUTF8Bytes(string s)
		{
			if (s == null)
			{
				return (null, 0);
			}

			var sSize = s.Length;
			if (sSize == 0)
			{
				// An empty string writes a zero length. The readers turn a zero length back into
				// null, so "" and null are indistinguishable on the wire.
				return (Array.Empty<byte>(), 0);
			}

			var data = GetPreAllocatedBuffer();
			var len = 0;

			// Use the pre-allocated buffer if the string size is not too big
			if (sSize <= MaxStringSizeToUseBuffer)
			{
				// Encoding.UTF8.GetBytes throws ArgumentException when the 4096-byte destination
				// cannot hold the output.
				try
				{
					len = Encoding.UTF8.GetBytes(s, 0, sSize, data, 0);
				}
				catch (ArgumentException)
				{
					// Fall back to a new buffer if the pre-allocated one is too small
					data = Encoding.UTF8.GetBytes(s);
					len = data.Length;
				}
			}
			else
			{
				data = Encoding.UTF8.GetBytes(s);
				len = data.Length;
			}

			return (data, len);
		}
	}
}
