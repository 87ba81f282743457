/*
 * StreamWriter carrying a settable one-byte Version, initialised to 1; nothing in the class
 * changes it.
 */
using System;
using System.IO;
using System.Text;

namespace MivoRia.Common.Core.IO
{
	public class VersionedStreamWriter : StreamWriter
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
		public VersionedStreamWriter(Stream output) : base(output)
		{
		}
		public VersionedStreamWriter(Stream output, Encoding encoding) : base(output, encoding)
		{
		}
		private byte _version = 1;
	}
}
