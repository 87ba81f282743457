/*
 * BinaryReader carrying a settable one-byte Version, initialised to 1, that callers can use while
 * reading.
 */
using System;
using System.IO;
using System.Text;

namespace MivoRia.Common.Core.IO
{
	public class VersionedBinaryReader : BinaryReader
	{
		public byte Version
		{
			get
			{
				return this._version;
			}
			set
			{
				this._version = value;
			}
		}
		public VersionedBinaryReader(Stream input) : base(input)
		{
		}
		public VersionedBinaryReader(Stream input, Encoding encoding) : base(input, encoding)
		{
		}
		private byte _version = 1;
	}
}
