/*
 * Holds a reachability score as a numerator byte and a denominator byte, and converts it to and
 * from four encodings: a binary stream after the base versioned data, a JSON dictionary keyed "N"
 * and "D", a JSON dictionary keyed by the bytes 1 and 2, and XML child nodes named "N" and "D".
 * When a JSON key or an XML node is absent, the readers fall back to 0, and the XML writer leaves
 * out zero values, so zeros survive a round trip. Randomize fills the pair with test values and
 * keeps the denominator no smaller than the numerator. Equals, ToString and the monitor output
 * look only at the two bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    /// <summary>
    /// Version is inherited from BaseVersionedData, and the binary form starts with whatever the
    /// base Read and Write handle.
    /// </summary>
    public class BgpDataItemReachabilityScore : BaseVersionedData, ICloneable, IEquatable<BgpDataItemReachabilityScore>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
    {
        #region constants

        /// <summary>
        /// The 'new' modifier hides the base constant. CurrentVersion returns this value, and
        /// RandomizeVersion offers it as its only candidate.
        /// </summary>
        public new const byte   CurrentVersionValue       = 1;
        public const    string ClassName                  = "BgpDataItemReachabilityScore";
        public const    string RandomizeVersionKey        = ClassName + ".Version";
        public const    string RandomizeNumeratorKey      = ClassName + ".Numerator";
        public const    string RandomizeDenominatorKey    = ClassName + ".Denominator";
        /// <summary>
        /// These same "N" and "D" strings also name the XML child nodes, so renaming them changes
        /// both the JSON and the XML formats.
        /// </summary>
        public const    string JsonKeyNumerator           = "N";
        public const    string JsonKeyDenominator         = "D";
        /// <summary>
        /// These keys are used only by the byte-dictionary reader and writer. Both sides must use
        /// the same values or fields get swapped or lost.
        /// </summary>
        public const    byte   ByteKeyNumerator           = 1;
        public const    byte   ByteKeyDenominator         = 2;

        #endregion

        #region properties

        /// <summary>
        /// Only Randomize ties Denominator to Numerator. The constructors, setters and readers
        /// accept any pair, including a zero denominator or a numerator larger than the
        /// denominator.
        /// </summary>
        public byte Denominator { get; set; }
        public byte Numerator { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        #endregion

        #region creator

        public BgpDataItemReachabilityScore()
        {
        }

        public BgpDataItemReachabilityScore( byte numerator, byte denominator )
        {
            Numerator   = numerator;
            Denominator = denominator;
        }

        /// <summary>
        /// Copies the two bytes after the base copy constructor has run. Clone depends on this
        /// constructor.
        /// </summary>
        public BgpDataItemReachabilityScore( BgpDataItemReachabilityScore copyFrom ) : base( copyFrom )
        {
            Numerator   = copyFrom.Numerator;
            Denominator = copyFrom.Denominator;
        }

        #endregion

        #region static

        /// <summary>
        /// A one-element candidate list that holds only CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter( RandomizeVersionKey, new long[] { CurrentVersionValue } );

        /// <summary>
        /// The numerator and the denominator use the same 0 to 100 bounds under separate keys.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNumerator =
            new RandomizeParameter( RandomizeNumeratorKey, 0L, 100L );

        private static readonly RandomizeParameter RandomizeDenominator =
            new RandomizeParameter( RandomizeDenominatorKey, 0L, 100L );

        /// <summary>
        /// Delegates to RandomizeUtility, passing this class's current version and its randomize
        /// version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
        }

        #endregion

        #region ICloneable

        /// <inheritdoc cref="ICloneable.Clone"/>
        public object Clone()
        {
            return new BgpDataItemReachabilityScore( this );
        }

        #endregion

        #region IEquatable<BgpDataItemReachabilityScore>

        /// <summary>
        /// Version is not compared, so two scores with the same bytes count as equal even when
        /// their versions differ.
        /// </summary>
        public bool Equals( BgpDataItemReachabilityScore other )
        {
            var eq = Numerator.Equals( other.Numerator ) &&
                     Denominator.Equals( other.Denominator );

            return eq;
        }

        #endregion

        #region presentation

        /// <inheritdoc cref="BaseMonitor.GetMonitorContent(MonitorFormat)"/>
        public override string GetMonitorContent( MonitorFormat format )
        {
            var writer = new HtmlWriter();

            writer.TableKeyValueRecord( "Numerator", Numerator )
                  .TableKeyValueRecord( "Denominator", Denominator );

            return writer.ToString();
        }

        /// <inheritdoc cref="BaseMonitor.GetMonitorHeader(MonitorFormat)"/>
        public override string GetMonitorHeader( MonitorFormat format ){
            return MonitorQuerySingleton.GetMonitorHeaderKeyValue( format );
        }

        #endregion

        #region IRandomize

        /// <inheritdoc cref="IRandomize.Randomize"/>
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            Version      = RandomizeUtility.RandomByte( parameters, RandomizeVersion );
            Numerator    = RandomizeUtility.RandomByte( parameters, RandomizeNumerator );
            // Taking the maximum keeps the denominator at least as large as the numerator. A
            // numerator of 70 with a drawn denominator of 40 gives 70/70, while 30 and 80 give
            // 30/80.
            Denominator  = Math.Max( Numerator, RandomizeUtility.RandomByte( parameters, RandomizeDenominator ) );
        }

        #endregion

        #region reader

        /// <inheritdoc cref="BaseVersionedData.Read(BinaryReader)"/>
        public override void Read( BinaryReader r )
        {
            // The base data is read first, then the two bytes in the same order that Write emits
            // them. Changing either order breaks the binary format.
            base.Read( r );

            Numerator   = r.ReadByte();
            Denominator = r.ReadByte();
        }

        /// <inheritdoc cref="IJsonReaderWriter.Read(IDictionary{string, JsonObject})"/>
        public override void Read( IDictionary<string, JsonObject> r )
        {
            var d = new JsonDeserializer( r );

            // A missing key yields 0, the same default the JSON writer passes.
            Numerator   = d.GetByte( JsonKeyNumerator,   0 );
            Denominator = d.GetByte( JsonKeyDenominator, 0 );
        }

        /// <inheritdoc cref="IJsonReaderWriterByteDictionary.Read(IDictionary{byte, JsonObject})"/>
        public void Read( IDictionary<byte, JsonObject> r )
        {
            var d = new JsonByteDeserializer( r );

            // The byte-keyed form follows the same defaults as the string-keyed form, with keys 1
            // and 2.
            Numerator    = d.GetByte( ByteKeyNumerator,   0 );
            Denominator  = d.GetByte( ByteKeyDenominator, 0 );
        }

        /// <summary>
        /// reads this structure from the specified <paramref name="r"/>eader.
        /// reads the version and then the structure accordingly.
        /// </summary>
        /// <param name="r">reader</param>
        public void Read( JsonObject r )
        {
            // Reset runs before the type check, so a null or non-dictionary JsonObject leaves the
            // score at 0/0 instead of keeping the old values.
            Reset();

            if ( r?.IsDictionary != true )
                return;

            // This mirrors Write(out JsonObject), which wraps a string-keyed dictionary.
            Read( r.DictionaryObject );
        }

        /// <inheritdoc cref="BaseVersionedData.Read(XmlNode)"/>
        public override void Read( XmlNode parent )
        {
            // XML reading does not clamp the denominator, so 5/3 comes back as 5/3.
            var node    = XmlUtility.GetXmlNodeForReading( parent, JsonKeyNumerator );
            // An absent node is read as 0, because the XML writer skips zero values.
            Numerator   = node != null ? XmlUtility.GetXmlNodeByte( node ) : ( byte )0;

            node        = XmlUtility.GetXmlNodeForReading( parent, JsonKeyDenominator );
            Denominator = node != null ? XmlUtility.GetXmlNodeByte( node ) : ( byte )0;
        }

        #endregion

        /// <inheritdoc cref="Object.ToString"/>
        public override string ToString()
        {
            // Formats the pair as "numerator/denominator", for example "3/4", or "0/0" after
            // Reset.
            return $"{Numerator}/{Denominator}";
        }

        #region writer

        /// <inheritdoc cref="BaseVersionedData.Write(BinaryWriter)"/>
        public override void Write( BinaryWriter w )
        {
            // Must stay in step with Read(BinaryReader): base data first, then the numerator, then
            // the denominator.
            base.Write( w );

            w.Write( Numerator );
            w.Write( Denominator );
        }

        /// <inheritdoc cref="IJsonReaderWriter.Write(IDictionary{string, JsonObject})"/>
        public override void Write( IDictionary<string, JsonObject> w )
        {
            var b = new JsonSerializationBuilder( w );

            // 0 is passed as the default value, the same default that the JSON readers use for a
            // missing key.
            b.AddEntry( JsonKeyNumerator, Numerator, 0 )
             .AddEntry( JsonKeyDenominator, Denominator, 0 );
        }

        /// <inheritdoc cref="IJsonWriterByteDictionary.Write(IDictionary{byte, JsonObject})"/>
        public void Write( IDictionary<byte, JsonObject> w )
        {
            var b = new JsonSerializationByteBuilder( w );

            b.AddEntry( ByteKeyNumerator, Numerator, 0 )
             .AddEntry( ByteKeyDenominator, Denominator, 0 );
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
            // A zero field produces no node, and Read(XmlNode) maps the missing node back to 0.
            if ( 0 < Numerator )
                XmlUtility.GetXmlNodeForWritingValue( parent, document, JsonKeyNumerator, Numerator );

            if ( 0 < Denominator )
                XmlUtility.GetXmlNodeForWritingValue( parent, document, JsonKeyDenominator, Denominator );
        }

        #endregion

        /// <summary>
        /// resets all values of this object.
        /// </summary>
        public void Reset()
        {
            // Only the two bytes are cleared; Version is left as it is.
            Numerator   = 0;
            Denominator = 0;
        }
    }
}
