/*
 * Estimates how many distinct items have been seen, using a HyperLogLog sketch: an array of
 * one-byte registers whose count comes from the configured standard error. Each incoming 32-bit
 * hash is scrambled. Its top bits pick a register and its trailing-zero rank is kept there if
 * larger. EstimatedCount combines the registers into a harmonic-mean estimate, with small-range
 * and large-range corrections. Changing StandardError reallocates the registers, so the binary and
 * JSON readers set it before loading register data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Utility
{
    public class HyperLogLog : BaseVersionedData, IEquatable<HyperLogLog>, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        /// <summary>
        /// Equals 4294967296, the size of the 32-bit hash space, used by the large-range correction
        /// in EstimatedCount.
        /// </summary>
        public static readonly long Pow_2_32 = (long)Math.Pow( 2, 32 );

        private double _standardError;
        /// <summary>
        /// Register array, one byte per bucket, each holding the largest rank merged into that
        /// bucket.
        /// </summary>
        private byte[] _M;
        private double _alphaM;
        /// <summary>
        /// Register count, always a power of two capped at MaxArraySize, so it matches the bit
        /// width used for indexing.
        /// </summary>
        private uint   _m;
        /// <summary>
        /// Number of low hash bits left for ranking after the top bits select a register; for 14
        /// index bits this is 18.
        /// </summary>
        private byte   _kComplement;

        public int Size => _M.Length;

        public double StandardError
        {
            get { return _standardError; }
            // The validated value replaces the field before any resize. A change, or a first
            // assignment while no registers exist, rebuilds and zeroes the register array.
            private set {
                var prior      = _standardError;
                _standardError = StandardErrorLimits.Validate( value );

                if (prior != _standardError || null == _M)
                   UpdateViaStandardError();
            }
        }

        public HyperLogLog() : this( StandardErrorLimits.Default )
        {}

        public HyperLogLog(double standardError)
        {
            StandardError = standardError;
        }

        public HyperLogLog(HyperLogLog copyFrom)
            : base( copyFrom )
        {
            // Setting the error allocates a fresh array of the same size, because _M is still
            // null, before the copy below fills it.
            StandardError = copyFrom._standardError;
            Array.Copy(copyFrom._M, _M, _m);
        }

        public const byte CurrentVersionValue = 1;
        public override byte CurrentVersion   => CurrentVersionValue;

        public const string RandomizeVersionKey        = "HyperLogLog.Version";        

        /// <summary>
        /// The version parameter allows only the current version, while array values may span the
        /// whole byte range and the error draw spans 1 to 30.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion       = new RandomizeParameter( HyperLogLog.RandomizeVersionKey, new long[] { CurrentVersionValue } );
        public const string RandomizeArrayValueKey     = "HyperLogLog.ArrayValue";

        private static readonly RandomizeParameter RandomizeArrayValue = new RandomizeParameter( RandomizeArrayValueKey, byte.MinValue, byte.MaxValue );
        public const string RandomizeStandardErrorKey  = "HyperLogLog.StandardError";
        private static readonly RandomizeParameter RandomizeStandardError = new RandomizeParameter( RandomizeStandardErrorKey, 1, 30 );

        private static readonly ConfigParameterFloatLimits StandardErrorLimits = new ConfigParameterFloatLimits(0.01, 0.001, 0.5);

        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            return RandomizeUtility.GetVersionParameters( version, parameters, CurrentVersionValue, RandomizeVersionKey );
        }      

        /// <summary>
        /// Log2 without importing System.Numerics
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private static double Log2(double x)
        {
            return Math.Log( x ) / Math.Log( 2 );
        }

        /// <summary>
        /// Scramble a hash value for better distribution.
        /// </summary>
        /// <param name="hash"></param>
        /// <returns></returns>
        private static uint ScrambleNumber(uint hash)
        {
            // Mixes high bits into low bits in three shift-xor-multiply rounds, so both the
            // register index from the top bits and the rank from the low bits depend on the whole
            // input.
            hash = ((hash >> 16) ^ hash) * 0x7feb352d;
            hash = ((hash >> 15) ^ hash) * 0x846ca68b;
            hash = (hash >> 16) ^ hash;
            return hash;
        }

        /// <summary>
        /// Equals 2 to the 21st power, the register count reached at an error of 0.001.
        /// </summary>
        private const uint MaxArraySize = 2097152;

        public override void Write(BinaryWriter writer)
        {
            base.Write( writer );

            // Binary layout is the base data, the error as a double, then exactly _m register
            // bytes, which Read expects in the same order.
            writer.Write(_standardError);

            for (uint i = 0; i < _m; ++i)
            {
                writer.Write(_M[i]);
            }
            BinaryFileUtility.WriteEndOfRecord( writer );
        }

        private const string JsonKeyStandardError = "e";
        private const string JsonKeyData          = "d";

        public void Write(out JsonObject w)
        {
            var jsonObject = new Dictionary<string, JsonObject>();
            Write( jsonObject );
            w = new JsonObject( jsonObject );
        }

        public override void Write( IDictionary<string, JsonObject> writer )
        {
            WriteVersionWithKeyCasing( writer, false );
            writer[ JsonKeyStandardError ] = new JsonObject( _standardError );
            writer[ JsonKeyData ]          = new JsonObject( _M );
        }

        public override void Read(BinaryReader reader)
        {
            base.Read( reader );

            // Assigning the error first sizes _M so the loop below reads the right number of
            // bytes; an unchanged error keeps the existing array, which is then overwritten.
            StandardError = reader.ReadDouble();

            for (uint i = 0; i < _m; ++i) {
                _M[i] = reader.ReadByte();
            }
            BinaryFileUtility.ReadEndOfRecord( reader );
        }

        public void Read( JsonObject r )
        {
            // Registers are zeroed first, so a null or non-dictionary input leaves an empty
            // sketch.
            Clear();
            if (null != r && r.IsDictionary)
                Read( r.DictionaryObject );
        }

        public override void Read( IDictionary<string, JsonObject> reader )
        {
            base.ReadWithKeyCasing( reader, false );

            if (reader.TryGetValue( JsonKeyStandardError, out var jo ))
                StandardError = jo.FloatObject;

            // Register data may arrive as raw binary or as a hex string, and either one replaces
            // the whole array.
            if (reader.TryGetValue(JsonKeyData, out jo)) {
                if( jo.IsBinary )
                    _M = jo.BinaryObject;
                else if ( jo.IsString )
                    _M = StringUtility.ConvertHexStringToByteArray(jo.StringObject);
            }
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new Web.HtmlWriter();

            html.TableKeyValueRecord( "Error",           _standardError.ToString( "f3", CultureInfo.InvariantCulture ) );
            html.TableKeyValueRecord( "Estimated-Count", EstimatedCount() );

            return html.ToString();
        }

        public bool Equals(HyperLogLog other)
        {
            // Sketches are equal only when versions, errors and sizes match and every register
            // byte is the same.
            var rtVal = base.Equals(other) && _standardError.Equals(other._standardError) && _m.Equals(other._m);
            if (rtVal) {
                for (uint i = 0; i < _m; ++i) {
                    rtVal = _M[i] == other._M[i];
                    if (!rtVal) {
                        break;
                    }
                }
            }
            return rtVal;
        }

        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            this.Randomize( parameters, false );
        }

        public void Randomize( IDictionary<string, RandomizeParameter> parameters, bool leaveStandardErrorAlone )
        {
            Version = RandomizeUtility.RandomByte( parameters, HyperLogLog.RandomizeVersion );
            if (!leaveStandardErrorAlone)
                StandardError = RandomizeUtility.RandomByte( parameters, HyperLogLog.RandomizeStandardError ) / 1000.0;

            for (uint i = 0; i < _m; ++i) { 
                _M[i] = RandomizeUtility.RandomByte( parameters, HyperLogLog.RandomizeArrayValue );
            }
        }
        
        public long EstimatedCount()
        {
            var sum = 0.0;
            for (int i = 0; i < _m; ++i) {
                // Adds 2^-M[i] per register; with 16 empty registers the sum is 16 and the raw
                // estimate is 0.673 × 256 / 16 ≈ 10.8.
                sum += 1.0 / Math.Pow( 2, _M[i] );
            }
            var estimation = 0.0 != sum ? _alphaM * _m * _m / sum : 0.0;

            // Small-range correction: at or below 2.5m, linear counting m·ln(m/zeros) is used when
            // any register is still zero; with 16 zeros out of 16 this gives 0. With no zero
            // registers the raw estimate stays.
            if (estimation <= 2.5 * _m)
            {
                var zeros = 0;
                for (int i = 0; i < _m; ++i)
                {
                    if (_M[i] == 0)
                        zeros++;
                    if (zeros > 0)
                        estimation = _m * Math.Log( (double)_m / (double)zeros );
                }
            }
            else if (estimation > 1.0 / 30.0 * Pow_2_32) {
                // Large-range correction for estimates above 2^32/30, compensating for hash
                // collisions as the estimate nears the size of the 32-bit space.
                estimation = -1 * Pow_2_32 * Math.Log( 1 - ( estimation / Pow_2_32 ) );
            }
            return (long)Math.Round( estimation, 0 );
        }

        public void Merge(uint hash)
        {
            hash = ScrambleNumber( hash );

            // The top bits of the scrambled hash form an index below _m, since _kComplement is 32
            // minus the index bit count.
            var iM = hash >> _kComplement;
            if (iM < MaxArraySize)
                _M[iM]   = Math.Max(_M[iM], Rank(hash));
        }

        public void Merge(HyperLogLog other)
        {
            // ignore if 1) size arrays are different and 2) HLL object calling 'Merge' method is the same
            // This is different in C# because you can do silly things like "hll.Merge(hll)".
            if (_m != other._m || ReferenceEquals(this, other))
                return;

            for (var i = 0; i < _m; ++i) {
                // Taking the maximum per register gives the sketch of the union of both inputs.
                _M[i] = Math.Max(this._M[i], other._M[i]);
            }
        }

        public void Clear()
        {
            for (var i = 0; i < _m; ++i) {
                _M[i] = 0;
            }
        }      

        // Calc number of trailing zeros plus one, counting from the LSB.
        private byte Rank(uint hash)
        {
            byte r = 1;
            // Counts trailing zeros plus one, stopping at _kComplement + 1; a hash ending in
            // binary 1000 gives rank 4.
            for (; (hash & 1) == 0 && r <= _kComplement; r++) {
                hash >>= 1;
            }
            return r;
        }

        private void UpdateViaStandardError()
        {
            var rse = RSECONSTANT / _standardError;
            // For the default error 0.01, 1.04/0.01 = 104, 104² = 10816 and log2 ≈ 13.4, so 14
            // bits and 16384 registers.
            var bits = (byte)Math.Ceiling(Log2(rse * rse));

            // Remaining bits are left for ranking, 18 in the 14-bit example.
            _kComplement = (byte)(32 - bits);
            _m = (uint)Math.Min(MaxArraySize, Math.Pow(2, bits));

            switch (_m)
            {
                case 16:
                    _alphaM = ALPHAMM_16;
                    break;
                case 32:
                    _alphaM = ALPHAMM_32;
                    break;
                case 64:
                    _alphaM = ALPHAMM_64;
                    break;
                default:
                    // For larger m, alpha approaches 0.7213 through the bias term in 1.079 / m.
                    _alphaM = (1.0 / (1 + 1.079 / _m)) * ALPHAMM_INF;
                    break;
            }

            // A fresh array discards all previous register values, so any resize also clears the
            // sketch.
            _M = new byte[_m];
        }

        /// <summary>
        /// Standard error as defined in the HyperLogLog paper and spreadsheets of the HyperLogLog++ authors.
        /// </summary>
        private const double RSECONSTANT = 1.04;

        private const double ALPHAMM_16  = 0.673;
        private const double ALPHAMM_32  = 0.697;
        private const double ALPHAMM_64  = 0.709;
        private const double ALPHAMM_INF = 0.7213;
    }   
}
