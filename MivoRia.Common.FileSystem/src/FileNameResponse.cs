/*
 * Adds a name to a file response. Name is trimmed and length-limited by the service's path byte
 * limit through its setter. Each constructor lets the base take the byte count, exception,
 * connection state or source response, then assigns Name through the property so the same limits
 * apply.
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
	public class FileNameResponse : FileResponse
		{
		private string _name;
		public string Name { get => _name; set => Helpers.SetMemberCustomized( ref _name, value, (int)WcfFileSystemService.DataLimit.PathBytes, ConfigParameter.SetMemberOptions.Trim ); }

		public FileNameResponse( )
			{ }

		public FileNameResponse( FileSystemConnectionState state ) : base( state )
			{ }

		public FileNameResponse( string name, long byteCount, FileSystemConnectionState state ) : base( byteCount, state )
			{
			this.Name = name;
			}

		public FileNameResponse( string name, Exception ex, FileSystemConnectionState state ) : base( ex, state )
			{
			this.Name = name;
			}

		public FileNameResponse( string name, FileResponse fileResponse ) : base( fileResponse )
			{
			this.Name = name;
			}
		}
	}
