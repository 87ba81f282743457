/*
 * Describes a file search for the service's data contract: a root path, optional search patterns,
 * a last-write-time window, recursion, and caps on files and directories. ConnectionState is
 * carried alongside but isn't a data member. The convenience constructors chain into two full
 * forms, one for a single pattern and one for an array. Both assign through the properties, so
 * limit validation and path trimming run. The convenience defaults are no lower time bound
 * (DateTime.MinValue), no recursion, the service's maximum counts and connection state None.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
	{
	[DataContract( Namespace = "mivoria.com" )]
	public class FileSearchRequest : BaseRequest
		{
		private bool _useRecursion;
		private DateTime _searchSinceLastWriteTimeUtc;
		private DateTime _searchUntilLastWriteTimeUtc;
		private FileSystemConnectionState _connectionState;
		private string _path;
		private string[] _searchPatterns;

		public FileSystemConnectionState ConnectionState { get => _connectionState; set => _connectionState = value; }

		/// <summary>
		/// Starts at the service default; every later assignment goes through the service's limits
		/// via the setter below.
		/// </summary>
		private int _maxDirectories = WcfFileSystemService.MaxDirectories;
		[DataMember]
		public int MaxDirectories { get => _maxDirectories; set => _maxDirectories = WcfFileSystemService.ParameterMaxDirectoriesLimits.Validate( value ); }

		private int _maxFiles = WcfFileSystemService.MaxFiles;
		[DataMember]
		public int MaxFiles { get => _maxFiles; set => _maxFiles = WcfFileSystemService.ParameterMaxFilesLimits.Validate( value ); }

		[DataMember]
		public string Path
			{
			// Returns an empty string while unset, so callers reading Path never get null.
			get => _path ?? string.Empty;
			set => Helpers.SetMemberCustomized( ref _path, value, (int)WcfFileSystemService.DataLimit.PathBytes, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.RequiredNotEmpty );
			}

		[DataMember]
		public string[] SearchPatterns { get => _searchPatterns; set => _searchPatterns = value; }

		/// <summary>
		/// Derived from UseRecursion and not serialized: true maps to AllDirectories, false to
		/// TopDirectoryOnly.
		/// </summary>
		public SearchOption SearchOptionValue { get => _useRecursion ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly; }

		[DataMember]
		public DateTime SearchSinceLastWriteTimeUtc { get => _searchSinceLastWriteTimeUtc; set => _searchSinceLastWriteTimeUtc = value; }

		[DataMember]
		public DateTime SearchUntilLastWriteTimeUtc { get => _searchUntilLastWriteTimeUtc; set => _searchUntilLastWriteTimeUtc = value; }

		[DataMember]
		public bool UseRecursion { get => _useRecursion; set => _useRecursion = value; }

		public FileSearchRequest( )
			{ }

		/// <summary>
		/// The cast to string picks the single-pattern overload, and a null pattern there leaves
		/// SearchPatterns null.
		/// </summary>
		public FileSearchRequest( string path ) : this( path, (string)null, DateTime.MinValue, false, WcfFileSystemService.MaxFiles,
				WcfFileSystemService.MaxDirectories, FileSystemConnectionState.None )
			{ }

		public FileSearchRequest( string path, string searchPattern ) : this( path, searchPattern, DateTime.MinValue, false, WcfFileSystemService.MaxFiles,
				WcfFileSystemService.MaxDirectories, FileSystemConnectionState.None )
			{ }

		public FileSearchRequest( string path, string searchPattern, DateTime searchSinceLastWriteTimeUtc, bool useRecursion, int maxFiles, int maxDirectories,
				FileSystemConnectionState connectionState )
			{
			// A single pattern is trimmed, and only a non-empty result becomes a one-element
			// array. For example, " *.txt " yields ["*.txt"], while "   " or null leaves
			// SearchPatterns null.
			if ( searchPattern != null )
				{
				searchPattern = searchPattern.Trim( );
				if ( searchPattern.Length > 0 )
					{
					_searchPatterns = new string[1];
					_searchPatterns[0] = searchPattern;
					}
				}
			// Neither full constructor sets SearchUntilLastWriteTimeUtc, so it stays at the
			// DateTime default unless assigned later.
			this.ConnectionState = connectionState;
			this.MaxDirectories = maxDirectories;
			this.MaxFiles = maxFiles;
			this.Path = path;
			this.SearchSinceLastWriteTimeUtc = searchSinceLastWriteTimeUtc;
			this.UseRecursion = useRecursion;
			}

		public FileSearchRequest( string path, string[] searchPatterns ) : this( path, searchPatterns, DateTime.MinValue, false, WcfFileSystemService.MaxFiles,
				WcfFileSystemService.MaxDirectories, FileSystemConnectionState.None )
			{ }

		public FileSearchRequest( string path, string[] searchPatterns, DateTime searchSinceLastWriteTimeUtc, bool useRecursion ) : this( path, searchPatterns,
				searchSinceLastWriteTimeUtc, useRecursion, WcfFileSystemService.MaxFiles, WcfFileSystemService.MaxDirectories, FileSystemConnectionState.None )
			{ }

		public FileSearchRequest( string path, string[] searchPatterns, DateTime searchSinceLastWriteTimeUtc, bool useRecursion, int maxFiles, int maxDirectories,
				FileSystemConnectionState connectionState )
			{
			this.ConnectionState = connectionState;
			this.MaxDirectories = maxDirectories;
			this.MaxFiles = maxFiles;
			this.Path = path;
			// The array is stored as given, without the trimming or empty-value check the
			// single-pattern form applies.
			this.SearchPatterns = searchPatterns;
			this.SearchSinceLastWriteTimeUtc = searchSinceLastWriteTimeUtc;
			this.UseRecursion = useRecursion;
			}
		}
	}
