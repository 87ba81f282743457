namespace MivoRia.Common.FileSystem {
	using System;
	using System.IO;
	using System.Linq;
	using System.ServiceModel;
	using MivoRia.Common.Core.Monitor;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.Core;

	/// <summary>
	/// DownloadFileResponse.
	/// </summary>
	[MessageContract]
	public class DownloadFileResponse : BaseResponse {
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadFileResponse"/> class.
		/// </summary>
		public DownloadFileResponse ( ) : base ( ) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadFileResponse"/> class.
		/// </summary>
		/// <param name="state">The state.</param>
		public DownloadFileResponse ( FileSystemConnectionState state ) : base ( state ) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadFileResponse"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		/// <param name="state">The state.</param>
		public DownloadFileResponse ( Exception ex, FileSystemConnectionState state ) :  base ( ex, state ) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DownloadFileResponse"/> class.
		/// </summary>
		/// <param name="copyFrom">The copy from.</param>
		public DownloadFileResponse ( DownloadFileResponse copyFrom ) : base ( copyFrom ) {
			CreationTimeUtc = copyFrom.CreationTimeUtc;
			LastWriteTimeUtc = copyFrom.LastWriteTimeUtc;
			Stream = copyFrom.Stream;
			TotalFileSize = copyFrom.TotalFileSize;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the creation time UTC.
		/// </summary>
		/// <value>
		/// The creation time UTC.
		/// </value>
		[MessageHeader(MustUnderstand=true)]
		public DateTime CreationTimeUtc { get; set; }

		/// <summary>
		/// Gets or sets the last write time UTC.
		/// </summary>
		/// <value>
		/// The last write time UTC.
		/// </value>
		[MessageHeader(MustUnderstand=true)]
		public DateTime LastWriteTimeUtc { get; set; }

		/// <summary>
		/// Gets or sets the stream.
		/// </summary>
		/// <value>
		/// The stream.
		/// </value>
		[MessageBodyMember(Order=1)]
		public Stream Stream { get; set; }

		/// <summary>
		/// Gets or sets the size of the total file.
		/// </summary>
		/// <value>
		/// The size of the total file.
		/// </value>
		[MessageHeader(MustUnderstand = true)]
		public Int64 TotalFileSize { get; set; }

		#endregion
	}
}
