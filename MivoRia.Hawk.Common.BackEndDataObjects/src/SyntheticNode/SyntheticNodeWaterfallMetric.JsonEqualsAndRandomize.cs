#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
	/// <summary>
	/// Waterfall metric for http(s) tests.
	/// Note that this class is tightly coupled with the ProtoBufNet implementation in <see cref="SyntheticNodeTestResultExplicit" /> to provide maximum speed in data conversion.
	/// Make sure to update the ProtoBufNet implementation (applying marker attributes and adding SubType extensions) when adding / removing / changing fields.
	/// </summary>
	// ReSharper disable once InconsistentNaming
	public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, ISyntheticNodeInsightData, IHasInternetServices
	{
		#region Public Methods
		/// <summary>
		/// Serialize to JSON provided output writer and the next available index to write.
		/// When complete the index will be the next available index.
		/// </summary>
		/// <param name="writer">The output writer or the top level object.</param>
		public override void Write( out JsonObject writer )
		{
			// Initialize
			base.Write( out writer );

			// Write data
			IList<JsonObject> listWriterArray = writer.ArrayObject;
			// Field order here must match Read exactly, since the reader consumes positions by
			// index with no names; inserting or reordering a field shifts every later value.
			listWriterArray.Add( new JsonObject( _versionFull ) );
			listWriterArray.Add( new JsonObject( _errorCode ) );
			listWriterArray.Add( new JsonObject( _returnCode ) );
			listWriterArray.Add( new JsonObject( _headerBytes ) );
			listWriterArray.Add( new JsonObject( _contentBytes ) );
			listWriterArray.Add( new JsonObject( _contentBytesDecompressed ) );
			listWriterArray.Add( new JsonObject( _blockedTimeMSec ) );
			listWriterArray.Add( new JsonObject( _dnsTimeMSec ) );
			listWriterArray.Add( new JsonObject( _connectTimeMSec ) );
			listWriterArray.Add( new JsonObject( _sendTimeMSec ) );
			listWriterArray.Add( new JsonObject( _waitTimeMSec ) );
			listWriterArray.Add( new JsonObject( _receiveTimeMSec ) );
			listWriterArray.Add( new JsonObject( _connectionIndex ) );
			listWriterArray.Add( new JsonObject( _sslTimeMSec ) );
			listWriterArray.Add( new JsonObject( (int)_flags ) );
			listWriterArray.Add( new JsonObject( (int)_httpMethod ) );
			listWriterArray.Add( new JsonObject( _contentType ) );
			// The address is stored as hex of its raw bytes, so IPv4 gives 8 hex characters and
			// IPv6 gives 32; null writes a JSON null, which Read turns back into a null address.
			listWriterArray.Add( new JsonObject( _ipAddress != null ? StringUtility.ConvertByteArrayToHexString( _ipAddress.GetAddressBytes() ) : null ) );

			// BREAK: Note, contrary to our normal approach for backward compatibility, we MUST NOT write out any more fields.
			// When we need more fields we will simply introduce a new JSON oriented database table and prefer that path, thereby avoiding
			// this odd system where we have to continuously make versioned increments, serialize and deserialize etc.
			// For details, see comments at end of PopulateDataTypeSpecificJsonChange
			// Skip this block if version 3 or above
			if ( _versionFull < 3 )
				listWriterArray.Add( JsonObject.ConvertObjectToJsonObject( _parentUrl ) ); // Legacy field, no longer used

			// Technically ok to discontinue writing metricRedirect even since the field is being written within itself,
			// but continue writing this field to guard against an edge case
			JsonObject jsonAdd;

			// A redirect is written recursively inside this array as a nested array, so a chain of
			// N redirects nests N levels deep.
			if ( _metricRedirect != null )
				_metricRedirect.Write( out jsonAdd );
			else
				jsonAdd = new JsonObject(); // null value

			// An empty JsonObject stands for no redirect; Read checks IsNull on this slot, so it
			// must always be present to keep later indexes aligned.
			listWriterArray.Add( jsonAdd );
			listWriterArray.Add( new JsonObject( _redirectLevel ) );
			listWriterArray.Add( JsonObject.ConvertObjectToJsonObject( _cookieDictionary ) );
			listWriterArray.Add( JsonObject.ConvertObjectToJsonObject( _cookieDictionaryRequest ) );
			listWriterArray.Add( JsonObject.ConvertObjectToJsonObject( _customDataElements ) );

			// BREAK: As of Version 2 we changed from these extra fields being serialized in SyntheticNodeWaterfallMetric to
			// BaseSyntheticWaterfallMetric. Please see comments there for more details.
			// Skip this block if version 1
			if ( _versionFull <= 1 )
				return;

			// Version 2 additional fields
			listWriterArray.Add( new JsonObject( _waterfallIndex ) );

			// Skip this block if versions 2 or below
			if ( _versionFull <= 2 )
				return;

			// Version 3+ additional fields
			listWriterArray.Add( new JsonObject( _waterfallIndexParent ) );

			// Skip this block if versions 3 or below
			if ( _versionFull <= 3 )
				return;

			// Version 4+ additional fields
			byte countAssociatedContentZones = CountAssociatedContentZoneIds;

			// Zero or missing zone ids are written as JSON null rather than an empty array; Read
			// treats null as leaving the list unset.
			if ( 0 < countAssociatedContentZones )
			{
				// The count is a byte, so at most 255 ids are written even if the list holds more.
				List<JsonObject> listAssociatedContentZoneIds = new List<JsonObject>( countAssociatedContentZones );

				for ( byte i = 0; i < countAssociatedContentZones; i++ )
					listAssociatedContentZoneIds.Add( new JsonObject( _listAssociatedContentZoneIds[ i ] ) );

				listWriterArray.Add( new JsonObject( listAssociatedContentZoneIds ) );
			}
			else
				listWriterArray.Add( JsonObject.Null );

			// Skip this block if versions 4 or below
			if ( _versionFull <= 4 )
				return;

			// Version 5+ additional fields
			if ( HasRequestHeaders )
			{
				// Headers are validated before writing so a stored value always passes the same
				// checks the setter applies on read.
				ValidateHttpRequestHeaders();
				listWriterArray.Add( new JsonObject( _httpRequestHeaders ) );
			}
			else
				listWriterArray.Add( JsonObject.Null );

			// Skip this block if versions 5 or below
			if ( _versionFull <= 5 )
				return;

			// Version 6+ additional fields
			if ( _waterfallIndexInitiator.HasValue )
				listWriterArray.Add( new JsonObject( _waterfallIndexInitiator.Value ) );
			else
				listWriterArray.Add( JsonObject.Null );
			
			// Skip this block if versions 6 or below
			if ( _versionFull <= 6 )
				return;

			// Version 7+ additional fields
			listWriterArray.Add( !string.IsNullOrEmpty( _browserErrorString ) ? new JsonObject( _browserErrorString ) : JsonObject.Null );

			// Version 9+ additional fields
			if ( _versionFull > 8 )
			{
				// The count is cast to byte only to test for emptiness; the full set is still
				// written through Select, so sizes above 255 can read as zero when the low byte is
				// zero.
				byte countInternetServicesUsed = (byte)ObjectUtility.SafeCount( (ICollection<short>)_setInternetServicesUsed );

				if ( 0 < countInternetServicesUsed )
					listWriterArray.Add( new JsonObject( _setInternetServicesUsed.Select( id => new JsonObject( id ) ).ToList() ) );
				else
					listWriterArray.Add( JsonObject.Null );

				// Version 9 and up returns here so the single version 8 service id below is never
				// written alongside the set.
				return;
			}

			// Version 8 additional fields
			if ( _versionFull > 7 )
				listWriterArray.Add( new JsonObject( GetFirstInternetServiceId() ) );
		}

		/// <summary>
		/// Deserialize from JSON provided input reader and the index to current location in input reader array.
		/// When complete the index will be next available unread index.
		/// </summary>
		/// <param name="reader">The input reader.</param>
		/// <param name="index">The current index in the reader.</param>
		public override void Read( JsonObject reader, ref int index )
		{
			// Initialize
			_versionFull = 1;
			// The base class reads its own fields first and advances index past them; _versionFull
			// is reset to 1 beforehand so any version-dependent checks during the base read see
			// the oldest layout.
			base.Read( reader, ref index );
			
			// Make sure the array size is at least the expected
			IList<JsonObject> listReaderArray = reader.ArrayObject;
			// The version is read before ValidateArray so the expected array size can depend on
			// it; every later field position assumes this slot comes first after the base fields.
			_versionFull = (byte)listReaderArray[ index++ ].IntegerObject;

			// Validate the array only once the version is set
			reader.ValidateArray( JsonSize );

			// Deserialize data
			_errorCode = (ushort)listReaderArray[ index++ ].IntegerObject;
			// The property setter is used instead of the field, so any side effects of setting the
			// return code run during deserialization.
			ReturnCode = (ushort)listReaderArray[ index++ ].IntegerObject;
			_headerBytes = (short)listReaderArray[ index++ ].IntegerObject;
			_contentBytes = (int)listReaderArray[ index++ ].IntegerObject;
			_contentBytesDecompressed = (int)listReaderArray[ index++ ].IntegerObject;
			_blockedTimeMSec = (int)listReaderArray[ index++ ].IntegerObject;
			_dnsTimeMSec = (int)listReaderArray[ index++ ].IntegerObject;
			_connectTimeMSec = (int)listReaderArray[ index++ ].IntegerObject;
			_sendTimeMSec = (int)listReaderArray[ index++ ].IntegerObject;
			_waitTimeMSec = (int)listReaderArray[ index++ ].IntegerObject;
			_receiveTimeMSec = (int)listReaderArray[ index++ ].IntegerObject;
			_connectionIndex = (short)listReaderArray[ index++ ].IntegerObject;
			_sslTimeMSec = (int)listReaderArray[ index++ ].IntegerObject;
			// Flags goes through its setter as well, unlike the neighbouring fields.
			Flags = (AvailableSyntheticNodeTagWaterfallMetricFlags)(int)listReaderArray[ index++ ].IntegerObject;
			_httpMethod = (WinHttpMethod)(int)listReaderArray[ index++ ].IntegerObject;
			_contentType = listReaderArray[ index++ ].StringObject;
			string ipAddressHex = listReaderArray[ index++ ].StringObject;
			_ipAddress = ipAddressHex != null && 0 < ipAddressHex.Length ? new IPAddress( StringUtility.ConvertHexStringToByteArray( ipAddressHex ) ) : null;

			// BREAK: Note, contrary to our normal approach for backward compatibility, we MUST NOT write out any more fields.
			// When we need more fields we will simply introduce a new JSON oriented database table and prefer that path, thereby avoiding
			// this odd system where we have to continuously make versioned increments, serialize and deserialize etc.
			// For details, see comments at end of PopulateDataTypeSpecificJsonChange

			_parentUrl = null; // Legacy field, no longer used

			// Only versions 1 and 2 carry the parent URL slot; from version 3 on this position
			// holds the redirect instead.
			if ( _versionFull < 3 )
				JsonObject.ConvertJsonObjectToObject( listReaderArray[ index++ ], ref _parentUrl); // Legacy field, no longer used

			// This is just en empty block iff a null metricRedirect
			JsonObject jsonRead = listReaderArray[ index++ ];

			// Back links are set before reading the child so GetInitialMetric can walk up the
			// chain and count redirects already loaded.
			if ( !jsonRead.IsNull )
			{
				_metricRedirect = new SyntheticNodeWaterfallMetric();
				_metricRedirect._metricParent = this;
				_metricRedirect._metricRedirectPrevious = this;
			
				// Reading stops once more than 64 redirect URLs are chained, which bounds
				// recursion depth on deeply nested input.
				if ( GetInitialMetric().CountRedirectUrls > 64 )
					throw new StackOverflowException( "Too many redirections" );

				// The child reads from its own nested array with a fresh index, so this reader's
				// index only advances by the one slot taken above.
				_metricRedirect.Read( jsonRead );
			}
			else
				_metricRedirect = null;

			// The redirect level is read as a byte, so values above 255 wrap.
			_redirectLevel = (byte)listReaderArray[ index++ ].IntegerObject;
			JsonObject.ConvertJsonObjectToObject( listReaderArray[ index++ ], ref _cookieDictionary);
			JsonObject.ConvertJsonObjectToObject( listReaderArray[ index++ ], ref _cookieDictionaryRequest);
			JsonObject.ConvertJsonObjectToObject( listReaderArray[ index++ ], ref _customDataElements);

			// Clear additional fields before appropriate reads below
			_browserErrorString = null;
			// These defaults are set before the version checks so fields absent in older versions
			// never keep values from a previous read of the same instance; ushort.MaxValue marks
			// no parent.
			_waterfallIndex = 0;
			_waterfallIndexInitiator = null;
			_waterfallIndexParent = ushort.MaxValue;
			_listAssociatedContentZoneIds = null;
			_httpRequestHeaders = null;
			_setInternetServicesUsed = null;

			// BREAK: As of Version 2 we changed from these extra fields being serialized in SyntheticNodeWaterfallMetric to
			// BaseSyntheticWaterfallMetric. Please see comments there for more details.
			// Skip this block if version 1
			if ( _versionFull <= 1 )
				return;

			// Version 2 additional fields
			_waterfallIndex = (ushort)listReaderArray[ index++ ].IntegerObject;

			// Skip this block if versions 1 or 2
			if ( _versionFull <= 2 )
				return;

			// Version 3+ additional fields
			_waterfallIndexParent = (ushort)listReaderArray[ index++ ].IntegerObject;

			// Skip this block if versions 3 or below
			if ( _versionFull <= 3 )
				return;

			// Version 4+ additional fields
			IList<JsonObject> listJsonAssociatedContentZoneIds = listReaderArray[ index++ ].ArrayObject;

			// A JSON null here leaves the zone list null, matching what Write emits when there are
			// no zones.
			if ( listJsonAssociatedContentZoneIds != null )
			{
				// Stored ids beyond MaxAssociatedContentZones are dropped, so a list longer than
				// the limit reads back shorter.
				byte countAssociatedContentZoneIds = (byte)Math.Min( SyntheticNodeUtility.MaxAssociatedContentZones, listJsonAssociatedContentZoneIds.Count );
				_listAssociatedContentZoneIds = new List<int>( countAssociatedContentZoneIds );

				for ( byte i = 0; i < countAssociatedContentZoneIds; i++ )
					_listAssociatedContentZoneIds.Add( (int)listJsonAssociatedContentZoneIds[ i ].IntegerObject );
			}

			// Skip this block if versions 4 or below
			if ( _versionFull <= 4 )
				return;

			// Version 5+ additional fields
			HttpRequestHeaders = listReaderArray[ index++ ].StringObject;

			// Skip this block if versions 5 or below
			if ( _versionFull <= 5 )
				return;

			// Version 6+ additional fields
			jsonRead = listReaderArray[ index++ ];

			// Anything other than an integer, such as null, leaves the initiator unset.
			if ( jsonRead.IsInteger )
				_waterfallIndexInitiator = (ushort)jsonRead.IntegerObject;

			// Skip this block if versions 6 or below
			if ( _versionFull <= 6 )
				return;

			// Version 7+ additional fields
			jsonRead = listReaderArray[ index++ ];

			// A null slot keeps BrowserErrorString null; Write emits null for both null and empty
			// strings, so an empty string reads back as null.
			if ( jsonRead.IsString )
				BrowserErrorString = jsonRead.StringObject;

			if ( _versionFull > 8 )
			{
				// Version 9+ additional fields
				jsonRead = listReaderArray[ index++ ];

				// Version 9 stores a set of ids; version 8 below stores one id, and both feed the
				// same internet services collection.
				if ( jsonRead.IsArray )
					AddInternetServicesUsed( jsonRead.ArrayObject.Select( j => (short)j.IntegerObject ).ToList() );
			}
			else if ( _versionFull > 7 )
			{
				// Version 8 additional fields
				jsonRead = listReaderArray[ index++ ];

				// Version 8 held only one service id per metric.
				if ( jsonRead.IsInteger )
					AddInternetServiceUsed( (short)jsonRead.IntegerObject );
			}
		}

		/// <summary>
		/// If supported return the metric details can be formatted in monitor format.
		/// </summary>
		/// <param name="format">Monitor format to use, e.g. HTML.</param>
		/// <returns>The formatted message, or string.Empty if not supported.</returns>
		public override string GetMonitorHeader( MonitorFormat format )
		{
			// The base header row is left open so the redirection column can be appended before
			// closing it with TrEnd.
			HtmlWriter builder = new HtmlWriter( GetMonitorHeaderProtected( format ) );
			builder.Th( "Redirection", "left" ).TrEnd();
			return builder.ToString();
		}

		/// <summary>
		/// If supported return the metric details can be formatted in monitor format.
		/// </summary>
		/// <param name="format">Monitor format to use, e.g. HTML.</param>
		/// <returns>The formatted message, or string.Empty if not supported.</returns>
		public override string GetMonitorContent( MonitorFormat format )
		{
			// Each row gets exactly one extra cell so the column count matches the header; a
			// nested table is rendered for a redirect, otherwise a non-breaking space keeps the
			// cell visible.
			HtmlWriter builder = new HtmlWriter( GetMonitorContentProtected( format ) );
			
			if ( MetricRedirect != null )
				builder.Td( MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, MetricRedirect ) ).TrEnd();
			else
				builder.Td( "&nbsp;" ).TrEnd();

			return builder.ToString();
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.
		/// </returns>
		/// <param name="other">An object to compare with this object.</param>
		public bool Equals( SyntheticNodeWaterfallMetric other )
		{
			// The redirect is compared through ObjectUtility.Equals, so equality recurses down the
			// whole redirect chain.
			bool bSame = base.Equals( other ) &&
				_versionFull.Equals( other._versionFull ) &&
				_headerBytes.Equals( other._headerBytes ) &&
				_contentBytes.Equals( other._contentBytes ) &&
				_contentBytesDecompressed.Equals( other._contentBytesDecompressed ) &&
				string.Equals( _contentType, other._contentType ) &&
				string.Equals( _browserErrorString, other._browserErrorString ) &&
				_redirectLevel.Equals( other._redirectLevel ) &&
				_blockedTimeMSec.Equals( other._blockedTimeMSec ) &&
				_connectTimeMSec.Equals( other._connectTimeMSec ) &&
				_dnsTimeMSec.Equals( other._dnsTimeMSec ) &&
				_receiveTimeMSec.Equals( other._receiveTimeMSec ) &&
				_sendTimeMSec.Equals( other._sendTimeMSec ) &&
				_waitTimeMSec.Equals( other._waitTimeMSec ) &&
				_connectionIndex.Equals( other._connectionIndex ) &&
				_sslTimeMSec.Equals( other._sslTimeMSec ) &&
				_errorCode.Equals( other._errorCode ) &&
				_returnCode.Equals( other._returnCode ) &&
				_flags.Equals( other._flags ) &&
				string.Equals(
					_ipAddress != null ? _ipAddress.ToString() : string.Empty,
					other._ipAddress != null ? other._ipAddress.ToString() : string.Empty ) &&
				ObjectUtility.Equals( _parentUrl, other._parentUrl ) && // Legacy field, no longer used
				ObjectUtility.Equals( _metricRedirect, other._metricRedirect ) &&
				CountCookies.Equals( other.CountCookies ) &&
				CountCookiesRequest.Equals( other.CountCookiesRequest ) &&
				CountCustomDataElements.Equals( other.CountCustomDataElements ) &&
				CountAssociatedContentZoneIds.Equals( other.CountAssociatedContentZoneIds ) &&
				_waterfallIndex.Equals( other._waterfallIndex ) &&
				((!_waterfallIndexInitiator.HasValue && !other._waterfallIndexInitiator.HasValue) ||
					(_waterfallIndexInitiator.HasValue && other._waterfallIndexInitiator.HasValue &&
						_waterfallIndexInitiator.Value.Equals( other._waterfallIndexInitiator.Value ))) &&
				((_versionFull < 3) || _waterfallIndexParent.Equals( other._waterfallIndexParent )) &&
				(!HasRequestHeaders || string.Equals( _httpRequestHeaders, other._httpRequestHeaders )) &&
				ObjectUtility.Equals( _setInternetServicesUsed, other._setInternetServicesUsed, true ) &&
				ObjectUtility.Equals( SetStackMapServicesUsed, other.SetStackMapServicesUsed, true );

			// Dictionaries are compared only when this side has cookies; the counts already
			// matched above, so an empty dictionary on one side and a null one on the other count
			// as equal.
			if ( bSame && 0 < CountCookies )
				bSame = ObjectUtility.Equals( _cookieDictionary, other._cookieDictionary );

			if ( bSame && 0 < CountCookiesRequest )
				bSame = ObjectUtility.Equals( _cookieDictionaryRequest, other._cookieDictionaryRequest );

			if ( bSame && 0 < CountCustomDataElements )
				bSame = ObjectUtility.Equals( _customDataElements, other._customDataElements );

			// Counts matched above, so indexing other's list with the same count stays in range.
			if ( bSame && 0 < CountAssociatedContentZoneIds )
			{
				byte countAssociatedContentZoneIds = CountAssociatedContentZoneIds;

				for ( byte i = 0; i < countAssociatedContentZoneIds; i++ )
				{
					bSame = _listAssociatedContentZoneIds[ i ].Equals( other._listAssociatedContentZoneIds[ i ] );

					if ( !bSame )
						break;
				}
			}

			return bSame;
		}

		/// <summary>
		/// Generate randomized data based on provided parameters.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public override void Randomize( IDictionary<string, RandomizeParameter> parameters )
		{
			// Clear before generation
			Clear();

			// Randomize superclass first
			base.Randomize( parameters );

			// Generate random data
			VersionFull = RandomizeUtility.RandomByte( parameters, RandomizeVersionFull );
			// Cleared first so the checks below start from no error.
			_errorCode = 0; // Will set if return code is 0 below or not load
			ReturnCode = RandomizeUtility.RandomUShort( parameters, RandomizeReturnCode );

			// Set an error code iff no return code otherwise the error code is redundant
			if ( _returnCode == 0 && _errorCode == 0 )
			{
				// HTTP and HTTPS draw from separate error code ranges so HTTPS tests can get
				// SSL-specific errors.
				if ( !IsHttps )
					_errorCode = RandomizeUtility.RandomUShort( parameters, RandomizeErrorCode );
				else
					_errorCode = RandomizeUtility.RandomUShort( parameters, RandomizeErrorCodeHttps );
			}
			else if ( IsErrorReturnCode( _returnCode ) )
				_errorCode = (ushort)( 55400 + ( _returnCode - 400 ) );

			if ( IsLoaded )
			{
				Flags = (AvailableSyntheticNodeTagWaterfallMetricFlags)RandomizeUtility.RandomInt( parameters, RandomizeFlags );
				_headerBytes = RandomizeUtility.RandomShort( parameters, RandomizeHeaderBytes );
				_contentBytes = RandomizeUtility.RandomInt( parameters, RandomizeContentBytes );
				_contentBytesExpected = _contentBytes;

				// Compressed responses get a decompressed size one byte under the content size at
				// most; for example 1000 content bytes caps it at 999.
				if ( IsGzipped || IsDeflated )
					_contentBytesDecompressed = Math.Min( _contentBytes - 1, RandomizeUtility.RandomInt( parameters, RandomizeContentBytesDecompressed ) );

				ContentType = RandomizeUtility.RandomString( parameters, RandomizeContentType );
			}

			_blockedTimeMSec = RandomizeUtility.RandomInt( parameters, RandomizeBlockedTimeMSec );

			// Each nested check stops timing generation at the phase that failed, so a DNS error
			// leaves connect, SSL, send, wait and receive times at zero.
			if ( !IsDnsError )
			{
				_dnsTimeMSec = RandomizeUtility.RandomInt( parameters, RandomizeDnsTimeMSec );
				string ipAddressHex = RandomizeUtility.RandomString( parameters, RandomizeIpAddress );

				if ( ipAddressHex != null )
					IPAddress.TryParse( ipAddressHex, out _ipAddress );

				if ( !IsConnectionError )
				{
					_connectionIndex = RandomizeUtility.RandomShort( parameters, RandomizeConnectionIndex );
					_connectTimeMSec = RandomizeUtility.RandomInt( parameters, RandomizeConnectTimeMSec );

					if ( !IsHttps || !IsSslError )
					{
						if ( IsHttps )
							_sslTimeMSec = RandomizeUtility.RandomInt( parameters, RandomizeSslTimeMSec );

						_sendTimeMSec = RandomizeUtility.RandomInt( parameters, RandomizeSendTimeMSec );

						if ( !IsNoResponseError )
						{
							_waitTimeMSec = RandomizeUtility.RandomInt( parameters, RandomizeWaitTimeMSec );

							if ( !IsResponseError )
								_receiveTimeMSec = RandomizeUtility.RandomInt( parameters, RandomizeReceiveTimeMSec );
						}
					}
				}
			}

			if ( (_versionFull < 3) && RandomizeUtility.RandomBoolean( parameters, RandomizeHasParent ) )
			{
				_parentUrl = new UrlCompact(); // Legacy field, no longer used
				_parentUrl.Randomize( parameters );
			}

			if ( IsLoaded )
			{
				if ( RandomizeUtility.RandomBoolean( parameters, RandomizeHasCookies ) )
				{
					_cookieDictionary = new SyntheticNodeCookieDictionary();
					_cookieDictionary.Randomize( parameters );

					if ( _cookieDictionary.CountCookies == 0 )
						_cookieDictionary = null;
				}

				if ( RandomizeUtility.RandomBoolean( parameters, SyntheticNodeCookieDictionaryFlyweight.RandomizeHasDictionaryCookies ) )
				{
					_cookieDictionaryRequest = new SyntheticNodeCookieDictionaryFlyweight();
					_cookieDictionaryRequest.Randomize( parameters );

					if ( _cookieDictionaryRequest.CountCookies == 0 )
						_cookieDictionaryRequest = null;
				}

				if ( RandomizeUtility.RandomBoolean( parameters, RandomizeHasCustomDataElements ) )
				{
					_customDataElements = new SyntheticNodeCustomTestDataElementContainer();
					_customDataElements.Randomize( parameters );

					if ( _customDataElements.Count == 0 )
						_customDataElements = null;
				}

				// Redirect responses carry no body and spawn a child metric one level deeper,
				// which may itself redirect and recurse.
				if ( _returnCode == 301 || _returnCode == 302 )
				{
					_contentBytes = 0;
					_contentBytesDecompressed = 0;
					_contentBytesExpected = 0;
					SyntheticNodeWaterfallMetric metricRedirect = new SyntheticNodeWaterfallMetric { RedirectLevel = (byte)( _redirectLevel + 1 ) };
					metricRedirect.Randomize( parameters );
					MetricRedirect = metricRedirect;
				}
			}

			// Make timestamps increment appropriately
			if ( _metricRedirect != null )
			{
				SyntheticNodeWaterfallMetric metricCurrent = _metricRedirect;

				while ( metricCurrent != null && metricCurrent._metricRedirectPrevious != null )
				{
					// Each redirect starts 1 ms after the previous hop's total time so the
					// generated chain never overlaps.
					metricCurrent.StartTimeMSec = metricCurrent._metricRedirectPrevious.TotalTimeMSec + 1;
					metricCurrent = metricCurrent._metricRedirect;
				}
			}

			// Version 2 additional fields
			if ( _versionFull > 1 )
			{
				_waterfallIndex = RandomizeUtility.RandomUShort( parameters, RandomizeWaterfallIndex );

				// Version 3 additional fields
				if ( _versionFull > 2 )
				{
					// The parent index is kept below the own index; when _waterfallIndex is 0, 0 -
					// 1 is -1 and the cast to ushort gives 65535.
					_waterfallIndexParent = (ushort)Math.Min( _waterfallIndex - 1 /* Ensure less than index */, RandomizeUtility.RandomUShort( parameters, RandomizeWaterfallIndexParent ) );

					// Version 4 additional fields
					if ( _versionFull > 3 )
					{
						byte countAssociatedContentZoneIds = RandomizeUtility.RandomByte( parameters, RandomizeCountAssociatedContentZoneIds );

						if ( countAssociatedContentZoneIds > 0 )
						{
							_listAssociatedContentZoneIds = new List<int>( countAssociatedContentZoneIds );

							for ( byte i = 0; i < countAssociatedContentZoneIds; i++ )
								_listAssociatedContentZoneIds.Add( RandomizeUtility.RandomInt( parameters, RandomizeAssociatedContentZoneId ) );
						}

						// Version 5 additional fields
						if ( _versionFull > 4 )
						{
							if ( HasRequestHeaders )
							{
								string requestHeaders = RandomizeUtility.RandomString( parameters, RandomizeHttpRequestHeaders );

								if ( !requestHeaders.Contains( ":" ) )
								{
									// Ensure contains a colon
									int index = RandomizeUtility.RandomInt( 1, requestHeaders.Length - 2, true );
									requestHeaders = requestHeaders.Remove( index, 1 ).Insert( index, ":" );
								}

								HttpRequestHeaders = requestHeaders;
							}

							// Version 6 additional fields
							if ( _versionFull > 5 )
							{
								if ( RandomizeUtility.RandomBoolean( parameters, RandomizeHasInitiator ) )
									_waterfallIndexInitiator = RandomizeUtility.RandomUShort( parameters, RandomizeWaterfallIndexInitiator );

								// Version 7 additional fields
								if ( _versionFull > 6 )
								{
									// A browser error string is only generated for the error code
									// that uses it.
									if ( _errorCode == 50200 )
										BrowserErrorString = RandomizeUtility.RandomString( parameters, RandomizeBrowserErrorString );
									
									if ( _versionFull > 7 )
									{
										// Version 9 additional fields
										if ( _versionFull > 8 )
										{
											// Version 9 stores a set of services; version 8 below
											// stores a single id.
											_setInternetServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesShort( parameters, RandomizeHasInternetServices, RandomizeInternetServicesCount, RandomizeInternetServiceId );

											// Version 10 additional fields
											if ( _versionFull > 9 )
											{
												SetStackMapServicesUsed = InternetServiceLookupJob.RandomizeInternetServicesInt( parameters, RandomizeHasStackMapServices, RandomizeStackMapServicesCount, RandomizeInternetServiceId );
											}
										}
										else
											// Version 8 additional fields
											AddInternetServiceUsed( (short)RandomizeUtility.RandomInt( parameters, RandomizeInternetServiceId ) );
									}
								}
							}
						}
					}
				}
			}

			// BREAK: As of Version 3 we stopped writing and reading the parent metric within each child metric to avoid cycles
			// Although the below code would suffice in all cases when writing, the new design eliminates the connection between
			// the parent and child metrics when each is serialized which is the cleaner way to go
			if ( _versionFull > 2 && _metricParent == null )
			{
				// Populate parent index fields throughout the waterfall lineage
				SyntheticNodeWaterfallMetric metricParent = this;
				SyntheticNodeWaterfallMetric metricNext = metricParent._metricRedirect;

				while ( metricNext != null )
				{
					metricNext._waterfallIndexParent = metricParent._waterfallIndex;
					metricParent = metricNext;
					metricNext = metricParent._metricRedirect;
				}
			}
		}

		/// <summary>
		/// Cleans up data to reset it to fresh - as right after initialization.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			_blockedTimeMSec = 0;
			_browserErrorString = null;
			_connectionIndex = 0;
			_connectTimeMSec = 0;
			_contentType = null;
			_contentBytes = 0;
			_contentBytesDecompressed = 0;
			_contentBytesExpected = 0;
			_cookieDictionary = null;
			_cookieDictionaryRequest = null;
			_customDataElements = null;
			_dnsTimeMSec = 0;
			_errorCode = 0;
			_flags = 0;
			_headerBytes = 0;
			_httpMethod = 0;
			_httpRequestHeaders = null;
			_ipAddress = null;
			_parentUrl = null; // Legacy field, no longer used
			_metricParent = null;
			_metricRedirectPrevious = null;
			_metricRedirect = null;
			_receiveTimeMSec = 0;
			_redirectLevel = 0;
			_returnCode = 0;
			_sendTimeMSec = 0;
			SetStackMapServicesUsed = null;
			_setInternetServicesUsed = null;
			_sslTimeMSec = 0;
			_tagType = null;
			_waitTimeMSec = 0;
			_waterfallIndex = 0;
			_waterfallIndexInitiator = null;
			// ushort.MaxValue marks no parent, matching the default Read sets.
			_waterfallIndexParent = ushort.MaxValue;
			_listAssociatedContentZoneIds = null;
		}
		#endregion

		#region IgnoreRead
		/// <summary>
		/// Add custom dimension
		/// </summary>
		/// <param name="id">Id.</param>
		/// <param name="value">Value.</param>
		/// <returns>True iff added.</returns>
		public bool AddCustomDataDimension( int id, string value )
		{
			// The container is created lazily, so a metric without custom data keeps it null and
			// serializes nothing for it.
			if ( _customDataElements == null )
				_customDataElements = new SyntheticNodeCustomTestDataElementContainer();

			return _customDataElements.Add( new SyntheticNodeCustomTestDataElementDimension( id, value ) );
		}

		/// <summary>
		/// Add custom metric
		/// </summary>
		/// <param name="id">Id.</param>
		/// <param name="value">Value.</param>
		/// <returns>True iff added.</returns>
		public bool AddCustomDataMetric( int id, double value )
		{
			if ( _customDataElements == null )
				_customDataElements = new SyntheticNodeCustomTestDataElementContainer();

			return _customDataElements.Add( new SyntheticNodeCustomTestDataElementMetric( id, value ) );
		}
		#endregion
	}
}
