/*
 * Holds RPKI results for a BGP data item as three lists of BgpRpkiRecord: matching records,
 * records unmatched on length, and records unmatched on origin ASN. Status is derived from which
 * lists are non-empty. The count accessors treat a null list as empty, so null and empty mean the
 * same everywhere in this class. The lists are stored after the base versioned data in binary
 * form, as string-keyed and byte-keyed JSON dictionaries, and as XML, where each list becomes a
 * node named "M", "L" or "A" holding one "RpkiRecord" child per record. The public list setters
 * cap each list at MaxRpkiRecords, but the readers and Randomize assign the fields directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public class BgpDataItemRpki : BaseVersionedData, ICloneable, IEquatable<BgpDataItemRpki>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        #region constants

        /// <summary>
        /// The 'new' modifier hides the base constant. CurrentVersion and RandomizeVersion both use
        /// this value.
        /// </summary>
        public new const byte CurrentVersionValue         = 1;
        public const    string ClassName                  = "BgpDataItemRpki";
        public const    string RandomizeVersionKey        = ClassName + ".Version";
        public const    string RandomizeCountMatchesKey   = ClassName + ".CountMatches";
        public const    string RandomizeCountUnmatchedLengthKey = ClassName + ".CountUnmatchedLength";
        public const    string RandomizeCountUnmatchedOriginAsnKey = ClassName + ".CountUnmatchedOriginAsn";
        /// <summary>
        /// These single-letter keys name both the JSON entries and the XML container nodes of the
        /// three lists.
        /// </summary>
        public const    string JsonKeyMatches              = "M";
        public const    string JsonKeyUnmatchedLength      = "L";
        public const    string JsonKeyUnmatchedOriginAsn   = "A";
        /// <summary>
        /// Byte keys for the byte-dictionary reader and writer. They must match on both sides.
        /// </summary>
        public const    byte   ByteKeyMatches              = 1;
        public const    byte   ByteKeyUnmatchedLength      = 2;
        public const    byte   ByteKeyUnmatchedOriginAsn   = 3;

        /// <summary>
        /// The cap enforced by AssignListRpkiRecords, which only the three public list setters
        /// call.
        /// </summary>
        private const int MaxRpkiRecords = 10;

        /// <summary>
        /// The XML element name used for each record row under a list's container node.
        /// </summary>
        public const string RpkiRecordKey = "RpkiRecord";

        #endregion

        #region members

        /// <summary>
        /// A null list means the object has no records of that kind. Reset and the XML reader store
        /// null rather than an empty list.
        /// </summary>
        private List<BgpRpkiRecord> _listMatches;
        private List<BgpRpkiRecord> _listUnmatchedLength;
        private List<BgpRpkiRecord> _listUnmatchedOriginAsn;

        #endregion

        #region internal methods

        /// <summary>
        /// assigns a list while limiting size.
        ///
        /// since these lists are stored internally, they are limited in size to control sizes.
        /// </summary>
        private static List<BgpRpkiRecord> AssignListRpkiRecords( List<BgpRpkiRecord> list )
        {
            // A null list, or one with ten or fewer records, is returned as the same reference, so
            // the caller and this object share it. Only a longer list is replaced by a new one.
            var r    = list;
            var size = list?.Count ?? 0;

            if ( MaxRpkiRecords < size )
            {
                // if list is larger than our limit, then create smaller list and copy limited number into it.
                r = new List<BgpRpkiRecord>( MaxRpkiRecords );

                // Keeps the first ten records in order. A list of 15 records becomes a new list
                // holding records 0 through 9, and the caller's list is not changed.
                for ( int i = 0; i < MaxRpkiRecords; i++ )
                    r.Add( list[i] );
            }

            return r;
        }

        #endregion

        #region create

        public BgpDataItemRpki()
        {
        }

        public BgpDataItemRpki( BgpDataItemRpki copyFrom ) : base( copyFrom )
        {
            // Each non-null list is copied into a new List, so adding to or removing from the
            // copy's lists does not affect the source lists. Null lists stay null, and the copied
            // lists are not passed through the size cap.
            if ( copyFrom._listMatches != null )
                _listMatches = new List<BgpRpkiRecord>( copyFrom._listMatches );

            if ( copyFrom._listUnmatchedLength != null )
                _listUnmatchedLength = new List<BgpRpkiRecord>( copyFrom._listUnmatchedLength );

            if ( copyFrom._listUnmatchedOriginAsn != null )
                _listUnmatchedOriginAsn = new List<BgpRpkiRecord>( copyFrom._listUnmatchedOriginAsn );
        }

        #endregion

        #region static

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter( RandomizeVersionKey, new long[] {CurrentVersionValue} );

        /// <summary>
        /// Candidate counts for the matches list: among the ten entries, 1 appears four times, 0
        /// twice, 2 twice, and 3 and 4 once each.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountMatches =
            new RandomizeParameter( RandomizeCountMatchesKey, new long[] { 0, 0, 1, 1, 1, 1, 2, 2, 3, 4 } );

        /// <summary>
        /// Eight of the ten candidate counts are zero, and the rest are 1 and 2.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountUnmatchedLength =
            new RandomizeParameter( RandomizeCountUnmatchedLengthKey, new long[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 2 } );

        /// <summary>
        /// Uses the same candidate table as the unmatched-length count.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountUnmatchedOriginAsn =
            new RandomizeParameter( RandomizeCountUnmatchedOriginAsnKey, new long[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 2 } );

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and its randomize
        /// version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
        }

        #endregion

        #region accessors

        /// <summary>
        /// Each count reads 0 for a null list, so callers need no null check.
        /// </summary>
        public int CountMatches => _listMatches?.Count ?? 0;
        public int CountUnmatchedLength => _listUnmatchedLength?.Count ?? 0;
        public int CountUnmatchedOriginAsn => _listUnmatchedOriginAsn?.Count ?? 0;

        public List<BgpRpkiRecord> ListMatches
        {
            get => _listMatches;
            // The setter goes through the size cap, but the getter returns the stored list itself,
            // so records added through the returned list are not capped.
            set => _listMatches = AssignListRpkiRecords( value );
        }

        public List<BgpRpkiRecord> ListUnmatchedLength
        {
            get => _listUnmatchedLength;
            set => _listUnmatchedLength = AssignListRpkiRecords( value );
        }

        public List<BgpRpkiRecord> ListUnmatchedOriginAsn
        {
            get => _listUnmatchedOriginAsn;
            set => _listUnmatchedOriginAsn = AssignListRpkiRecords( value );
        }

        public AvailableBgpRpkiStatus Status
        {
            get
            {
                // Matches take priority over unmatched records. For example, 2 matches with 1
                // unmatched-length record gives Valid, and 0 matches with 1 unmatched-origin-ASN
                // record gives Invalid. When all three lists are null or empty, the status stays
                // Unknown.
                var  r = AvailableBgpRpkiStatus.Unknown;

                if ( CountMatches       > 0 ) r = AvailableBgpRpkiStatus.Valid;
                else if ( 0 < CountUnmatchedLength || 0 < CountUnmatchedOriginAsn ) r = AvailableBgpRpkiStatus.Invalid; 

                return r;
            }
        }

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion

        #region read

        private static List<BgpRpkiRecord> ReadListRpkiRecords( XmlNodeList list )
        {
            // A null or empty node list returns null rather than an empty list, matching Reset and
            // the count accessors.
            List<BgpRpkiRecord> r = null;
            int count = list?.Count ?? 0;

            if ( 0 < count )
            {
                r = new List<BgpRpkiRecord>( count );

                for ( int i = 0; i < count; i++ )
                {
                    // Each child node of the list's container node is read as one record, in
                    // document order.
                    var v = new BgpRpkiRecord();
                    v.Read( list[i] );
                    r.Add( v );
                }
            }

            return r;
        }

        #endregion

        #region write

        private static void WriteListRpkiRecords( XmlNode parent, XmlDocument document, string nodeKey, List<BgpRpkiRecord> list )
        {
            // A null or empty list writes no container node at all, and the XML reader turns the
            // missing node back into null.
            int size = list?.Count ?? 0;

            if ( size == 0 )
                return;

            // The container node is named by the list's key, for example "M" for matches.
            var node = XmlUtility.GetXmlNodeForWriting( parent, document, nodeKey );

            for ( int i = 0; i < size; i++ )
            {
                var v        = list[i];
                var nodeRow  = XmlUtility.GetXmlNodeForWriting( parent, document, RpkiRecordKey );

                v.Write( nodeRow, document );

                // AppendChild makes each row a child of the container node, whose ChildNodes the
                // XML reader walks.
                node.AppendChild( nodeRow );
            }
        }

        #endregion

        #region ICloneable

        /// <inheritdoc cref="ICloneable.Clone"/>
        public object Clone()
        {
            return new BgpDataItemRpki( this );
        }

        #endregion

        #region IEquatable<BgpDataItemRpki>

        public bool Equals( BgpDataItemRpki other )
        {
            // Counts are compared first, and SequenceEqual runs only when a count is non-zero. As
            // a result, a null list equals an empty one and SequenceEqual is never called on a
            // null list. Elements are compared in order using BgpRpkiRecord's default equality.
            // Version is not compared.
            var eq = CountMatches.Equals( other.CountMatches ) &&
                     ( CountMatches == 0 || _listMatches.SequenceEqual( other._listMatches ) ) &&
                     CountUnmatchedLength.Equals( other.CountUnmatchedLength ) &&
                     ( CountUnmatchedLength == 0 || _listUnmatchedLength.SequenceEqual( other._listUnmatchedLength ) ) &&
                     CountUnmatchedOriginAsn.Equals( other.CountUnmatchedOriginAsn ) &&
                     ( CountUnmatchedOriginAsn == 0 || _listUnmatchedOriginAsn.SequenceEqual( other._listUnmatchedOriginAsn ) );

            return eq;
        }

        #endregion

        #region presentation  

        /// <inheritdoc cref="BaseMonitor.GetMonitorContent(MonitorFormat)"/>
        public override string GetMonitorContent( MonitorFormat format )
        {
            var writer = new HtmlWriter();

            // Only non-empty lists get a row, and each label carries its count, for example
            // "Matches (3)".
            if ( 0 < CountMatches )
                writer.TableKeyValueRecord( $"Matches ({CountMatches})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _listMatches ) );

            if ( 0 < CountUnmatchedLength )
                writer.TableKeyValueRecord( $"Unmatched-Length ({CountUnmatchedLength})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _listUnmatchedLength ) );

            if ( 0 < CountUnmatchedOriginAsn )
                writer.TableKeyValueRecord( $"Unmatched-Origin-ASN ({CountUnmatchedOriginAsn})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted( format, _listUnmatchedOriginAsn ) );

            return writer.ToString();
        }

        #endregion

        #region IRandomize

        /// <inheritdoc cref="IRandomize.Randomize"/>
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            // The length of each list comes from its count table. The lists are filled through
            // RandomizeList on the fields, so the MaxRpkiRecords cap is not applied.
            Version              = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
            RandomizeUtility.RandomizeList( ref _listMatches, parameters, RandomizeUtility.RandomByte( parameters, RandomizeCountMatches ), true );
            RandomizeUtility.RandomizeList( ref _listUnmatchedLength, parameters, RandomizeUtility.RandomByte( parameters, RandomizeCountUnmatchedLength ), true );
            RandomizeUtility.RandomizeList( ref _listUnmatchedOriginAsn, parameters, RandomizeUtility.RandomByte( parameters, RandomizeCountUnmatchedOriginAsn ), true );
        }

        #endregion

        #region reader

        /// <inheritdoc cref="BaseVersionedData.Read(BinaryReader)"/>
        public override void Read( BinaryReader r )
        {
            // The base data is read first, then the three lists in the same order that
            // Write(BinaryWriter) emits them: matches, unmatched length, unmatched origin ASN.
            base.Read( r );

            BinaryFileUtility.ReadList1( r, ref _listMatches );
            BinaryFileUtility.ReadList1( r, ref _listUnmatchedLength );
            BinaryFileUtility.ReadList1( r, ref _listUnmatchedOriginAsn );
        }

        /// <inheritdoc cref="IJsonReaderWriter.Read(IDictionary{string, JsonObject})"/>
        public override void Read( IDictionary<string, JsonObject> r )
        {
            var d = new JsonDeserializer( r );

            // The out parameters replace the fields outright, bypassing the list setters and their
            // cap.
            d.GetListWithObjects( JsonKeyMatches, out _listMatches );
            d.GetListWithObjects( JsonKeyUnmatchedLength, out _listUnmatchedLength );
            d.GetListWithObjects( JsonKeyUnmatchedOriginAsn, out _listUnmatchedOriginAsn );
        }

        /// <inheritdoc cref="IJsonReaderWriterByteDictionary.Read(IDictionary{byte, JsonObject})"/>
        public void Read( IDictionary<byte, JsonObject> r )
        {
            var d = new JsonByteDeserializer( r );

            // The byte-keyed reader follows the string-keyed reader, using keys 1, 2 and 3, and it
            // also bypasses the cap.
            d.GetListWithObjects( ByteKeyMatches, out _listMatches );
            d.GetListWithObjects( ByteKeyUnmatchedLength, out _listUnmatchedLength );
            d.GetListWithObjects( ByteKeyUnmatchedOriginAsn, out _listUnmatchedOriginAsn );
        }

        /// <summary>
        /// reads this structure from the specified <paramref name="r"/>eader.
        /// reads the version and then the structure accordingly.
        /// </summary>
        /// <param name="r">reader</param>
        public void Read( JsonObject r )
        {
            // Reset runs before the type check, so a null or non-dictionary JsonObject leaves all
            // three lists null.
            Reset();

            if ( r?.IsDictionary != true )
                return;

            Read( r.DictionaryObject );
        }

        /// <inheritdoc cref="BaseVersionedData.Read(XmlNode)"/>
        public override void Read( XmlNode parent )
        {
            var node    = XmlUtility.GetXmlNodeForReading( parent, JsonKeyMatches );
            // When the container node is missing, node?.ChildNodes passes null, which results in a
            // null list.
            _listMatches = ReadListRpkiRecords( node?.ChildNodes );

            node        = XmlUtility.GetXmlNodeForReading( parent, JsonKeyUnmatchedLength );
            _listUnmatchedLength = ReadListRpkiRecords( node?.ChildNodes );

            node        = XmlUtility.GetXmlNodeForReading( parent, JsonKeyUnmatchedOriginAsn );
            _listUnmatchedOriginAsn = ReadListRpkiRecords( node?.ChildNodes );
        }

        #endregion

        /// <inheritdoc cref="Object.ToString"/>
        public override string ToString()
        {
            // Shows only the counts, for example "matches=2; unmatched (length=0; origin_asn=1)".
            return $"matches={CountMatches}; unmatched (length={CountUnmatchedLength}; origin_asn={CountUnmatchedOriginAsn})";
        }

        #region writer

        /// <inheritdoc cref="BaseVersionedData.Write(BinaryWriter)"/>
        public override void Write( BinaryWriter w )
        {
            base.Write( w );

            // Must stay in step with Read(BinaryReader): base data first, then the three lists in
            // the same order.
            BinaryFileUtility.WriteList1( w, _listMatches );
            BinaryFileUtility.WriteList1( w, _listUnmatchedLength );
            BinaryFileUtility.WriteList1( w, _listUnmatchedOriginAsn );
        }

        /// <inheritdoc cref="IJsonReaderWriter.Write(IDictionary{string, JsonObject})"/>
        public override void Write( IDictionary<string, JsonObject> w )
        {
            var b = new JsonSerializationBuilder( w );

            // null is passed as the default value, matching the null that stands for an empty list
            // in this class.
            b.AddEntry( JsonKeyMatches, _listMatches, null )
             .AddEntry( JsonKeyUnmatchedLength, _listUnmatchedLength, null )
             .AddEntry( JsonKeyUnmatchedOriginAsn, _listUnmatchedOriginAsn, null );
        }

        /// <inheritdoc cref="IJsonWriterByteDictionary.Write(IDictionary{byte, JsonObject})"/>
        public void Write( IDictionary<byte, JsonObject> w )
        {
            var b = new JsonSerializationByteBuilder( w );

            b.AddEntry( ByteKeyMatches, _listMatches, null )
             .AddEntry( ByteKeyUnmatchedLength, _listUnmatchedLength, null )
             .AddEntry( ByteKeyUnmatchedOriginAsn, _listUnmatchedOriginAsn, null );
        }

        /// <summary>
        /// writes this structure as a new <see cref="JsonObject"/> to the specified <paramref name="w"/>riter.
        /// </summary>
        /// <param name="w">writer</param>
        public void Write( out JsonObject w )
        {
            // Builds a string-keyed dictionary through the string-keyed Write and wraps it in a
            // JsonObject. This is the counterpart of Read(JsonObject).
            var d = new Dictionary<string, JsonObject>();

            Write( d );

            w = new JsonObject( d );
        }

        /// <inheritdoc cref="BaseVersionedData.Write(XmlNode,XmlDocument)"/>
        public override void Write( XmlNode parent, XmlDocument document )
        {
            // Each list is written under its own key, which the XML reader looks up by name. Empty
            // lists leave no trace.
            WriteListRpkiRecords( parent, document, JsonKeyMatches, _listMatches );
            WriteListRpkiRecords( parent, document, JsonKeyUnmatchedLength, _listUnmatchedLength );
            WriteListRpkiRecords( parent, document, JsonKeyUnmatchedOriginAsn, _listUnmatchedOriginAsn );
        }

        #endregion

        /// <summary>
        /// resets all values of this object.
        /// </summary>
        public void Reset()
        {
            // Only the three lists are cleared; Version is left as it is.
            _listMatches = null;
            _listUnmatchedLength = null;
            _listUnmatchedOriginAsn = null;
        }
    }
}
