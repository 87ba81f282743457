using System; // For DateTime
using System.Collections.Generic; // For List
using System.Diagnostics.CodeAnalysis; // For SuppressMessage
using System.IO; // For BinaryReader, BinaryWriter
using System.Runtime.Serialization; // For Serializable, DataContract, DataMember
using System.Text; // For StringBuilder
using MivoRia.Common.Core.IO; // For BaseBinaryData
using MivoRia.Common.Core.Randomize; // For IRandomize, RandomizeParameter, RandomizeUtility
using MivoRia.Common.Core.Utility; // For StringUtility
using MivoRia.Common.Core.Web; // For HtmlWriter
using MivoRia.Hawk.Common.Interfaces.DataObjects; // For AvailablePageSpeedRule
using MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed; // For PageSpeedResult

// <summary>
// This file defines PageSpeedResult classes that are used in the DB
// and the XMLs.
//
// Change API version!!!!!
// </summary>

namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed {

   /// <summary>
   /// Represents a result for the PageSpeed rule.
   /// </summary>
   [Serializable]
   [DataContract]
   public class PageSpeedResult : BaseVersionedData, ICloneable, IEquatable<PageSpeedResult>, IJsonReaderWriter, IRandomize {

      /// <summary>
      /// API version
      /// </summary>
      public const byte CurrentVersionValue = 1;

      #region Versioning

      /// <summary>
      /// Returns a Random parameter by version.
      /// </summary>
      private static readonly RandomizeParameter RandomizeVersion =
         new RandomizeParameter("PageSpeedResult.Version", CurrentVersionValue);

      /// <summary>
      /// The class name.
      /// </summary>
      public const string ClassName = "PageSpeedResult";

      /// <summary>
      /// Randomize key for version.
      /// </summary>
      public const string RandomizeVersionKey = "PageSpeedResult.Version";

      /// <summary>
      /// Read and Write file + list implementation depending on the version.
      /// </summary>
      public override byte CurrentVersion {
         get {
            return CurrentVersionValue;
         }
      }

      #endregion

      #region Calculated members

      /// <summary>
      /// Could be a String, to be used for text information.<br/>
      /// Can also be a PageSpeedOptimizedImageDetails object, used for image information.
      /// </summary>
      [IgnoreDataMember]
      public object DetailsObject { get; set; }

      /// <summary>
      /// If we have an optimized string by UTF8 (i.e. encapsulated in DetailsObject) -> not serialized.
      /// </summary>
      [IgnoreDataMember]
      public string OptimizedContent { get; set; }

      /// <summary>
      /// If we have an optimized image (i.e. encapsulated in DetailsObject) -> not serialized.
      /// </summary>
      [IgnoreDataMember]
      [SuppressMessage("Microsoft.Performance", "CA1819")]
      public byte[] OptimizedContentImage { get; set; }

      /// <summary>
      /// Not serialized.
      /// </summary>
      [IgnoreDataMember]
      public int? OriginalResponseBytes { get; set; }

      /// <summary>
      /// Not serialized.
      /// </summary>
      [IgnoreDataMember]
      public int? OriginalRequestBytes { get; set; }

      /// <summary>
      /// Not serialized.
      /// </summary>
      [IgnoreDataMember]
      public int? OriginalCriticalPathLength { get; set; }

      /// <summary>
      /// Not serialized.
      /// </summary>
      [IgnoreDataMember]
      public string OptimizedContentMimeType { get; set; }

      /// <summary>
      /// Not serialized.
      /// </summary>
      [IgnoreDataMember]
      public int? CompressionLevel { get; set; }

      /// <summary>
      /// Return the number of Waterfall Indexes of this test.
      /// </summary>
      public ushort CountResourceIndexes {
         get {
            return (ushort) _listResourceIndexes.Count;
         }
      }

      /// <summary>
      /// Indexes of the waterfall entries that belong to this Resultset of a test.
      /// </summary>
      [DataMember]
      [SuppressMessage("Microsoft.Design", "CA1002")]
      [SuppressMessage("Microsoft.Usage", "CA2227")]
      public List<ushort> ListResourceIndexes {
         get {
            return _listResourceIndexes;
         }
         set {
            _listResourceIndexes = value;
         }
      }

      /// <summary>
      /// Total object size in bytes while converting to JSON
      /// </summary>
      [SuppressMessage("Microsoft.Naming", "CA1704")]
      [SuppressMessage("Microsoft.Performance", "CA1822")]
      public int JsonSize {
         get {
            return JsonSizeV1;
         }
      }

      #endregion

      #region Serialized members

      /// <summary>
      /// The summary of the rule.
      /// </summary>
      [DataMember]
      public PageSpeedSavings SavingsObject {
         get {
            return _savings;
         }
         set {
            _savings = value;
         }
      }

      #endregion

      #region Constructor

      /// <summary>
      /// Constructor
      /// </summary>
      public PageSpeedResult() {
      }

      /// <summary>
      /// Copy constructor
      /// </summary>
      /// <param name="copyFrom">To copy from</param>
      public PageSpeedResult(PageSpeedResult copyFrom) {
         // Capacity is one more than the source count, so an empty source still gets a list with
         // capacity 1; e.g. 4 indexes give capacity 5.
         _listResourceIndexes = new List<ushort>(1 + copyFrom._listResourceIndexes.Count);

         // A null source savings stays null here rather than becoming an empty PageSpeedSavings,
         // so Equals and the writers see the same null state.
         if (copyFrom._savings != null) {
            _savings = new PageSpeedSavings(copyFrom._savings);
         }

         // Values are copied one by one into a new list, so later edits to either instance's index
         // list never affect the other.
         if (0 < copyFrom._listResourceIndexes.Count) {
            _listResourceIndexes.AddRange(copyFrom._listResourceIndexes);
         }
      }

      #endregion

      #region Versioning

      /// <summary>
      /// Returns version appropriate version dictionary.
      /// </summary>
      /// <param name="version">The wanted version</param>
      /// <param name="parameters">The incoming parameters</param>
      /// <returns>The incoming parameters+version</returns>
      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
         return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

      #endregion

      #region ICloneable

      /// <summary>
      /// Clones this instance.
      /// </summary>
      public object Clone() {
         // Clone is a deep copy through the copy constructor: the savings and the index list are
         // new objects.
         return new PageSpeedResult(this);
      }

      #endregion

      #region IFileData

      /// <summary>
      /// Write the content to the given File.
      /// </summary>
      /// <param name="writer">binaryWriter to use</param>
      public override void Write(BinaryWriter writer) {
         // Field order here is the binary layout: base data, savings, a ushort count, the indexes,
         // then the end marker. Read must follow the same order.
         base.Write(writer);

         BinaryFileUtility.WriteObject(writer, _savings);

         // The count is cast to ushort, so it stays correct only while AddResourceIndex keeps the
         // list below 65535 entries.
         ushort count = CountResourceIndexes;
         writer.Write(count);

         for (ushort i = 0; i < count; i++) {
            writer.Write(_listResourceIndexes[i]);
         }

         BinaryFileUtility.WriteEndOfRecord(writer);
      }

      /// <summary>
      /// Convert the content to the given JSON
      /// </summary>
      /// <param name="writer">JsonObject to use, filled upon return</param>
      public void Write(out JsonObject writer) {
         // The array always has JsonSizeV1 (3) slots: version, savings, indexes. Read checks this
         // length before reading.
         List<JsonObject> list = new List<JsonObject>(JsonSize);
         list.Add (new JsonObject(Version));
         list.Add(JsonObject.ConvertObjectToJsonObject(_savings));

         ushort count = CountResourceIndexes;

         // An empty index list is written as JSON null, not as an empty array; Read accepts both
         // and leaves the list empty.
         if (0 < count) {
            List<JsonObject> collection = new List<JsonObject>(count);

            for (ushort i = 0; i < count; i++) {
               collection.Add(new JsonObject(_listResourceIndexes[i]));
            }

            list.Add(new JsonObject(collection));
         } else {
            list.Add(JsonObject.Null);
         }

         writer = new JsonObject(list);
      }

      /// <summary>
      /// Read the content to the given File.
      /// </summary>
      /// <param name="reader">The reader to use.</param>
      public override void Read(BinaryReader reader) {
         base.Read(reader);

         // The ref parameter lets the utility set _savings from the stream, and that may include a
         // null value.
         BinaryFileUtility.ReadObject(reader, ref _savings, false);

         // The list is cleared before reading, so reading into a used instance replaces its
         // indexes instead of adding to them.
         _listResourceIndexes.Clear();

         // The ushort count limits one record to 65535 indexes, matching the writer.
         ushort count = reader.ReadUInt16();

         for (ushort i = 0; i < count; i++) {
            _listResourceIndexes.Add(reader.ReadUInt16());
         }

         BinaryFileUtility.ReadEndOfRecord(reader);
      }

      /// <summary>
      /// Convert the content from the given JSON
      /// </summary>
      /// <param name="reader">JsonObject to use</param>
      public void Read(JsonObject reader) {
         // ValidateArray is called with 3, the V1 layout; a change to the slot count must also
         // change JsonSizeV1.
         reader.ValidateArray(JsonSizeV1);

         IList<JsonObject> readerArray = reader.ArrayObject;

         Int32 index = 0;

         // Clear first so that a null or non-array index slot leaves no old indexes or savings
         // behind.
         Clear();

         Version = (Byte) readerArray[index++].IntegerObject;
         JsonObject.ConvertJsonObjectToObject(readerArray[index++], ref _savings, true);

         JsonObject jsonResources = readerArray[index++];

         // A null index slot, as written for an empty list, is skipped and the list stays empty.
         if (jsonResources.IsArray) {
            readerArray = jsonResources.ArrayObject;

            for (Int32 i = 0, count = readerArray.Count; i < count; i++) {
               // The integer value is cast to UInt16, so a value outside 0..65535 wraps instead of
               // failing.
               _listResourceIndexes.Add((UInt16)readerArray[i].IntegerObject);
            }
         }
      }

      #endregion

      #region IComparable

      /// <summary>
      /// Compares this instance with another one for equality.
      /// </summary>
      /// <param name="other">The object to compare to</param>
      /// <returns></returns>
      public bool Equals(PageSpeedResult other) {
         // Equality checks base data, savings and the index list; two results with the same
         // count but different index values compare unequal.
         bool res = base.Equals(other) &&
            ObjectUtility.Equals(_savings, other._savings);

         // The count and each index value are compared in order.
         res = res && ObjectUtility.Equals(_listResourceIndexes, other._listResourceIndexes);

         return res;
      }

      #endregion

      #region IRandomize

      /// <summary>
      /// Randomizes the value for Tests.
      /// </summary>
      /// <param name="parameters">Parameters for randomizing</param>
      public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
         // Version, savings and indexes are all set again here, so nothing from an earlier state
         // is left behind.
         Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

         _savings = RandomizeUtility.RandomizeObject<PageSpeedSavings>(parameters);

         _listResourceIndexes.Clear();

         // The count parameter spans 0..3 and each index 0..100, so test data is small, e.g. 2
         // indexes such as 7 and 93.
         byte resultsetCounter = RandomizeUtility.RandomByte(parameters, RandomizeCountResourceIndexes);

         for (byte i = 0; i < resultsetCounter; i++) {
            _listResourceIndexes.Add(RandomizeUtility.RandomUShort(parameters, RandomizeResourceIndex));
         }
      }

      #endregion

      /// <summary>
      /// Validates the version of this instance and of its savings.
      /// </summary>
      public override void ValidateVersion() {
         base.ValidateVersion();
         // Savings may be null; only a present savings object is validated.
         _savings?.ValidateVersion();
      }

      /// <summary>
      /// Returns the result savings, creating them if not set yet.
      /// </summary>
      [SuppressMessage("Microsoft.Design", "CA1024")]
      public PageSpeedSavings GetSavings() {
         // The savings object is created lazily, so callers can add values without a null check;
         // after this call it is never null.
         PageSpeedSavings savings = SavingsObject;

         if (savings == null) {
            savings = new PageSpeedSavings();
            SavingsObject = savings;
         }

         return savings;
      }

      /// <summary>
      /// Add a waterfall index to the affected resources
      /// No need for duplicate checks, handled on higher level.
      /// </summary>
      /// <param name="resource">To use</param>
      public void AddResourceIndex(PageSpeedResource resource) {
         if (resource != null) {
            AddResourceIndex(resource.TestWaterfallItemIndex);
         }
      }

      /// <summary>
      /// Add a waterfall index to the affected resources
      /// No need for duplicate checks, handled on higher level.
      /// </summary>
      /// <param name="index">To use</param>
      public void AddResourceIndex(UInt16 index) {
         // Once the list holds 65535 indexes further adds are dropped without error, so
         // CountResourceIndexes and the ushort count in Write never overflow.
         if (UInt16.MaxValue > _listResourceIndexes.Count) {
            _listResourceIndexes.Add(index);
         }
      }

      /// <summary>
      /// Clears all values.
      /// </summary>
      public void Clear() {
         // Savings become null, not an empty object, so after Clear GetSavings creates a new one
         // on demand.
         _savings = null;
         _listResourceIndexes.Clear();
      }

      #region Internal Members

      /// <summary>
      /// The estimated savings
      /// </summary>
      private PageSpeedSavings _savings;

      /// <summary>
      /// The waterfall indexes of the afffected resources.
      /// </summary>
      private List<ushort> _listResourceIndexes = new List<ushort>();

      /// <summary>
      /// Returns a Random parameter by the CountResourceIndexes.
      /// </summary>
      private static readonly RandomizeParameter RandomizeCountResourceIndexes =
         new RandomizeParameter("PageSpeedResult.CountResourceIndexes", 0, 3);

      /// <summary>
      /// Randomize key for Count Resource Indexes.
      /// </summary>
      public const string RandomizeCountResourceIndexesKey = "PageSpeedResult.CountResourceIndexes";

      /// <summary>
      /// Returns a Random parameter by Resource Index.
      /// </summary>
      private static readonly RandomizeParameter RandomizeResourceIndex =
         new RandomizeParameter("PageSpeedResult.ResourceIndex", 0, 100);

      /// <summary>
      /// Randomize key for a single Resource Index.
      /// </summary>
      public const string RandomizeResourceIndexKey = "PageSpeedResult.ResourceIndex";

      /// <summary>
      /// Randomize key for the Resource Indexes.
      /// </summary>
      public const string RandomizeIndexesKey = "PageSpeedResult.Indexes";

      #region JSON Size

      /// <summary>
      /// JSON Size for V1
      /// </summary>
      private const Int32 JsonSizeV1 = 3;

      #endregion

      #endregion
   }
}
