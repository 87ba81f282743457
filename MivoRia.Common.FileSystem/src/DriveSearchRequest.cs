/*
 * Names a single drive to search, keeping the letter upper-cased so IsValidDriveLetter can check
 * it against A to Z. The one-argument constructor sets ConnectionState to None. ConnectionState
 * has no DataMember attribute, so data-contract serialization leaves it out.
 */
using System;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;

namespace MivoRia.Common.FileSystem
{
	[DataContract(Namespace = "mivoria.com")]
  public class DriveSearchRequest : BaseRequest
	{
		private FileSystemConnectionState _connectionState;
		private char _driveLetter;

		public DriveSearchRequest() : base() { }
		public DriveSearchRequest( char driveLetter ) : this( driveLetter, FileSystemConnectionState.None ) { }

    public DriveSearchRequest(char driveLetter, FileSystemConnectionState connectionState)
		{
			DriveLetter = driveLetter; ConnectionState = connectionState;
		}

		[DataMember]
		public char DriveLetter
		{
			get { return _driveLetter; }

			set
			{
				// Upper-cases through a one-character string, so 'c' is stored as 'C'.
				_driveLetter = value.ToString().ToUpperInvariant()[0];
			}
		}

		public FileSystemConnectionState ConnectionState
		{
			get { return _connectionState; }
			set { _connectionState = value; }
		}

		/// <summary>
		/// Inclusive range check: 'C' passes, '1' fails, and the '\0' left by the parameterless
		/// constructor fails.
		/// </summary>
		public bool IsValidDriveLetter { get { return (0 <= _driveLetter.CompareTo('A')) && (!(0 < _driveLetter.CompareTo('Z'))); } }
	}
}
