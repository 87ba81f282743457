using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.Core.IO {
	public partial class JsonObject : BaseVersionedData, IEquatable<JsonObject>, MivoRia.Common.Core.Randomize.IRandomize {
		#region Public Methods
		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>bin 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackBin16(BinaryWriter w) {
			byte[] b = this.BinaryObject;
			// Data longer than 65535 bytes is cut to its first 65535 bytes and no error is raised.
			// A null array is written as an empty bin 16, not as nil.
			ushort len = b == null ? (ushort)0 : (ushort)Math.Min((int)ushort.MaxValue, b.Length);

			// Value
			WriteMessagePackBin16(w, b, len);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>bin 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackBin32(BinaryWriter w) {
			// int.MaxValue is the largest value an int length can hold anyway, so this cap never
			// changes the length.
			byte[] b = this.BinaryObject;
			int len = b == null ? 0 : Math.Min((int)int.MaxValue, b.Length);

			// Value
			WriteMessagePackBin32(w, b, len);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>ext 8</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackExt8(BinaryWriter w) {
			byte[] b = this.BinaryObject;
			// The ext 8 length is capped at 255 bytes, so any longer payload is silently
			// truncated.
			byte len = b == null ? (byte)0 : (byte)Math.Min((int)byte.MaxValue, b.Length);

			// Value
			WriteMessagePackExt8(w, b, len, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>ext 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackExt16(BinaryWriter w) {
			byte[] b = this.BinaryObject;
			// The ext 16 length is capped at 65535 bytes. Null data gives an empty payload that
			// still carries the extension type.
			ushort len = b == null ? (ushort)0 : (ushort)Math.Min((int)ushort.MaxValue, b.Length);

			// Value
			WriteMessagePackExt16(w, b, len, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>ext 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackExt32(BinaryWriter w) {
			byte[] b = this.BinaryObject;
			int len = b == null ? 0 : Math.Min((int)int.MaxValue, b.Length);

			// Value
			WriteMessagePackExt32(w, b, len, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.FloatObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>float 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFloat32(BinaryWriter w) {
			// Value
			WriteMessagePackFloat32(w, (float)this.FloatObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.FloatObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>float 64/double</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFloat64(BinaryWriter w) {
			// Value
			WriteMessagePackFloat64(w, this.FloatObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>uint 8</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackUInt8(BinaryWriter w) {
			// Value
			WriteMessagePackUInt8(w, (byte)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>uint 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackUInt16(BinaryWriter w) {
			// Value
			WriteMessagePackUInt16(w, (ushort)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>uint 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackUInt32(BinaryWriter w) {
			// Value
			WriteMessagePackUInt32(w, (uint)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>uint 64</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackUInt64(BinaryWriter w) {
			// Value
			WriteMessagePackUInt64(w, (ulong)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>positive fixint</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixIntPositive(BinaryWriter w) {
			// Value
			WriteMessagePackFixIntPositive(w, (byte)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>negative fixint</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixIntNegative(BinaryWriter w) {
			// Value
			WriteMessagePackFixIntNegative(w, (byte)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>int 8</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackInt8(BinaryWriter w) {
			// Value
			WriteMessagePackInt8(w, (sbyte)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>int 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackInt16(BinaryWriter w) {
			// Value
			WriteMessagePackInt16(w, (short)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>int 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackInt32(BinaryWriter w) {
			// Value
			WriteMessagePackInt32(w, (int)this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.IntegerObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>int 64</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackInt64(BinaryWriter w) {
			// Value
			WriteMessagePackInt64(w, this.IntegerObject);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixext 1</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixExt1(BinaryWriter w) {
			// Value
			WriteMessagePackFixExt(w, this.BinaryObject, 0xd4, 1, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixext 2</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixExt2(BinaryWriter w) {
			// Value
			WriteMessagePackFixExt(w, this.BinaryObject, 0xd5, 2, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixext 4</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixExt4(BinaryWriter w) {
			// Value
			WriteMessagePackFixExt(w, this.BinaryObject, 0xd6, 4, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixext 8</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixExt8(BinaryWriter w) {
			// Value
			WriteMessagePackFixExt(w, this.BinaryObject, 0xd7, 8, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.BinaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixext 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixExt16(BinaryWriter w) {
			// Value
			WriteMessagePackFixExt(w, this.BinaryObject, 0xd8, 16, this._extensionType);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.StringObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixstr</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixStr(BinaryWriter w) {
			string s = this.StringObject;
			byte[] b = s == null ? null : Encoding.UTF8.GetBytes(s);
			// fixstr can hold at most 31 bytes, so a longer string is cut at byte 31. That cut can
			// split a multi-byte UTF-8 character.
			byte len = b == null ? (byte)0 : (byte)Math.Min(31, b.Length);

			// Value
			WriteMessagePackFixStr(w, b, len);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.StringObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>str 8</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackStr8(BinaryWriter w) {
			string s = this.StringObject;
			byte[] b = s == null ? null : Encoding.UTF8.GetBytes(s);
			// str 8 is capped at 255 encoded bytes. Longer text is truncated, possibly in the
			// middle of a UTF-8 sequence.
			byte len = b == null ? (byte)0 : (byte)Math.Min((int)byte.MaxValue, b.Length);

			// Value
			WriteMessagePackStr8(w, b, len);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.StringObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>str 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackStr16(BinaryWriter w) {
			string s = this.StringObject;
			byte[] b = s == null ? null : Encoding.UTF8.GetBytes(s);
			// str 16 keeps at most 65535 encoded bytes. A null string is written as an empty
			// string, not as nil.
			ushort len = b == null ? (ushort)0 : (ushort)Math.Min((int)ushort.MaxValue, b.Length);

			// Value
			WriteMessagePackStr16(w, b, len);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.StringObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>str 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackStr32(BinaryWriter w) {
			string s = this.StringObject;
			byte[] b = s == null ? null : Encoding.UTF8.GetBytes(s);
			int len = b == null ? 0 : Math.Min((int)int.MaxValue, b.Length);

			// Value
			WriteMessagePackStr32(w, b, len);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.ArrayObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixarray</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixArray(BinaryWriter w) {
			IList<JsonObject> array = this.ArrayObject;
			// fixarray holds at most 15 items, so only the first 15 are written and any extra
			// items are dropped.
			byte count = array == null ? (byte)0 : (byte)Math.Min(15, array.Count);

			// Value
			WriteMessagePackFixArray(w, array, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.ArrayObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>array 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackArray16(BinaryWriter w) {
			IList<JsonObject> array = this.ArrayObject;
			// Only the first 65535 items are written, and the header reports that same capped
			// count.
			ushort count = array == null ? (ushort)0 : (ushort)Math.Min((int)ushort.MaxValue, array.Count);

			// Value
			WriteMessagePackArray16(w, array, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.ArrayObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>array 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackArray32(BinaryWriter w) {
			IList<JsonObject> array = this.ArrayObject;
			int count = array == null ? 0 : Math.Min((int)int.MaxValue, array.Count);

			// Value
			WriteMessagePackArray32(w, array, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.DictionaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixmap</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixMap(BinaryWriter w) {
			IDictionary<string, JsonObject> map = this.DictionaryObject;
			// fixmap holds at most 15 entries; the header count caps how many pairs are written.
			byte count = map == null ? (byte)0 : (byte)Math.Min(15, map.Count);

			// Value
			WriteMessagePackFixMap(w, map, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.DictionaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>map 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackMap16(BinaryWriter w) {
			IDictionary<string, JsonObject> map = this.DictionaryObject;
			ushort count = map == null ? (ushort)0 : (ushort)Math.Min((int)ushort.MaxValue, map.Count);

			// Value
			WriteMessagePackMap16(w, map, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.DictionaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>map 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackMap32(BinaryWriter w) {
			IDictionary<string, JsonObject> map = this.DictionaryObject;
			int count = map == null ? 0 : Math.Min((int)int.MaxValue, map.Count);

			// Value
			WriteMessagePackMap32(w, map, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.ByteDictionaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>fixmap</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackFixByteMap(BinaryWriter w) {
			IDictionary<byte, JsonObject> map = this.ByteDictionaryObject;
			// This uses the same 15-entry cap as the string-keyed fixmap, but the keys are bytes.
			byte count = map == null ? (byte)0 : (byte)Math.Min(15, map.Count);

			// Value
			WriteMessagePackFixMap(w, map, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.ByteDictionaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>map 16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackByteMap16(BinaryWriter w) {
			IDictionary<byte, JsonObject> map = this.ByteDictionaryObject;
			ushort count = map == null ? (ushort)0 : (ushort)Math.Min((int)ushort.MaxValue, map.Count);

			// Value
			WriteMessagePackMap16(w, map, count);
		}

		/// <summary>
		/// <para>Write <see cref="JsonObject.ByteDictionaryObject"/> to <see cref="BinaryWriter"/> in the underlying format <c>map 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public void WriteMessagePackByteMap32(BinaryWriter w) {
			IDictionary<byte, JsonObject> map = this.ByteDictionaryObject;
			int count = map == null ? 0 : Math.Min((int)int.MaxValue, map.Count);

			// Value
			WriteMessagePackMap32(w, map, count);
		}

		/// <summary>
		/// <para>Write a <c>bool</c> in the underlying format <c>true</c> OR <c>false</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, bool b) {
			if (b) {
				WriteMessagePackTrue(w);
			} else {
				WriteMessagePackFalse(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>bool?</c> in the underlying format <c>null</c> OR <c>true</c> OR <c>false</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, bool? b) {
			if (b.HasValue) {
				JsonObject.WriteMessagePack(w, b.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>byte[]</c> in the underlying format <c>bin 8/16/32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, byte[] b) {
			// Null is written as nil, unlike the instance bin writers, which write an empty
			// payload. Example: a 300-byte array writes 0xc5 0x01 0x2C followed by the 300 bytes.
			if (b == null) {
				JsonObject.WriteMessagePackNil(w);
				return;
			}
			int len = b.Length;
			if (len <= byte.MaxValue) {
				WriteMessagePackBin8(w, b, (byte)len);
			} else if (len <= ushort.MaxValue) {
				WriteMessagePackBin16(w, b, (ushort)len);
			} else {
				WriteMessagePackBin32(w, b, len);
			}
		}

		/// <summary>
		/// <para>Write a <c>double</c> in the underlying format <c>float 64/double</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, double d) {
			// Value
			WriteMessagePackFloat64(w, d);
		}

		/// <summary>
		/// <para>Write a <c>double?</c> in the underlying format <c>null</c> or <c>float 64/double</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, double? d) {
			if (d.HasValue) {
				JsonObject.WriteMessagePack(w, d.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>float</c> in the underlying format <c>float 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, float f) {
			// Value
			WriteMessagePackFloat32(w, f);
		}

		/// <summary>
		/// <para>Write a <c>float?</c> in the underlying format <c>null</c> OR <c>float 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, float? f) {
			if (f.HasValue) {
				JsonObject.WriteMessagePack(w, f.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>byte</c> in the underlying format <c>positive fixint</c> OR <c>uint 8</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, byte x) {
			// Value
			if (127 >= x) {
				WriteMessagePackFixIntPositive(w, x);
			} else {
				WriteMessagePackUInt8(w, x);
			}
		}

		/// <summary>
		/// <para>Write a <c>byte?</c> in the underlying format <c>null</c> OR <c>positive fixint</c> OR <c>uint 8</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, byte? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>short</c> in the underlying format <c>positive fixint/uint 8/16</c>
		/// OR <c>negative fixint/int 8/16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, short x) {
			// Value
			if (0 <= x) {
				// Each value takes the smallest form that holds it. Positive values use unsigned
				// types, so 200 becomes uint 8 (0xcc 0xC8) instead of int 16.
				if (127 >= x) {
					WriteMessagePackFixIntPositive(w, (byte)x);
				} else if (255 >= x) {
					WriteMessagePackUInt8(w, (byte)x);
				} else {
					WriteMessagePackUInt16(w, (ushort)x);
				}
			} else {
				// Negative values step through negative fixint, then int 8, then int 16. Example:
				// -100 becomes 0xd0 0x9C.
				if (-32 <= x) {
					WriteMessagePackFixIntNegative(w, (byte)x);
				} else if (-128 <= x) {
					WriteMessagePackInt8(w, (sbyte)x);
				} else {
					WriteMessagePackInt16(w, x);
				}
			}
		}

		/// <summary>
		/// <para>Write a <c>short?</c> in the underlying format <c>null</c> OR <c>positive fixint/uint 8/16</c>
		/// OR <c>negative fixint/int 8/16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, short? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>ushort</c> in the underlying format <c>positive fixint/uint 8/16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, ushort x) {
			// Value
			if (127 >= x) {
				WriteMessagePackFixIntPositive(w, (byte)x);
			} else if (255 >= x) {
				WriteMessagePackUInt8(w, (byte)x);
			} else {
				WriteMessagePackUInt16(w, x);
			}
		}

		/// <summary>
		/// <para>Write a <c>ushort?</c> in the underlying format <c>null</c> OR <c>positive fixint/uint 8/16</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, ushort? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>int</c> in the underlying format <c>positive fixint/uint 8/16/32</c>
		/// OR <c>negative fixint/int 8/16/32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, int x) {
			// Value
			if (0 <= x) {
				if (127 >= x) {
					WriteMessagePackFixIntPositive(w, (byte)x);
				} else if (255 >= x) {
					WriteMessagePackUInt8(w, (byte)x);
				} else if (UInt16.MaxValue >= x) {
					WriteMessagePackUInt16(w, (ushort)x);
				} else {
					WriteMessagePackUInt32(w, (uint)x);
				}
			} else {
				if (-32 <= x) {
					WriteMessagePackFixIntNegative(w, (byte)x);
				} else if (-128 <= x) {
					WriteMessagePackInt8(w, (sbyte)x);
				} else if (Int16.MinValue <= x) {
					WriteMessagePackInt16(w, (short)x);
				} else {
					WriteMessagePackInt32(w, x);
				}
			}
		}

		/// <summary>
		/// <para>Write a <c>int?</c> in the underlying format <c>null</c> OR <c>positive fixint/uint 8/16/32</c>
		/// OR <c>negative fixint/int 8/16/32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, int? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>uint</c> in the underlying format <c>positive fixint/uint 8/16/32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, uint x) {
			// Value
			if (127u >= x) {
				WriteMessagePackFixIntPositive(w, (byte)x);
			} else if (255u >= x) {
				WriteMessagePackUInt8(w, (byte)x);
			} else if (UInt16.MaxValue >= x) {
				WriteMessagePackUInt16(w, (ushort)x);
			} else {
				WriteMessagePackUInt32(w, x);
			}
		}

		/// <summary>
		/// <para>Write a <c>uint?</c> in the underlying format <c>null</c> OR <c>positive fixint/uint 8/16/32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, uint? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>long</c> in the underlying format <c>positive fixint/uint 8/16/32/64</c>
		/// OR <c>negative fixint/int 8/16/32/64</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, long x) {
			// Value
			if (0L <= x) {
				// Positive values above UInt32.MaxValue use uint 64 here, unlike
				// WriteMessagePackInteger, which writes them as int 64.
				if (127L >= x) {
					WriteMessagePackFixIntPositive(w, (byte)x);
				} else if (255L >= x) {
					WriteMessagePackUInt8(w, (byte)x);
				} else if (UInt16.MaxValue >= x) {
					WriteMessagePackUInt16(w, (ushort)x);
				} else if (UInt32.MaxValue >= x) {
					WriteMessagePackUInt32(w, (uint)x);
				} else {
					WriteMessagePackUInt64(w, (ulong)x);
				}
			} else {
				if (-32L <= x) {
					WriteMessagePackFixIntNegative(w, (byte)x);
				} else if (-128L <= x) {
					WriteMessagePackInt8(w, (sbyte)x);
				} else if (Int16.MinValue <= x) {
					WriteMessagePackInt16(w, (short)x);
				} else if (Int32.MinValue <= x) {
					WriteMessagePackInt32(w, (int)x);
				} else {
					WriteMessagePackInt64(w, x);
				}
			}
		}

		/// <summary>
		/// <para>Write a <c>long?</c> in the underlying format <c>null</c> OR <c>positive fixint/uint 8/16/32/64</c>
		/// OR <c>negative fixint/int 8/16/32/64</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, long? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>ulong</c> in the underlying format <c>positive fixint/uint 8/16/32/64</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, ulong x) {
			// Value
			if (127ul >= x) {
				WriteMessagePackFixIntPositive(w, (byte)x);
			} else if (255ul >= x) {
				WriteMessagePackUInt8(w, (byte)x);
			} else if (UInt16.MaxValue >= x) {
				WriteMessagePackUInt16(w, (ushort)x);
			} else if (UInt32.MaxValue >= x) {
				WriteMessagePackUInt32(w, (uint)x);
			} else {
				WriteMessagePackUInt64(w, x);
			}
		}

		/// <summary>
		/// <para>Write a <c>ulong?</c> in the underlying format <c>null</c> OR <c>positive fixint/uint 8/16/32/64</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, ulong? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>DateTime</c> in the underlying integer format of its <see cref="DateTime.Ticks"/> property.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, DateTime x) {
			// Only Ticks is written, so the Kind (UTC, local or unspecified) is lost. A reader
			// gets back only a tick count.
			JsonObject.WriteMessagePack(w, x.Ticks);
		}

		/// <summary>
		/// <para>Write a <c>DateTime?</c> in the underlying format <c>null</c> OR the integer format of its <see cref="DateTime.Ticks"/> property.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, DateTime? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value.Ticks);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>TimeSpan</c> in the underlying integer format of its <see cref="TimeSpan.Ticks"/> property.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, TimeSpan x) {
			// Negative durations have negative ticks and so take the signed integer branches.
			JsonObject.WriteMessagePack(w, x.Ticks);
		}

		/// <summary>
		/// <para>Write a <c>TimeSpan?</c> in the underlying format <c>null</c> OR the integer format of its <see cref="TimeSpan.Ticks"/> property.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, TimeSpan? x) {
			if (x.HasValue) {
				JsonObject.WriteMessagePack(w, x.Value.Ticks);
			} else {
				JsonObject.WriteMessagePackNil(w);
			}
		}

		/// <summary>
		/// <para>Write a <c>string</c> in the underlying format <c>fixstr/str 8/16/32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, string s) {
			// Value
			if (s == null) {
				WriteMessagePackNil(w);
				return;
			}

			byte[] buff;
			int written;
			int length = s.Length;
			// Short strings are encoded into the shared buffer to avoid allocating. If the UTF-8
			// output does not fit, GetBytes throws ArgumentException and the code falls back to a
			// new array. The length test counts chars, but one char can need up to three UTF-8
			// bytes, which is why the fallback is needed.
			if (length <= JsonObject.MaxStringSizeToUseBuffer) {
				// The shared buffer is reused, so its bytes must be written out before anything
				// else asks for it again; the nested writes below finish before this method
				// returns.
				buff = GetPreAllocatedBuffer();
				try {
					written = System.Text.Encoding.UTF8.GetBytes(s, 0, length, buff, 0);
				} catch (ArgumentException) {
					buff = System.Text.Encoding.UTF8.GetBytes(s);
					written = buff.Length;
				}
			} else {
				buff = System.Text.Encoding.UTF8.GetBytes(s);
				written = buff.Length;
			}

			// Add the string's size
			if (written <= 31) {
				JsonObject.WriteMessagePackFixStr(w, buff, (byte)written);
			} else if (written <= byte.MaxValue) {
				JsonObject.WriteMessagePackStr8(w, buff, (byte)written);
			} else if (written <= ushort.MaxValue) {
				JsonObject.WriteMessagePackStr16(w, buff, (ushort)written);
			} else {
				JsonObject.WriteMessagePackStr32(w, buff, written);
			}
		}

		/// <summary>
		/// <para>Write the header of an <c>array</c> in the underlying format <c>fixarray/array 16/array 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void StartWriteMessagePackArray(BinaryWriter w, int count) {
			// The count must be non-negative. A negative int would pass the first test and OR into
			// a corrupt fixarray byte. Example: a count of 20 writes 0xdc 0x00 0x14.
			if (count <= 15) {
				w.Write((Byte)(count | 0x90));
			} else if (count <= UInt16.MaxValue) {
				w.Write((Byte)0xdc);
				WriteFlipBytes(w, (UInt16)count);
			} else {
				w.Write((Byte)0xdd);
				WriteFlipBytes(w, count);
			}
		}

		/// <summary>
		/// <para>Write the header of a <c>map</c> in the underlying format <c>fixmap/map 16/map 32</c>.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void StartWriteMessagePackMap(BinaryWriter w, int count, bool writeAsByte = true) {
			// With writeAsByte false, even a count of 0..15 gets the three-byte map 16 header, so
			// a reader always sees the 0xde form. Counts above UInt16.MaxValue still use map 32
			// whatever the flag says.
			if (count <= 15 && writeAsByte) {
				w.Write((Byte)(count | 0x80));
			} else if (count <= UInt16.MaxValue) {
				w.Write((Byte)0xde);
				WriteFlipBytes(w, (UInt16)count);
			} else {
				w.Write((Byte)0xdf);
				WriteFlipBytes(w, count);
			}
		}

		/// <summary>
		/// <para>Write a IP address in the underlying format <c>bin 8</c> of its <see cref="System.Net.IPAddress.GetAddressBytes"/> method.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, IPAddress address) {
			if (address == null) {
				JsonObject.WriteMessagePackNil(w);
				return;
			}

			// Address bytes are 4 or 16 long, so the byte cast for the bin 8 length cannot
			// overflow.
			byte[] buff = address.GetAddressBytes();
			JsonObject.WriteMessagePackBin8(w, buff, (byte)buff.Length);
		}

		/// <summary>
		/// <para>Write a IP address in the underlying format <c>null</c> OR <c>bin 8</c> of its <see cref="IPAddressStruct.GetAddressBytes"/> method.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, IPAddressStruct? address) {
			if (!address.HasValue) {
				JsonObject.WriteMessagePackNil(w);
				return;
			}
			JsonObject.WriteMessagePack(w, address.Value);
		}

		/// <summary>
		/// <para>Write a IP address in the underlying format <c>bin 8</c> of its <see cref="IPAddressStruct.GetAddressBytes"/> method.</para>
		/// <para>https://github.com/msgpack/msgpack/blob/master/spec.md</para>
		/// </summary>
		/// <param name="w">Open <see cref="BinaryWriter"/> to write to.</param>
		public static void WriteMessagePack(BinaryWriter w, IPAddressStruct address) {
			// The shared buffer holds the address bytes only until the bin 8 write below. Exactly
			// 4 bytes are written for IPv4 and 16 for IPv6, whatever else the buffer contains.
			byte[] buff = GetPreAllocatedBuffer();
			address.GetAddressBytes(buff);
			JsonObject.WriteMessagePackBin8(w, buff, (byte)(address.IsIPv4 ? 4 : 16));
		}
		#endregion

		#region Private Methods
		#region Common MessagePack Methods
		#region Object Types
		private static void WriteMessagePackArray(BinaryWriter w, JsonObject data) {
			IList<JsonObject> array = (IList<JsonObject>)data._object;

			// Add the array's length
			int arrayLength = array == null ? 0 : array.Count;
			// A null array writes an empty fixarray (0x90), not nil.
			if (arrayLength <= 15) {
				JsonObject.WriteMessagePackFixArray(w, array, (byte)arrayLength);
			} else if (arrayLength <= UInt16.MaxValue) {
				JsonObject.WriteMessagePackArray16(w, array, (UInt16)arrayLength);
			} else {
				JsonObject.WriteMessagePackArray32(w, array, arrayLength);
			}
		}

		private static void WriteMessagePackBoolean(BinaryWriter w, JsonObject data) {
			// A null or non-bool object throws on unboxing here.
			JsonObject.WriteMessagePack(w, (bool)data._object);
		}

		private static void WriteMessagePackBinary(BinaryWriter w, JsonObject data) {
			Byte[] b = (Byte[])data._object;

			// Add the binary's length
			int binLength = b == null ? 0 : b.Length;
			// A null byte array writes an empty bin 8 (0xc4 0x00).
			if (binLength <= Byte.MaxValue) {
				JsonObject.WriteMessagePackBin8(w, b, (Byte)binLength);
			} else if (binLength <= UInt16.MaxValue) {
				JsonObject.WriteMessagePackBin16(w, b, (ushort)binLength);
			} else {
				JsonObject.WriteMessagePackBin32(w, b, binLength);
			}
		}

		private static void WriteMessagePackDictionary(BinaryWriter w, JsonObject data) {
			IDictionary<string, JsonObject> map = (IDictionary<string, JsonObject>)data._object;

			// Add the map's size
			int mapCount = map == null ? 0 : map.Count;
			// A null map writes an empty fixmap (0x80).
			if (mapCount <= 15) {
				JsonObject.WriteMessagePackFixMap(w, map, (byte)mapCount);
			} else if (mapCount <= UInt16.MaxValue) {
				JsonObject.WriteMessagePackMap16(w, map, (ushort)mapCount);
			} else {
				JsonObject.WriteMessagePackMap32(w, map, mapCount);
			}
		}

		private static void WriteMessagePackByteDictionary(BinaryWriter w, JsonObject data) {
			IDictionary<byte, JsonObject> map = (IDictionary<byte, JsonObject>)data._object;

			// Add the map's size
			int mapCount = map == null ? 0 : map.Count;
			if (mapCount <= 15) {
				JsonObject.WriteMessagePackFixMap(w, map, (byte)mapCount);
			} else if (mapCount <= UInt16.MaxValue) {
				JsonObject.WriteMessagePackMap16(w, map, (ushort)mapCount);
			} else {
				JsonObject.WriteMessagePackMap32(w, map, mapCount);
			}
		}

		private static void WriteMessagePackFloat(BinaryWriter w, JsonObject data) {
			// A boxed double is written as float 64. Any other boxed value is unboxed as float, so
			// it must be exactly Single or the cast throws.
			if (data._object is Double) {
				JsonObject.WriteMessagePackFloat64(w, (double)data._object);
			} else {
				JsonObject.WriteMessagePackFloat32(w, (float)data._object);
			}
		}

		private static void WriteMessagePackInteger(BinaryWriter w, JsonObject data) {
			// Figure out which type of long is stored, ulong or long
			long val;
			// A boxed long takes this branch and anything else is unboxed as ulong, so the stored
			// object must be exactly Int64 or UInt64; any other boxed integer type throws
			// InvalidCastException.
			if (data._object is Int64) {
				// long (Int64)
				val = (long)data._object;
				// Positive longs above UInt32.MaxValue go out as int 64, not uint 64, so the value
				// keeps its signed type when read back. Example: 5000000000 is written as 0xd3
				// followed by eight big-endian bytes.
				if (0L <= val) {
					// Positive
					if (127L >= val) {
						// Positive FixINT
						JsonObject.WriteMessagePackFixIntPositive(w, (byte)val);
					} else if (255L >= val) {
						// UInt8
						JsonObject.WriteMessagePackUInt8(w, (byte)val);
					} else if (UInt16.MaxValue >= val) {
						// UInt16
						JsonObject.WriteMessagePackUInt16(w, (ushort)val);
					} else if (UInt32.MaxValue >= val) {
						// UInt32
						JsonObject.WriteMessagePackUInt32(w, (uint)val);
					} else {
						// Max long is handled here
						JsonObject.WriteMessagePackInt64(w, val);
					}
				} else {
					// Negative
					if (-32L <= val) {
						// Negative FixINT
						JsonObject.WriteMessagePackFixIntNegative(w, (byte)val);
					} else if (-128L <= val) {
						// Int8
						JsonObject.WriteMessagePackInt8(w, (sbyte)val);
					} else if (Int16.MinValue <= val) {
						// Int16
						JsonObject.WriteMessagePackInt16(w, (short)val);
					} else if (Int32.MinValue <= val) {
						// Int32
						JsonObject.WriteMessagePackInt32(w, (int)val);
					} else {
						// Min long is handled here
						JsonObject.WriteMessagePackInt64(w, val);
					}
				}
			} else {
				// ulong (UInt64)
				ulong valU = (ulong)data._object;
				// A ulong picks the smallest unsigned encoding, so a ulong that fits in 0..127
				// produces the same byte as a small long. Example: 200 becomes 0xcc 0xC8.
				if (127ul >= valU) {
					// Positive FixINT
					JsonObject.WriteMessagePackFixIntPositive(w, (byte)valU);
				} else if (255ul >= valU) {
					// UInt8
					JsonObject.WriteMessagePackUInt8(w, (byte)valU);
				} else if (UInt16.MaxValue >= valU) {
					// UInt16
					JsonObject.WriteMessagePackUInt16(w, (ushort)valU);
				} else if (UInt32.MaxValue >= valU) {
					// UInt32
					JsonObject.WriteMessagePackUInt32(w, (uint)valU);
				} else {
					// UInt64
					JsonObject.WriteMessagePackUInt64(w, valU);
				}
			}
		}

		private static void WriteMessagePackString(BinaryWriter w, JsonObject data) {
			string s = (string)data._object;
			byte[] buff = s == null ? null : Encoding.UTF8.GetBytes(s);

			// Add the string's size
			int strLength = buff == null ? 0 : buff.Length;
			// A null string writes an empty fixstr (0xa0), unlike the public string writer, which
			// writes nil.
			if (strLength <= 31) {
				JsonObject.WriteMessagePackFixStr(w, buff, (byte)strLength);
			} else if (strLength <= Byte.MaxValue) {
				JsonObject.WriteMessagePackStr8(w, buff, (byte)strLength);
			} else if (strLength <= UInt16.MaxValue) {
				JsonObject.WriteMessagePackStr16(w, buff, (ushort)strLength);
			} else {
				JsonObject.WriteMessagePackStr32(w, buff, strLength);
			}
		}
		#endregion
		/// <summary>
		/// The data argument is ignored; the nil marker 0xc0 is written for any value.
		/// </summary>
		private static void WriteMessagePackNil(BinaryWriter w, JsonObject data) {
			// Nil
			w.Write((byte)0xc0);
		}
		#endregion
		#region The Format
		#region Write Binary Objects
		// https://github.com/msgpack/msgpack/blob/master/spec.md#bin-format-family
		private static void WriteMessagePackBin8(BinaryWriter w, byte[] data, byte len) {
			// Write the Reserved Byte
			w.Write((byte)0xc4);

			// Add the Length
			w.Write(len);

			// Value
			if (0 < len) {
				// With a zero length the data array is never read, so null data is allowed for an
				// empty payload.
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#bin-format-family
		private static void WriteMessagePackBin16(BinaryWriter w, byte[] data, ushort len) {
			// Write the Reserved Byte
			w.Write((byte)0xc5);

			// Add the Length
			WriteFlipBytes(w, len);

			// Value
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#bin-format-family
		private static void WriteMessagePackBin32(BinaryWriter w, byte[] data, int len) {
			// Write the Reserved Byte
			w.Write((byte)0xc6);

			// Add the Length
			WriteFlipBytes(w, len);

			// Value
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#ext-format-family
		private static void WriteMessagePackExt8(BinaryWriter w, byte[] data, byte len, byte type) {
			// Write the Reserved Byte
			w.Write((byte)0xc7);

			// Add the Length, the Type, then the Value
			w.Write(len);
			// The ext layout is marker, length, type, then payload. Moving the type before the
			// length would break readers.
			w.Write(type);
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#ext-format-family
		private static void WriteMessagePackExt16(BinaryWriter w, byte[] data, ushort len, byte type) {
			// Write the Reserved Byte
			w.Write((byte)0xc8);

			// Add the Length, the Type, then the Value
			WriteFlipBytes(w, len);
			w.Write(type);
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#ext-format-family
		private static void WriteMessagePackExt32(BinaryWriter w, byte[] data, int len, byte type) {
			// Write the Reserved Byte
			w.Write((byte)0xc9);

			// Add the Length, the Type, then the Value
			WriteFlipBytes(w, len);
			w.Write(type);
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}
		#endregion
		#region Write Float Objects
		// https://github.com/msgpack/msgpack/blob/master/spec.md#float-format-family
		private static void WriteMessagePackFloat32(BinaryWriter w, float f) {
			// Write the Reserved Byte
			w.Write((byte)0xca);

			// Float
			WriteFlipBytes(w, f);
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#float-format-family
		private static void WriteMessagePackFloat64(BinaryWriter w, double d) {
			// Write the Reserved Byte
			w.Write((byte)0xcb);

			// Double
			WriteFlipBytes(w, d);
		}
		#endregion
		#region Write Integer Objects
		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackUInt8(BinaryWriter w, byte n) {
			// Write the Reserved Byte
			w.Write((byte)0xcc);

			// UInt 8
			w.Write(n);
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackUInt16(BinaryWriter w, ushort n) {
			// Write the Reserved Byte
			w.Write((byte)0xcd);

			// UInt16
			WriteFlipBytes(w, n);
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackUInt32(BinaryWriter w, uint n) {
			// Write the Reserved Byte
			w.Write((byte)0xce);

			// UInt32
			WriteFlipBytes(w, n);
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackUInt64(BinaryWriter w, ulong n) {
			// Write the Reserved Byte
			w.Write((byte)0xcf);

			// UInt64
			WriteFlipBytes(w, n);
		}

		/// <summary>
		/// Positive fixint is the raw byte 0x00..0x7F, so callers must only pass 0..127; a value of
		/// 128 or more would be read back as a type marker instead of a number.
		/// </summary>
		private static void WriteMessagePackFixIntPositive(BinaryWriter w, byte n) {
			// The first bit is already 0, so no need to set it
			w.Write(n);
		}

		/// <summary>
		/// Negative fixint covers -32..-1; the caller passes the value truncated to a byte, whose
		/// top three bits are already 111, so OR-ing 0xE0 leaves it unchanged. Example: -5
		/// truncates to 0xFB, and 0xE0 | 0xFB is still 0xFB. Callers must keep the value in
		/// -32..-1, since anything smaller would lose bits and decode as a different number.
		/// </summary>
		private static void WriteMessagePackFixIntNegative(BinaryWriter w, byte n) {
			// Set the three most significant bits of the negative number to 111, then the rest
			// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
			w.Write((byte)(0xE0 | n));
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackInt8(BinaryWriter w, sbyte n) {
			// Write the Reserved Byte
			w.Write((byte)0xd0);

			// Value
			w.Write(n);
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackInt16(BinaryWriter w, short n) {
			// Write the Reserved Byte
			w.Write((byte)0xd1);

			// Value
			WriteFlipBytes(w, n);
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackInt32(BinaryWriter w, int n) {
			// Write the Reserved Byte
			w.Write((byte)0xd2);

			// Value
			WriteFlipBytes(w, n);
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#int-format-family
		private static void WriteMessagePackInt64(BinaryWriter w, long n) {
			// Write the Reserved Byte
			w.Write((byte)0xd3);

			// Value
			WriteFlipBytes(w, n);
		}
		#endregion
		#region Write Str Objects
		// https://github.com/msgpack/msgpack/blob/master/spec.md#ext-format-family
		private static void WriteMessagePackFixExt(BinaryWriter w, byte[] data, byte reservedCode, byte maxLen, byte type) {
			// Write the Reserved Byte, Type, then pad with 0 or cut off the rest
			w.Write(reservedCode);
			// The type byte comes right after the marker, before the payload, as the ext layout
			// requires.
			w.Write(type);
			int length = data == null ? 0 : data.Length;
			// Fixext payloads always have exactly maxLen bytes. Shorter data is padded with zeros
			// and longer data is cut, so a reader cannot tell trailing zero bytes from padding.
			// Example: data {1,2} with fixext 4 writes 01 02 00 00.
			for (byte i = 0; i < maxLen; i++) {
				if (i < length) {
					w.Write(data[i]);
				} else {
					w.Write((byte)0);
				}
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#str-format-family
		private static void WriteMessagePackFixStr(BinaryWriter w, byte[] data, byte len) {
			// Write the Reserved Byte + Length
			w.Write((byte)(len | 0xa0));

			// Value
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#str-format-family
		private static void WriteMessagePackStr8(BinaryWriter w, byte[] data, byte len) {
			// Write the Reserved Byte
			w.Write((byte)0xd9);

			// Add the Length
			w.Write(len);

			// Value
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#str-format-family
		private static void WriteMessagePackStr16(BinaryWriter w, byte[] data, ushort len) {
			// Write the Reserved Byte
			w.Write((byte)0xda);

			// Add the Length
			w.Write((byte)((len >> 8) & byte.MaxValue));
			w.Write((byte)(len & byte.MaxValue));

			// Value
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#str-format-family
		private static void WriteMessagePackStr32(BinaryWriter w, byte[] data, int len) {
			// Write the Reserved Byte
			w.Write((byte)0xdb);

			// Add the Length
			WriteFlipBytes(w, len);

			// Value
			if (0 < len) {
				w.Write(data, 0, len);
			}
		}
		#endregion
		#region Write Array Objects
		// https://github.com/msgpack/msgpack/blob/master/spec.md#compatibility-with-json-and-messagepack
		// https://github.com/msgpack/msgpack/blob/master/spec.md#array-format-family
		private static void WriteMessagePackFixArray(BinaryWriter w, IList<JsonObject> array, byte count) {
			// Write the Reserved Byte + Count
			w.Write((byte)(count | 0x90));

			// Need to write all items in the array to the buffer in sequence
			if (0 < count) {
				// An empty array needs only its header byte; in that case the list may be null and
				// is never touched.
				WriteMessagePackArray(w, array, count);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#array-format-family
		private static void WriteMessagePackArray16(BinaryWriter w, IList<JsonObject> array, ushort count) {
			// Write the Reserved Byte
			w.Write((byte)0xdc);

			// Add the Length
			WriteFlipBytes(w, count);

			// Need to write all items in the array to the buffer in sequence
			if (0 < count) {
				WriteMessagePackArray(w, array, count);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#array-format-family
		private static void WriteMessagePackArray32(BinaryWriter w, IList<JsonObject> array, int count) {
			// Write the Reserved Byte
			w.Write((byte)0xdd);

			// Add the Length
			WriteFlipBytes(w, count);

			// Need to write all items in the array to the buffer in sequence
			if (0 < count) {
				WriteMessagePackArray(w, array, count);
			}
		}

		/// <summary>
		/// Only the first count items are written. The header was already written with that count,
		/// so writing more or fewer items would misalign every value that follows in the stream.
		/// </summary>
		private static void WriteMessagePackArray(BinaryWriter w, IList<JsonObject> array, int count) {
			for (int i = 0; i < count; i++) {
				// Each element writes itself, which recurses into nested arrays and maps. A null
				// element would throw here, because no nil is written in its place.
				array[i].WriteMessagePack(w);
			}
		}
		#endregion
		#region Write Map Objects
		// https://github.com/msgpack/msgpack/blob/master/spec.md#map-format-family
		private static void WriteMessagePackFixMap(BinaryWriter w, IDictionary<string, JsonObject> map, byte count) {
			// Write the Reserved Byte + Count
			w.Write((byte)(count | 0x80));

			// Add whole map sequentially
			if (0 < count) {
				// The header count limits how many entries are written; the private
				// WriteMessagePackMap overload is expected to write exactly count key/value pairs
				// so the header stays correct.
				WriteMessagePackMap(w, map, count);
			}
		}

		private static void WriteMessagePackFixMap(BinaryWriter w, IDictionary<byte, JsonObject> map, byte count) {
			// Write the Reserved Byte + Count
			w.Write((byte)(count | 0x80));

			// Add whole map sequentially
			if (0 < count) {
				WriteMessagePackMap(w, map, count);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#map-format-family
		private static void WriteMessagePackMap16(BinaryWriter w, IDictionary<string, JsonObject> map, ushort count) {
			// Write the Reserved Byte
			w.Write((byte)0xde);

			// Add the Length
			WriteFlipBytes(w, count);

			// Add whole map sequentially
			if (0 < count) {
				WriteMessagePackMap(w, map, count);
			}
		}

		private static void WriteMessagePackMap16(BinaryWriter w, IDictionary<byte, JsonObject> map, ushort count) {
			// Write the Reserved Byte
			w.Write((byte)0xde);

			// Add the Length
			WriteFlipBytes(w, count);

			// Add whole map sequentially
			if (0 < count) {
				WriteMessagePackMap(w, map, count);
			}
		}

		// https://github.com/msgpack/msgpack/blob/master/spec.md#map-format-family
		private static void WriteMessagePackMap32(BinaryWriter w, IDictionary<string, JsonObject> map, int count) {
			// Write the Reserved Byte
			w.Write((byte)0xdf);

			// Add the Length
			WriteFlipBytes(w, count);

			// Add whole map sequentially
			if (0 < count) {
				WriteMessagePackMap(w, map, count);
			}
		}

		private static void WriteMessagePackMap32(BinaryWriter w, IDictionary<byte, JsonObject> map, int count) {
			// Write the Reserved Byte
			w.Write((byte)0xdf);

			// Add the Length
			WriteFlipBytes(w, count);

			// Add whole map sequentially
			if (0 < count) {
				WriteMessagePackMap(w, map, count);
			}
		}
		#endregion
		#endregion
		#endregion
	}
}
