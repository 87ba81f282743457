/*
 * BinaryWriter carrying a settable one-byte Version, initialised to 1; the parameterless
 * constructor uses BinaryWriter's protected default, which writes to Stream.Null.
 */
using System;
using System.IO;
using System.Text;

namespace MivoRia.Common.Core.IO
{
	public class VersionedBinaryWriter : BinaryWriter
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
		public VersionedBinaryWriter()
		{
		}
		public VersionedBinaryWriter(Stream output) : base(output)
		{
		}
		public VersionedBinaryWriter(Stream output, Encoding encoding) : base(output, encoding)
		{
		}
		private byte _version = 1;
	}
}
