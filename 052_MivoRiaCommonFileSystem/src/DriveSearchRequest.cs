namespace MivoRia.Common.FileSystem {
	using System;
	using System.Runtime.Serialization;
	using System.ServiceModel;
	using MivoRia.Common.Core.Utility;

	/// <summary>
	/// DriveSearchRequest.
	/// </summary>
	[DataContract(Namespace="mivoria.com")]
	public class DriveSearchRequest : BaseRequest {
		#region Fields

		/// <summary>
		/// The connection state carries no DataMember attribute, so only the drive letter is
		/// serialised in the contract.
		/// </summary>
		private FileSystemConnectionState	_connectionState	= default(FileSystemConnectionState);
		private Char						_driveLetter		= default(Char);

		#endregion
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSearchRequest"/> class.
		/// </summary>
		public DriveSearchRequest ( ) : base ( ) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSearchRequest"/> class.
		/// </summary>
		/// <param name="driveLetter">The drive letter.</param>
		public DriveSearchRequest ( Char driveLetter ) : this ( driveLetter, FileSystemConnectionState.None ) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSearchRequest"/> class.
		/// </summary>
		/// <param name="driveLetter">The drive letter.</param>
		/// <param name="connectionState">The connection state.</param>
		public DriveSearchRequest ( Char driveLetter, FileSystemConnectionState connectionState ) {
			// Goes through the property setters so the drive letter is normalised to upper case
			// even when set at construction.
			DriveLetter = driveLetter;
			ConnectionState = connectionState;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the state of the connection.
		/// </summary>
		/// <value>
		/// The state of the connection.
		/// </value>
		public FileSystemConnectionState ConnectionState {
			get { return _connectionState; }
			set { _connectionState = value; }
		}

		/// <summary>
		/// Gets or sets the drive letter.
		/// </summary>
		/// <value>
		/// The drive letter.
		/// </value>
		[DataMember]
		public Char DriveLetter {
			get { return _driveLetter; }
			// Stores the letter upper-cased so 'c' and 'C' compare equal and IsValidDriveLetter
			// accepts lower-case input; only the first char of the upper-cased string is kept.
			set { _driveLetter = value.ToString ( ).ToUpperInvariant ( ) [ 0 ]; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is valid drive letter.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is valid drive letter; otherwise, <c>false</c>.
		/// </value>
		public Boolean IsValidDriveLetter { get { return ( _driveLetter.CompareTo ( 'A' ) >= 0 && 0 >= _driveLetter.CompareTo ( 'Z' ) ); } }

		#endregion
	}
}
