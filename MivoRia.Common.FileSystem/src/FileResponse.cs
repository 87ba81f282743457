/*
 * Extends the base response with a transferred byte count and a skipped flag. The exception and
 * state-only constructors leave ByteCount at 0 and Skipped false. The copy constructor copies both
 * fields after the base copies its own.
 */
using System;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

namespace MivoRia.Common.FileSystem
	{
	public class FileResponse : BaseResponse
		{
		private bool _skipped;
		private long _byteCount;
		public long ByteCount { get => _byteCount; set => _byteCount = value; }
		public bool Skipped { get => _skipped; set => _skipped = value; }

		public FileResponse( )
			{ }

		public FileResponse( FileSystemConnectionState state ) : base( state )
			{ }

		public FileResponse( long byteCount, FileSystemConnectionState state ) : base( state )
			{
			_byteCount = byteCount;
			}

		public FileResponse( Exception ex, FileSystemConnectionState state ) : base( ex, state )
			{ }

		public FileResponse( FileResponse copyFrom ) : base( copyFrom )
			{
			_byteCount = copyFrom._byteCount;
			_skipped = copyFrom._skipped;
			}
		}
	}
