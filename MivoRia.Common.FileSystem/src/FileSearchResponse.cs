/*
 * Carries the outcome of a file search: the matching file entries, a flag saying more matches
 * exist, and an internal link back to the request. GetMonitorContent builds an HTML monitor page.
 * It always starts with a results title, then shows either a key-value table describing the
 * request and its results (when IsOk) or the exception. It finishes by closing the body and html
 * elements.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;

using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.FileSystem
	{
	[DataContract( Namespace = "mivoria.com" )]
	public class FileSearchResponse : BaseResponse, IMonitorContent
		{
		private bool _hasMoreFiles;
		private FlyweightFileInfo[] _files;
		private FileSearchRequest _request;

		/// <summary>
		/// Treats a missing array as zero results rather than throwing.
		/// </summary>
		public int Count { get => _files == null ? 0 : _files.Length; }

		[DataMember]
		public FlyweightFileInfo[] Files { get => _files; set => _files = value; }

		[DataMember]
		public bool HasMoreFiles { get => _hasMoreFiles; set => _hasMoreFiles = value; }

		/// <summary>
		/// Not a data member, so it isn't carried in the contract; the success branch of
		/// GetMonitorContent reads it, so it must be set before rendering an OK response.
		/// </summary>
		internal FileSearchRequest Request { get => _request; set => _request = value; }

		public FileSearchResponse( )
			{ }

		public FileSearchResponse( FileSystemConnectionState state ) : base( state )
			{ }

		public FileSearchResponse( FlyweightFileInfo[] files, bool hasMoreFiles, FileSystemConnectionState state ) : base( state )
			{
			_files = files;
			_hasMoreFiles = hasMoreFiles;
			}

		public FileSearchResponse( Exception ex, FileSystemConnectionState state ) : base( ex, state )
			{ }

		public string GetMonitorContent( MonitorFormat format )
			{
			var w = new HtmlWriter( );

			w.Append( MonitorQuerySingleton.GetMonitorResultsTitle( format, "queryfiles", false,
				HtmlUtility.Anchor( WcfFileSystemService.GetQueryHelpUrl( ), "filesystem" ), false ) );
			if ( this.IsOk )
				{
				var count = this.Count;
				w.Append( MonitorQuerySingleton.GetMonitorHeaderKeyValue( format ) );
				w.TableKeyValueRecord( "Search-Path", FileSystemUtility.GetPathWithHtmlAnchors( _request.Path ) );
				// Each pattern is HTML-encoded and the patterns are joined with line breaks; a
				// null pattern list renders as a non-breaking space.
				w.TableKeyValueRecord( "Search-Pattern", _request.SearchPatterns != null ? string.Join( "<br/>", Array.ConvertAll( _request.SearchPatterns, WebUtility.HtmlEncode ) ) : "&nbsp;" );
				// DateTime.MinValue is the "no lower bound" default, shown as an empty cell
				// instead of a date.
				w.TableKeyValueRecord( "Search-Last-Write-Time (UTC)", _request.SearchSinceLastWriteTimeUtc.Equals( DateTime.MinValue ) ?
					"&nbsp;" :
					DateTimeUtility.GetString( _request.SearchSinceLastWriteTimeUtc, DateTimeUtility.Format.DateTimeMillisecondsUtc ) );
				w.TableKeyValueRecord( "Search-Max-Directories", _request.MaxDirectories );
				w.TableKeyValueRecord( "Search-Max-Files", _request.MaxFiles );
				w.TableKeyValueRecord( "Has-More-Records?", _hasMoreFiles );
				w.TableKeyValueRecord( "File / Directory Count", count );
				// The nested file table is built only when there is at least one entry; otherwise
				// the cell is left blank.
				w.TableKeyValueRecord( "Files / Directories", count > 0 ? MonitorQuerySingleton.GetMonitorHeaderContentFooter<FlyweightFileInfo>( format, _files ) : "&nbsp;" );
				w.TableEnd( );
				}
			else
				w.Append( MonitorQuerySingleton.GetMonitorException( format, ExceptionObject ) );
			w.BodyEndHtmlEnd( );
			return w.ToString( );
			}
		}
	}
