/*
 * Normalizes a page URL or user-agent string and pairs it with a hash, so that match entries can
 * be keyed, ordered and stored by that hash. Assigning Data runs the text through
 * PrepareUrlForHash or PrepareUserAgentForHash. Depending on Version and the match type, the
 * result is stored with an MD5 hash (Version 1), a 64-bit DJB2 hash (Version 2, PageUrl) or a
 * 32-bit SDBM hash (Version 2, UserAgent), so Version and the match type must be set before Data.
 * A null or zero hash means "not hashed yet", which MatchTypeValue, KeyString and the monitor
 * output rely on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// Two serialized forms exist: a data-contract read, where hashes are recomputed from Data, and
	/// the BinaryReader/BinaryWriter methods, where hashes are read back as stored.
	/// </summary>
	[Serializable]
	[DataContract( IsReference = true )]
	public class GlimpseMatchDataFlyweight : BaseVersionedData,
		IBinaryReaderWriterNoEndOfRecord, ICloneable, IComparable<GlimpseMatchDataFlyweight>, IEquatable<GlimpseMatchDataFlyweight>, IKey,
		IMonitorHeaderContentFooterPivoted, IRandomize
	{
		/// <summary>
		/// Version 2 selects the DJB2/SDBM layout, and anything up to 1 selects the MD5 layout, in
		/// Data, BinarySize, GetHashCode and the binary read and write.
		/// </summary>
		public const byte CurrentVersionValue = 2;
		public const string ClassName = @"GlimpseMatchDataFlyweight";
		public const string RandomizeVersionKey = ClassName + @".Version";
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( RandomizeVersionKey, CurrentVersionValue );

		public enum MatchType
		{
			PageUrl,
			UserAgent
		}

		public const string RandomizeMatchTypeKey = ClassName + @".MatchType";
		/// <summary>
		/// Built from the byte values of both enum members, 0 and 1, for use by Randomize.
		/// </summary>
		private static readonly RandomizeParameter RandomizeMatchType = new RandomizeParameter( RandomizeMatchTypeKey, (byte) MatchType.PageUrl, (byte) MatchType.UserAgent );
		public const string RandomizeDataKey = ClassName + @".Url";
		private static readonly RandomizeParameter RandomizeData = new EnglishStringRandomizeParameter( RandomizeDataKey, RandomizeStringCase.UpperLower, 32, 128 );

		private static readonly EncryptUtility EncryptHashMD5 = new EncryptUtility( EncryptUtility.Choice.MD5 );
		/// <summary>
		/// Unless keepUrlParameters is set, the first of these characters cuts off the rest of the
		/// path, so "/p;x?y" becomes "/p".
		/// </summary>
		private static readonly char[] RemovableCharacters = { '?', '#', ';' };
		/// <summary>
		/// Lazy match up to the first '/', so group 1 is everything before it, which is the host
		/// once the scheme has been removed.
		/// </summary>
		private static readonly Regex RegexDomainNameOnly = new Regex( @"(.*?)/", RegexOptions.Compiled );
		private static readonly Regex RegexReplaceMultipleWhitespaceWithSingle = new Regex( @"\s{2,}", RegexOptions.Compiled );
		/// <summary>
		/// Group 1 keeps the text before a trailing run of '/' or whitespace, so "/a/b//" yields
		/// "/a/b".
		/// </summary>
		private static readonly Regex RegexTrailingRemovableCharacters = new Regex( @"^(.*?)[\s/]+$", RegexOptions.Compiled );
		private static readonly Regex RegexTooManyConsecutiveDigitsUrl = new Regex( @"(\d{3,})", RegexOptions.Compiled );
		private static readonly Regex RegexTooManyConsecutiveDigitsUserAgent = new Regex( @"(\d{6,})", RegexOptions.Compiled );
		/// <summary>
		/// Must equal the length of RegexOtherUserAgentAdjustments, because ValidateUserAgent
		/// indexes that array up to this count.
		/// </summary>
		private const int MaxOtherUserAgentAdjustments = 1;
		/// <summary>
		/// Group 2 is the text after "[FBAN/" up to the closing ']', and ValidateUserAgent replaces
		/// it with '*'.
		/// </summary>
		private static readonly Regex[] RegexOtherUserAgentAdjustments = { new Regex( @"(\[FBAN\/)([^\]]+)", RegexOptions.Compiled ) };
		public const int MaxUserAgentLength = 255;
		/// <summary>
		/// For a given version and type only one hash is meaningful; the others stay null or zero.
		/// </summary>
		private byte[] _hashMD5;
		private MatchType _matchType = MatchType.PageUrl;
		private uint _hashSDBM;
		private ulong _hashDJB2;
		private string _data;
		public int BinarySize
		{
			get
			{
				// Counts the fields written by WriteNoEndOfRecord, without the end-of-record
				// marker. Example: Version 2, PageUrl, Data "a.b/c" gives 2 + (1 + 8) + 2 + 5 =
				// 18. Data is counted in characters.
				return
					2 + ( Version > 1 ? 1 + ( _matchType == MatchType.UserAgent ? 4 : 8 ) : 1 + ( _hashMD5 == null ? 0 : _hashMD5.Length ) ) +
					2 + ( ( null == _data ) ? 0 : _data.Length );
			}
		}

		/// <summary>
		/// A data-contract read skips the constructors, so the version is set here as the
		/// parameterless constructor does, before Data recomputes the hash.
		/// </summary>
		[OnDeserializing]
		private void OnDeserializingGlimpseMatchDataFlyweight( StreamingContext context )
		{
			Version = CurrentVersionValue;
		}

		// Order 3 puts Data after MatchTypeValue (Order 2) in a data-contract read.
		[DataMember( Name = @"Data", Order = 3 )]
		public string Data
		{
			get { return _data; }
			set
			{
				// Version and _matchType choose the normalizer and the hash here, so both must be
				// in place before Data is assigned.
				if ( Version > 1 )
				{
					if ( _matchType != MatchType.UserAgent )
						_data = PrepareUrlForHashDJB2( value, out _hashDJB2, 1000 );
					else
						_data = PrepareUserAgentForHashSDBM( value, out _hashSDBM, MaxUserAgentLength );
				}
				else
				{
					// If normalization returns null, _hashMD5 is set to null as well.
					_data = PrepareUrlForHashMD5( value, out _hashMD5 );
				}
			}
		}

		/// <summary>
		/// The incoming hash is discarded; the value always comes from the Data setter, so a
		/// data-contract read recomputes it.
		/// </summary>
		[DataMember( Name = @"HashDJB2", IsRequired = false, EmitDefaultValue = false )]
		public ulong HashDJB2
		{
			get { return _hashDJB2; }
			set { } // this is only here for Compatibility with old V1 clients.
		}

		[IgnoreDataMember]
		public ulong HashDJB2OrSDBM
		{
			// Returns DJB2 when it is nonzero, otherwise SDBM; an instance that has only an MD5
			// hash returns 0.
			get { return ( 0u < _hashDJB2 ) ? _hashDJB2 : _hashSDBM; }
		}

		[DataMember( Name = @"HashMD5", IsRequired = false, EmitDefaultValue = false )]
		public byte[] HashMD5
		{
			get { return _hashMD5; }
			set { } // this is only here for Compatibility with old clients.
		}

		[IgnoreDataMember]
		public string HashMD5Key
		{
			get { return GetHashMD5Key( _hashMD5 ); }
		}

		[DataMember( Name = @"HashSDBM", IsRequired = false, EmitDefaultValue = false )]
		public uint HashSDBM
		{
			get { return _hashSDBM; }
			set { } // this is only here for Compatibility with old V1 clients.
		}

		[IgnoreDataMember]
		public string KeyString
		{
			get
			{
				// Produces "type,hash". For example, a user agent with SDBM 4711 gives "1,4711",
				// and an instance holding only an MD5 hash gives "0,0".
				return string.Format( CultureInfo.InvariantCulture, @"{0},{1}", (byte) _matchType, ( 0u < _hashDJB2 ) ? _hashDJB2 : _hashSDBM );
			}
		}

		[DataMember( IsRequired = false, EmitDefaultValue = false, Order = 2 )]
		public MatchType MatchTypeValue
		{
			get { return _matchType; }
			set
			{
				// The type changes only while no hash is set, that is, before Data is assigned or
				// after Clear, so a stored hash always agrees with its type.
				if ( _hashMD5 == null && _hashDJB2 == 0u && _hashSDBM == 0u )
					_matchType = value;
			}
		}

		[IgnoreDataMember]
		public override byte CurrentVersion
		{
			get { return CurrentVersionValue; }
		}

		[IgnoreDataMember]
		public object Key
		{
			get { return KeyString; }
		}

		public GlimpseMatchDataFlyweight()
			: base()
		{
		}
		/// <summary>
		/// Stores already prepared data and its hash as given, with no normalizing or rehashing;
		/// the match type stays PageUrl.
		/// </summary>
		public GlimpseMatchDataFlyweight( string data, ulong hashDJB2 )
			: base()
		{
			_data = data;
			_hashDJB2 = hashDJB2;
		}

		/// <summary>
		/// The uint overload marks the instance as a user agent that carries an SDBM hash.
		/// </summary>
		public GlimpseMatchDataFlyweight( string data, uint hashSDBM )
			: base()
		{
			_matchType = MatchType.UserAgent;
			_data = data;
			_hashSDBM = hashSDBM;
		}

		public GlimpseMatchDataFlyweight( string data, byte[] hashMD5 )
			: base()
		{
			_data = data;
			// Stores the caller's array reference itself.
			_hashMD5 = hashMD5;
		}

		public GlimpseMatchDataFlyweight( GlimpseMatchDataFlyweight copyFrom )
			: base( copyFrom )
		{
			_data = copyFrom._data;
			_matchType = copyFrom._matchType;
			_hashDJB2 = copyFrom._hashDJB2;
			_hashSDBM = copyFrom._hashSDBM;
			// The MD5 array is copied so that the copy and the source never share one buffer.
			if ( copyFrom._hashMD5 != null )
			{
				_hashMD5 = new byte[ copyFrom._hashMD5.Length ];
				Array.Copy( copyFrom._hashMD5, _hashMD5, _hashMD5.Length );
			}
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
		{
			return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
		}

		public static string PrepareUrlForHash( string url, int maxUrlLength = 1000, bool preventTruncatedUrls = false, Func<string, string> fnCustomUrlTruncation = null, bool keepUrlParameters = false )
		{
			if ( url == null ) return null;

			string trimmed = url.Trim();
			int index;
			// The text after the first "//" is kept only when a scheme is present; otherwise the
			// string is parsed as it stands.
			bool hasHttp = UrlUtility.DoesUrlStartWithHttpOrHttps( trimmed );
			if ( hasHttp )
			{
				index = trimmed.IndexOf( @"//" );
				if ( ( -1 != index ) )
					trimmed = trimmed.Substring( index + 2 );
			}
			string domain = string.Empty;
			Match match = RegexDomainNameOnly.Match( trimmed );
			// If there is no '/', the match fails, domain stays empty and the whole string is
			// treated as the path.
			if ( match.Success )
			{
				domain = match.Groups[ 1 ].ToString().Trim();
				if ( ( hasHttp ) && ( string.IsNullOrEmpty( domain ) ) )
					return null;
				if ( string.Equals( domain, @"." ) )
				{
					if ( hasHttp )
						return null;
					domain = string.Empty;
				}

				// Keeps the path from the first '/' onward. The host is added back only after
				// masking, so digits in the host are never replaced.
				index = trimmed.IndexOf( @"/" );
				if ( ( -1 != index ) )
					trimmed = trimmed.Substring( index, trimmed.Length - index ).Trim();
			}

			if ( !keepUrlParameters )
			{
				index = trimmed.IndexOfAny( RemovableCharacters );
				if ( ( -1 != index ) )
					trimmed = trimmed.Substring( 0, index ).Trim();
			}

			// we have to safe guard the single character '/' (none-empy) url here
			if ( ( trimmed.Length + domain.Length != 1 || ( trimmed[ 0 ] != '/' ) ) )
			{
				match = RegexTrailingRemovableCharacters.Match( trimmed );
				if ( match.Success )
					trimmed = match.Groups[ 1 ].ToString().Trim();
			}

			// Null is returned only when both the host and the path end up empty.
			if ( !( string.IsNullOrEmpty( trimmed ) && string.IsNullOrEmpty( domain ) ) )
			{
				// preventTruncatedUrls turns off digit masking only; the length limit below still
				// applies.
				if ( !preventTruncatedUrls )
					trimmed = ValidateUrl( trimmed );
				if ( !string.IsNullOrEmpty( domain ) )
					trimmed = domain + trimmed;
				// The limit includes the host, and the custom truncation runs last on the already
				// shortened text.
				if ( trimmed.Length > maxUrlLength )
					trimmed = trimmed.Substring( 0, maxUrlLength ).Trim();
				if ( fnCustomUrlTruncation != null )
					trimmed = fnCustomUrlTruncation( trimmed );
			}
			else
			{
				trimmed = null;
			}
			return trimmed;
		}

		/// <summary>
		/// Replaces group 1 of every match with a single '*' and keeps the text between matches;
		/// with \d{3,}, "ab12345cd678" becomes "ab*cd*". A regex with no capture group stops the
		/// loop before anything is written, so the input comes back unchanged.
		/// </summary>
		public static string ReplaceFirstPatternGroupWithAsterisk( string data, Regex regex )
		{
			if ( string.IsNullOrEmpty( data ) ) return data;
			MatchCollection matches = regex.Matches( data );
			if ( matches.Count == 0 ) return data;

			int lastReadIndex = 0;
			string newValue = string.Empty;
			foreach ( Match match in matches )
			{
				GroupCollection groups = match.Groups;
				if ( groups.Count <= 1 ) break;
				Group group = groups[ 1 ];
				int groupIndex = group.Index;
				newValue = newValue
					+ ( ( 0 < groupIndex ) ? data.Substring( lastReadIndex, groupIndex - lastReadIndex ) : string.Empty )
					+ @"*";
				lastReadIndex = groupIndex + group.Length;
			}
			// If nothing was consumed, the original string is returned as it is.
			if ( lastReadIndex == 0 )
				newValue = data;
			else
			{
				int remainingCharacters = data.Length - lastReadIndex;
				if ( remainingCharacters > 0 ) newValue += data.Substring( lastReadIndex, remainingCharacters );
			}
			return newValue;
		}

		public static string ValidateUrl( string name )
		{
			return ReplaceFirstPatternGroupWithAsterisk( name, RegexTooManyConsecutiveDigitsUrl );
		}

		/// <summary>
		/// Uses the PrepareUrlForHash defaults: 1000 characters, masking on and parameters
		/// stripped.
		/// </summary>
		public static string PrepareUrlForHashMD5( string url, out byte[] hashMD5 )
		{
			string preparedUrl = PrepareUrlForHash( url );
			if ( preparedUrl != null )
				hashMD5 = EncryptHashMD5.Encrypt( preparedUrl );
			else
				hashMD5 = null;
			return preparedUrl;
		}

		public static string PrepareUrlForHashDJB2( string url, FeederGlimpseSite site, out ulong hashDJB2, int maxUrlLength = 1000 )
		{
			Func<string, string> fnCustomUrlTruncation = null;
			// A null site gives the default options, and the custom truncation is used only when
			// the site reports a custom regex.
			if ( site?.HasCustomTruncatedUrlsRegex ?? false ) fnCustomUrlTruncation = site.ValidateByCustomTruncateUrls;
			return PrepareUrlForHashDJB2( url, out hashDJB2, maxUrlLength,
				site?.DoPreventTruncatedUrls ?? false,
				fnCustomUrlTruncation,
				site?.DoKeepUrlParameters ?? false );
		}

		public static string PrepareUrlForHashDJB2( string url, out ulong hashDJB2, int maxUrlLength = 1000, bool preventTruncatedUrls = false, Func<string,string> fnCustomUrlTruncation = null, bool keepUrlParameters = false )
		{
			string preparedUrl = PrepareUrlForHash( url, maxUrlLength, preventTruncatedUrls, fnCustomUrlTruncation, keepUrlParameters );
			// A null prepared URL gives hash 0, which the rest of the class reads as "no hash".
			if ( preparedUrl != null )
				hashDJB2 = HashUtility.DJB2_64( preparedUrl );
			else
				hashDJB2 = 0u;
			return preparedUrl;
		}

		public static string PrepareUserAgentForHash( string userAgent, int maxUserAgentLength = MaxUserAgentLength )
		{
			string preparedUserAgent = null;
			if ( !string.IsNullOrEmpty( userAgent ) )
			{
				preparedUserAgent = userAgent.Trim();
				if ( !string.IsNullOrEmpty( preparedUserAgent ) )
				{
					preparedUserAgent = RegexReplaceMultipleWhitespaceWithSingle.Replace( preparedUserAgent, " " );
					if ( preparedUserAgent.Length > maxUserAgentLength )
						preparedUserAgent = preparedUserAgent.Substring( 0, maxUserAgentLength ).Trim();
					preparedUserAgent = ValidateUserAgent( preparedUserAgent );
				}
				else
				{
					preparedUserAgent = null;
				}
			}
			return preparedUserAgent;
		}

		public static string ValidateUserAgent( string name )
		{
			string validated = ReplaceFirstPatternGroupWithAsterisk( name, RegexTooManyConsecutiveDigitsUserAgent );
			if ( !string.IsNullOrEmpty( validated ) )
			{
				Match match;
				int index;
				Group group;
				for ( int i = 0; i < MaxOtherUserAgentAdjustments; ++i )
				{
					match = RegexOtherUserAgentAdjustments[ i ].Match( validated );
					if ( match.Success )
					{
						group = match.Groups[ 2 ];
						index = group.Index;
						validated = String.Format( CultureInfo.InvariantCulture, @"{0}*{1}", ( 0 < index ) ? validated.Substring( 0, index ) : string.Empty, validated.Substring( index + group.Length ) );
					}
				}
			}
			return validated;
		}

		public static string PrepareUserAgentForHashSDBM( string userAgent, out uint hashSDBM, int maxUserAgentLength = MaxUserAgentLength )
		{
			string preparedUserAgent = PrepareUserAgentForHash( userAgent, maxUserAgentLength );
			if ( preparedUserAgent != null )
				hashSDBM = HashUtility.SDBM( preparedUserAgent );
			else
				hashSDBM = 0u;
			return preparedUserAgent;
		}

		/// <summary>
		/// Normalizes the same way as the SDBM variant but hashes with 64-bit DJB2; the Data setter
		/// uses the SDBM variant instead.
		/// </summary>
		public static string PrepareUserAgentForHashDJB2( string userAgent, out ulong hashDJB2, int maxUserAgentLength = MaxUserAgentLength )
		{
			string preparedUserAgent = PrepareUserAgentForHash( userAgent, maxUserAgentLength );
			if ( preparedUserAgent != null )
				hashDJB2 = HashUtility.DJB2_64( preparedUserAgent );
			else
				hashDJB2 = 0u;
			return preparedUserAgent;
		}

		public static string GetHashMD5Key( byte[] hashMD5 )
		{
			return ( hashMD5 != null ) ? Convert.ToBase64String( hashMD5 ) : null;
		}

		/// <summary>
		/// Unlike GetHashMD5Key, this passes null straight to Convert.ToBase64String, which throws.
		/// </summary>
		public static string GetHashMD5KeyWithoutNullCheck( byte[] hashMD5 )
		{
			return Convert.ToBase64String( hashMD5 );
		}

		public virtual object Clone()
		{
			return new GlimpseMatchDataFlyweight( this );
		}

		public override int GetHashCode()
		{
			// Version 2 uses the active hash cast to int. Version 1 decodes the MD5 bytes as UTF-8
			// text and hashes that string, or returns 0 when there is no MD5.
			return ( Version > 1 ) ? ( ( _matchType != MatchType.UserAgent ) ? ( int ) _hashDJB2 : ( int ) _hashSDBM ) : ( ( _hashMD5 != null ) ? Encoding.UTF8.GetString( _hashMD5 ).GetHashCode() : 0 );
		}

		public override void Write( BinaryWriter writer )
		{
			// The NoEndOfRecord pair lets the fields be embedded without the marker, so a reader
			// must pair Read with Write in the same way.
			WriteNoEndOfRecord( writer );
			BinaryFileUtility.WriteEndOfRecord( writer );
		}

		public virtual void WriteNoEndOfRecord( BinaryWriter writer )
		{
			// The base part goes first because ReadNoEndOfRecord reads it and then picks the
			// layout from the Version it holds.
			base.Write( writer );
			byte version = Version;
			if ( version > 1 )
			{
				writer.Write( (byte) _matchType );
				if ( _matchType != MatchType.UserAgent )
					writer.Write( _hashDJB2 );
				else
					writer.Write( _hashSDBM );
			}
			else
			{
				BinaryFileUtility.WriteVarBinary1( writer, _hashMD5 );
			}
			BinaryFileUtility.WriteVarString2( writer, _data );
		}

		public override void Read( BinaryReader reader )
		{
			ReadNoEndOfRecord( reader );
			BinaryFileUtility.ReadEndOfRecord( reader );
		}

		public virtual void ReadNoEndOfRecord( BinaryReader reader )
		{
			base.Read( reader );
			byte version = Version;
			if ( version > 1 )
			{
				// Only the hash for the stored type is read; the other hashes are cleared so that
				// values from a reused instance do not survive.
				_matchType = (MatchType) reader.ReadByte();
				_hashDJB2 = 0u;
				_hashSDBM = 0u;
				if ( _matchType != MatchType.UserAgent )
					_hashDJB2 = reader.ReadUInt64();
				else
					_hashSDBM = reader.ReadUInt32();
				_hashMD5 = null;
			}
			else
			{
				// Version 1 data is always a PageUrl that carries only an MD5 hash.
				BinaryFileUtility.ReadVarBinary1( reader, ref _hashMD5, true );
				_hashDJB2 = 0u;
				_hashSDBM = 0u;
				_matchType = MatchType.PageUrl;
			}
			BinaryFileUtility.ReadVarString2( reader, ref _data );
		}

		public virtual void Clear()
		{
			// _matchType and Version are kept; once the hashes are cleared, MatchTypeValue may be
			// changed again.
			_hashMD5 = null;
			_hashDJB2 = 0u;
			_hashSDBM = 0u;
			_data = null;
		}

		public string GetMonitorHeaderPivoted( MonitorFormat format )
		{
			HtmlWriter output = new HtmlWriter();
			// These header cells line up with the row from GetMonitorContentPivoted, so the two
			// Additional hooks in subclasses must stay in step.
			output.Table().Tr()
				.Th( @"Hash-Code" ).Th( @"Data" ).Append( GetMonitorHeaderPivotedAdditional( format ) )
				.TrEnd();
			return output.ToString();
		}

		protected virtual string GetMonitorHeaderPivotedAdditional( MonitorFormat format )
		{
			return string.Empty;
		}

		public override string GetMonitorContent( MonitorFormat format )
		{
			HtmlWriter output = new HtmlWriter();
			// Shows whichever hash is nonzero, DJB2 first; an MD5-only instance gets no hash row,
			// and null Data shows a non-breaking space.
			if ( 0u < _hashDJB2 )
				output.TableKeyValueRecord( @"Hash-Code (DJB2)", _hashDJB2 );
			else if ( 0u < _hashSDBM )
				output.TableKeyValueRecord( @"Hash-Code (SDBM)", _hashSDBM );
			output.TableKeyValueRecord( @"Data", _data ?? @"&nbsp;" );
			return output.ToString();
		}

		public string GetMonitorContentPivoted( MonitorFormat format )
		{
			HtmlWriter output = new HtmlWriter();
			output.Tr()
				.Td( ( 0u < _hashDJB2 ) ? _hashDJB2 : _hashSDBM ).Td( _data ).Append( GetMonitorContentPivotedAdditional( format ) )
				.TrEnd();
			return output.ToString();
		}

		protected virtual string GetMonitorContentPivotedAdditional( MonitorFormat format )
		{
			return string.Empty;
		}

		public int CompareTo( GlimpseMatchDataFlyweight other )
		{
			// Orders by match type, then DJB2, then SDBM. MD5 and Data are not compared, so
			// MD5-only instances of the same type compare as equal. other must not be null.
			int results = _matchType.CompareTo( other._matchType );
			if ( results == 0 )
			{
				results = _hashDJB2.CompareTo( other._hashDJB2 );
				if ( results == 0 )
					results = _hashSDBM.CompareTo( other._hashSDBM );
			}
			return results;
		}

		public bool Equals( GlimpseMatchDataFlyweight other )
		{
			// Both MD5 values being null counts as equal; otherwise the bytes are compared through
			// their hex text.
			bool results = base.Equals( other ) && _hashDJB2.Equals( other._hashDJB2 )
				&& ( ( _hashMD5 == null && other._hashMD5 == null )
					|| ( ( _hashMD5 != null && other._hashMD5 != null )
						&& string.Equals( StringUtility.ConvertByteArrayToHexString( _hashMD5 ), StringUtility.ConvertByteArrayToHexString( other._hashMD5 ) ) ) )
				&& string.Equals( _data, other._data );
			return results;
		}

		public virtual void Randomize( IDictionary<string, RandomizeParameter> parameters )
		{
			Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
			byte version = Version;
			// Writes the fields directly, bypassing the MatchTypeValue check, so that the final
			// Data assignment hashes with the chosen version and type. Version 1 always stays
			// PageUrl.
			_matchType = MatchType.PageUrl;
			if ( version > 1 )
				_matchType = (MatchType) RandomizeUtility.RandomByte( parameters, RandomizeMatchType );
			Data = RandomizeUtility.RandomString( parameters, RandomizeData );
		}

		public bool IsMatch( Regex regex )
		{
			// Returns false when Data is null; otherwise any match anywhere in Data counts.
			return ( _data != null ) && regex.Match( _data ).Success;
		}
	}
}
