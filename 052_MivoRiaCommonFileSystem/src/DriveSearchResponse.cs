namespace MivoRia.Common.FileSystem {
	using System;
	using System.Linq;
	using System.Runtime.Serialization;
	using MivoRia.Common.Core.Monitor;
	using MivoRia.Common.Core.Web;
	using MivoRia.Common.Interfaces.Core;

	/// <summary>
	/// DriveSearchResponse.
	/// </summary>
	[DataContract(Namespace="mivoria.com")]
	public class DriveSearchResponse : BaseResponse, IMonitorContent {
		#region Fields

		/// <summary>
		/// Stays null when built from the state-only or exception constructors; Count treats null
		/// as zero drives.
		/// </summary>
		private FlyweightDriveInfo[]	_drives	= null;
		private DriveSearchRequest		_request	= null;

		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSearchResponse"/> class.
		/// </summary>
		public DriveSearchResponse ( ) : base ( ) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSearchResponse"/> class.
		/// </summary>
		/// <param name="state">The state.</param>
		public DriveSearchResponse ( FileSystemConnectionState state ) : base ( state ) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSearchResponse"/> class.
		/// </summary>
		/// <param name="drives">The drives.</param>
		/// <param name="state">State.</param>
		public DriveSearchResponse ( FlyweightDriveInfo[] drives, FileSystemConnectionState state ) : base ( state ) {
			_drives = drives;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSearchResponse"/> class.
		/// </summary>
		/// <param name="ex">The ex.</param>
		/// <param name="state">The state.</param>
		public DriveSearchResponse ( Exception ex, FileSystemConnectionState state ) : base ( ex, state ) {}

		#endregion
		#region Properties

		/// <summary>
		/// Gets the count.
		/// </summary>
		/// <value>
		/// The count.
		/// </value>
		public Int32 Count { get { return ( _drives == null ? 0 : _drives.Length ); } }

		/// <summary>
		/// Gets or sets the drives.
		/// </summary>
		/// <value>
		/// The drives.
		/// </value>
		[DataMember]
		public FlyweightDriveInfo[] Drives {
			get { return _drives; }
			set { _drives = value; }
		}

		/// <summary>
		/// Gets or sets the request.
		/// </summary>
		/// <value>
		/// The request.
		/// </value>
		public DriveSearchRequest Request {
			get { return _request; }
			set { _request = value; }
		}

		#endregion
		#region Functions

		/// <summary>
		/// Returns monitor content.
		/// </summary>
		/// <param name="format">Format of the generated text.</param>
		/// <returns>
		/// String value.
		/// </returns>
		public String GetMonitorContent ( MonitorFormat format ) {
			var html	= new HtmlWriter ( );

			// The title links to the file-system query help page so the monitor output points
			// readers to the query syntax.
			html.Append ( MonitorQuerySingleton.GetMonitorResultsTitle ( format, "querydrives", false,
																		HtmlUtility.Anchor ( WcfFileSystemService.GetQueryHelpUrl ( ), "filesystem" ) ) );

			// An OK response shows the search key and results; otherwise only the stored exception
			// is rendered, so no drive table appears.
			if ( IsOk ) {
				html.Append ( MonitorQuerySingleton.GetMonitorHeaderKeyValue ( format ) );
				// A default or out-of-range drive letter is shown as "*", meaning all drives were
				// searched; this assumes Request was set before the page is built, since a null
				// request would throw here.
				html.TableKeyValueRecord ( "Search-Drive", _request.IsValidDriveLetter ? _request.DriveLetter.ToString ( ) : "*" );

				html.TableKeyValueRecord ( "Results", MonitorQuerySingleton.GetMonitorHeaderContentFooter ( format, _drives ) );

				// Closes the key/value table opened by the header before the body is ended.
				html.TableEnd ( );
			} else {
				html.Append ( MonitorQuerySingleton.GetMonitorException ( format, ExceptionObject ) );
			}

			html.BodyEndHtmlEnd ( );

			return html.ToString ( );
		}

		#endregion
	}
}
