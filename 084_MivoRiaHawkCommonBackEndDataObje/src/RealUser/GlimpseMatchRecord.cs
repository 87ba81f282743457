/*
 * Wraps exactly one GlimpseMatchDataFlyweight as a versioned record whose key, ordering and binary
 * size come from that object. In binary form the record writes its base fields, then the wrapped
 * object's full record including that object's own end-of-record marker, then its own marker.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	[Serializable]
	[DataContract( IsReference = true )]
	public class GlimpseMatchRecord : BaseVersionedData,
		ICloneable, IComparable<GlimpseMatchRecord>, IEquatable<GlimpseMatchRecord>, IKey, IRandomize
	{
		public const byte CurrentVersionValue = 1;
		public const string RandomizeVersionKey = @"GlimpseMatchRecord.Version";
		private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter( RandomizeVersionKey, CurrentVersionValue );

		private GlimpseMatchDataFlyweight _matchData;

		public int BinarySize
		{
			get { return 2 + _matchData.BinarySize; }
		}

		[IgnoreDataMember]
		public string KeyString
		{
			get { return _matchData.KeyString; }
		}

		[DataMember( Name = @"Data" )]
		public GlimpseMatchDataFlyweight MatchData
		{
			get { return _matchData; }
			// Null assignments are ignored, so a record keeps the match object that a constructor
			// gave it.
			set { if ( null != value ) _matchData = value; }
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


		/// <summary>
		/// Each constructor creates its own match object, so records never share one; the URL
		/// constructors pass prepared data and its hash through unchanged.
		/// </summary>
		public GlimpseMatchRecord()
			: base()
		{
			_matchData = new GlimpseMatchDataFlyweight();
		}

		public GlimpseMatchRecord( GlimpseMatchRecord copyFrom )
			: base( copyFrom )
		{
			_matchData = new GlimpseMatchDataFlyweight( copyFrom._matchData );
		}

		public GlimpseMatchRecord( string pageUrl, byte[] pageUrlHashMD5 )
			: base()
		{
			_matchData = new GlimpseMatchDataFlyweight( pageUrl, pageUrlHashMD5 );
		}

		public GlimpseMatchRecord( string pageUrl, ulong pageUrlHashDJB2 )
			: base()
		{
			_matchData = new GlimpseMatchDataFlyweight( pageUrl, pageUrlHashDJB2 );
		}

		public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
		{
			return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
		}

		public object Clone()
		{
			return new GlimpseMatchRecord( this );
		}

		public override void Write( BinaryWriter writer )
		{
			base.Write( writer );
			// This call already appends the wrapped object's end-of-record marker, so Read must
			// call the wrapped Read to stay aligned.
			_matchData.Write( writer );
			BinaryFileUtility.WriteEndOfRecord( writer );
		}

		public override void Read( BinaryReader reader )
		{
			base.Read( reader );
			_matchData.Read( reader );
			BinaryFileUtility.ReadEndOfRecord( reader );
		}

		public void Clear()
		{
			// Clears the wrapped object's hashes and data; the record's Version is left untouched.
			_matchData.Clear();
		}

		public override string GetMonitorContent( MonitorFormat format )
		{
			HtmlWriter output = new HtmlWriter();

			output.TableKeyValueRecord( @"Page-URL", MonitorQuerySingleton.GetMonitorHeaderContentFooter( format, _matchData ) );

			return output.ToString();
		}

		public int CompareTo( GlimpseMatchRecord other )
		{
			// other must not be null.
			return _matchData.CompareTo( other._matchData );
		}

		public bool Equals( GlimpseMatchRecord other )
		{
			bool results = base.Equals( other ) && _matchData.Equals( other._matchData );
			return results;
		}

		public void Randomize( IDictionary<string, RandomizeParameter> parameters )
		{
			// Clear comes first because the match object's Data setter overwrites only one hash,
			// so a stale hash of the other kind would otherwise remain. The record's Version and
			// the match object's Version are drawn separately.
			Clear();
			Version = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
			_matchData.Randomize( parameters );
		}
	}
}
