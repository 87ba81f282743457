/*
 * Wraps a single GlimpseMatchDataFlyweight in a versioned record that puts its own base header and
 * end-of-record marker around the flyweight's full record. Key, comparison and monitor output all
 * delegate to the flyweight. The constructors and the MatchData setter keep the wrapped instance
 * non-null, so every member can dereference it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// The record version is independent of the nested flyweight's version, which the flyweight
    /// writes and reads itself.
    /// </summary>
    [
        Serializable,
        DataContract,
        SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Required."),
        SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification="Required.")
    ]
    public class GlimpseMatchRecord
        :
        BaseVersionedData,
        ICloneable,
        IComparable<GlimpseMatchRecord>,
        IEquatable<GlimpseMatchRecord>,
        IKey,
        IRandomize
    {
        #region Constructors and Destructor

        public GlimpseMatchRecord()
            :
            base()
        {
            // Every constructor sets a flyweight, which Write, Read, Clear and the key rely on.
            _matchData = new GlimpseMatchDataFlyweight();
        }

        public GlimpseMatchRecord(GlimpseMatchRecord copyFrom)
            :
            base(copyFrom)
        {
            // Copies the flyweight through its copy constructor, MD5 array included, so the clone
            // has its own flyweight.
            _matchData = new GlimpseMatchDataFlyweight(copyFrom._matchData);            
        }

        /// <summary>
        /// Wraps the given URL and hash as they are; with no this() call only the base constructor
        /// runs before the flyweight is set.
        /// </summary>
        public GlimpseMatchRecord(String pageUrl, Byte[] pageUrlHashMD5)
        {
            _matchData = new GlimpseMatchDataFlyweight(pageUrl, pageUrlHashMD5);
        }
        /// <summary>
        /// The flyweight keeps its default PageUrl match type with the given DJB2 value.
        /// </summary>
        public GlimpseMatchRecord(String pageUrl, UInt64 pageUrlHashDJB2)
        {
            _matchData = new GlimpseMatchDataFlyweight(pageUrl, pageUrlHashDJB2);
        }
        #endregion

        #region ICloneable Members
        public object Clone()
        {
            return new GlimpseMatchRecord(this);
        }
        #endregion

        #region ICsvRecord Members
        public int BinarySize
        {
            get
            {
                // Adds 2 to the nested flyweight's size, e.g. 109 for the flyweight gives 111.
                return 2 +
                    _matchData.BinarySize;
            }
        }

        /// <summary>
        /// Writes to specified BinaryWriter.
        /// </summary>
        /// <param name="writer"></param>
        public override void Write(BinaryWriter writer)
        {
            // Layout: base header, the nested flyweight including its own end-of-record marker,
            // then this record's marker; Read must follow the same order.
            base.Write(writer);

            _matchData.Write(writer);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        /// <summary>
        /// Reads from specified BinaryReader.
        /// </summary>
        /// <param name="reader"></param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            _matchData.Read(reader);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Clears all class members back to their defaults.
        /// </summary>
        public void Clear()
        {
            // Only the nested flyweight is reset, and it keeps its match type.
            _matchData.Clear();
        }

        /// <summary>
        /// Stays 1 whatever version the nested flyweight uses.
        /// </summary>
        public override byte CurrentVersion => 1;

        /// <summary>
        /// Base versioning controlling parameter.
        /// </summary>
        public const Byte CurrentVersionValue = (Byte)1;

        public string KeyString => _matchData.KeyString;

        public object Key => KeyString;
        #endregion

        [DataMember]
        public GlimpseMatchDataFlyweight MatchData
        {
            get
            {
                return _matchData;
            }
            set
            {
                // Null is ignored, so _matchData never becomes null.
                if (null != value)
                    _matchData = value;
            }
        }

        private GlimpseMatchDataFlyweight _matchData;

        #region IToMonitor Members        
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // The label is Page-URL whatever the nested match type is.
            writer.TableKeyValueRecord("Page-URL",
                MonitorQuerySingleton.GetMonitorHeaderContentFooter<GlimpseMatchDataFlyweight>(format, _matchData));

            return writer.ToString();
        }
        #endregion

        #region IComparable<(Of <(T>)>) Members

        /// <summary>
        /// Delegates entirely, so the record's own version plays no part in ordering.
        /// </summary>
        public int CompareTo(GlimpseMatchRecord other)
        {
            return this._matchData.CompareTo(other._matchData);
        }
        #endregion

        #region IEquatable<(Of <(T>)>) Members

        public bool Equals(GlimpseMatchRecord other)
        {
            // Equal only when both the base parts and the nested flyweights are equal.
            Boolean isEqual = base.Equals(other)
                && this._matchData.Equals(other._matchData);
            return isEqual;
        }
        #endregion

        #region IRandomize Members
        public const String RandomizeVersionKey = "GlimpseMatchRecord.Version";
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(
            RandomizeVersionKey,
            new Int64[] {
                CurrentVersionValue
            }
        );
        /// <summary>
        /// For each public property defines the randomization
        /// parameters on how to randomize.
        /// </summary>
        /// <param name="parameters">
        /// An optional dictionary describing the parameters
        /// by name of the public property and the randomization
        /// parameters to associate with that class property
        /// when randomly generating data.
        /// </param>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Clear runs first so hashes from an earlier value do not carry over. The record
            // version is drawn before the flyweight draws its own version, match type and data.
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _matchData.Randomize(parameters);
        }
        #endregion
    }
}
