/*
 * Carries a drive letter to search plus a connection state. The letter is stored upper-cased, and
 * IsValidDriveLetter tells whether it falls in A–Z.
 */
using System;
using System.Runtime.Serialization;

namespace MivoRia.Common.FileSystem
{
	[DataContract(Namespace = "mivoria.com")]
	public class DriveSearchRequest : BaseRequest
	{
		/// <summary>
		/// Has no DataMember attribute, so DataContract serialization carries only DriveLetter.
		/// </summary>
		private FileSystemConnectionState _connectionState;
		private char _driveLetter;

		public FileSystemConnectionState ConnectionState
		{
			get
			{
				return _connectionState;
			}

			set
			{
				_connectionState = value;
			}
		}

		/// <summary>
		/// The letter to search.
		/// </summary>

		[DataMember]
		public char DriveLetter
		{
			get
			{
				return _driveLetter;
			}

			set
			{
				// Upper-cases with invariant culture, e.g. 'c' becomes 'C'; digits and symbols
				// pass unchanged and fail IsValidDriveLetter.
				_driveLetter = value.ToString().ToUpperInvariant()[0];
			}
		}

		public bool IsValidDriveLetter
		{
			get
			{
				return (('A' <= _driveLetter) && ('Z' >= _driveLetter));
			}
		}

		#region CTORs

		/// <summary>
		/// Leaves the letter at '\0', which IsValidDriveLetter reports as invalid.
		/// </summary>
		public DriveSearchRequest()
		{
			// Nothing to do
		}

		public DriveSearchRequest(char driveLetter) : this(driveLetter, FileSystemConnectionState.None)
		{
			// Nothing to do
		}

		public DriveSearchRequest(char driveLetter, FileSystemConnectionState connectionState)
		{
			DriveLetter = driveLetter;
			ConnectionState = connectionState;
		}

		#endregion

	}
}
