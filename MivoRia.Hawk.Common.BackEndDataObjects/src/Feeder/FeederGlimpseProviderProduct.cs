using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using JetBrains.Annotations;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
   /// <summary>
   ///    A DataObjectCore class for the GlimpseProviderProduct class.
   ///    Inherits from BaseVersionedData.
   /// </summary>
   [DataContract]
   public class FeederGlimpseProviderProduct : BaseVersionedData, IComparable<FeederGlimpseProviderProduct>, IDataValidator, IEquatable<FeederGlimpseProviderProduct>, IKey, IName, IRandomize
   {
      #region Public Methods

      /// <summary>
      ///    Constructs a new DataObject instance. Default constructor needed for serialization.
      /// </summary>
      public FeederGlimpseProviderProduct() {
      }
      
      /// <summary>
      ///    Constructs a new DataObject instance that is a copy of the copyFrom DataObject instance.
      /// </summary>
      /// <param name="copyFrom"> The DataObject instance to copy from. </param>
      public FeederGlimpseProviderProduct(GlimpseProviderProduct copyFrom) {
         _changeDate = copyFrom.ChangeDate;
         // Goes through the DenormalizedHosts setter, not the field, so the 1024-character limit
         // is applied and Hosts is rebuilt from the copied list.
         DenormalizedHosts = copyFrom.DenormalizedHosts;
         _id = copyFrom.Id;
         // Goes through the Name setter so the 255-character limit is applied to the copied value.
         Name = copyFrom.Name;
         _providerId = copyFrom.ProviderId;
         _providerTypeId = copyFrom.ProviderTypeId;
      }
      
      /// <summary>
      ///    Versioning for Randomize
      /// </summary>
      public const byte CurrentVersionValue = 2;

      /// <summary>
      ///    The class name is the same as used in the Version dictionary.
      /// </summary>
      public const string ClassName = "FeederGlimpseProviderProduct";
      
      /// <summary>
      ///    Versioning for Randomize
      ///    Class name plus parameter.
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeVersionKey = ClassName + ".Version";

      /// <summary>
      ///    Class property parameter name: "ChangeDate"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";

      /// <summary>
      ///    Class property parameter name: "CountDenormalizedData"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeCountDenormalizedDataKey = ClassName + ".CountDenormalizedData";

      /// <summary>
      ///    Class property parameter name: "Id"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeIdKey = ClassName + ".Id";

      /// <summary>
      ///    Class property parameter name: "Host"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeHostKey = ClassName + ".Host";

      /// <summary>
      ///    Class property parameter name: "Name"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeNameKey = ClassName + ".Name";

      /// <summary>
      ///    Class property parameter name: "ProviderId"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeProviderIdKey = ClassName + ".ProviderId";

      /// <summary>
      ///    Class property parameter name: "ProviderTypeId"
      /// </summary>
      [UsedImplicitly]
      public const string RandomizeProviderTypeIdKey = ClassName + ".ProviderTypeId";

      /// <summary>
      ///    Populates the provided parameters with max class values
      /// </summary>
      /// <param name="version"> the version parameter </param>
      /// <param name="parameters"> the parameters to update </param>
      /// <returns> the updated parameters </returns>
      public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
         IDictionary<string, RandomizeParameter> parameters) {
         return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }
      
      /// <inheritdoc cref="IDataValidator" />
      public bool IsDataValid() {
         // A record is valid only with positive ids, a non-empty host list and a change date that
         // was actually set; the name is not checked.
         return 0 < _id && 0 < _providerId && 0 < _providerTypeId && !string.IsNullOrEmpty(_denormalizedHosts) &&
            !_changeDate.Equals(DateTime.MinValue);
      }

      /// <inheritdoc cref="BaseJsonIO" />
      public override void Write(IDictionary<string, JsonObject> writer) {
         JsonSerializationBuilder serializer = new JsonSerializationBuilder(writer);
         serializer.AddEntry(JsonKeyChangeDate, _changeDate).AddEntry(
            JsonKeyDenormalizedHosts, _denormalizedHosts).AddEntry(JsonKeyId, _id).AddEntry(
            JsonKeyName, _name).AddEntry(JsonKeyProviderId, _providerId).AddEntry(
            JsonKeyProviderTypeId, _providerTypeId);
      }
      
      /// <inheritdoc cref="BaseJsonIO" />
      public override void Read(IDictionary<string, JsonObject> reader) {
         // Hosts is set last through the setter so the Hosts array matches the loaded string; the
         // other fields are assigned directly.
         JsonDeserializer deserializer = new JsonDeserializer(reader);
         _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
         _id = deserializer.GetInt(JsonKeyId);
         _name = deserializer.GetString(JsonKeyName);
         _providerId = deserializer.GetInt(JsonKeyProviderId);
         _providerTypeId = deserializer.GetInt(JsonKeyProviderTypeId);
         // A missing or null host string stays null, because the setter allows null, and Hosts
         // becomes null as well.
         DenormalizedHosts = deserializer.GetString(JsonKeyDenormalizedHosts);
      }

      /// <inheritdoc cref="IComparable{T}" />
      public int CompareTo(FeederGlimpseProviderProduct other) {
         // Ordering uses only the id, so two records with the same id but different names or hosts
         // compare as equal.
         return _id.CompareTo(other._id);
      }
      
      /// <summary>
      ///    Writes this DataObject instance in a binary form to the supplied binary writer.
      ///    Superclasses are included.
      /// </summary>
      /// <param name="writer"> The binary writer. </param>
      public override void Write(BinaryWriter writer) {
         // this writes the version byte used for the entire class
         // this writes the version bytes used for each XMLSerialize class
         base.Write(writer);
         // Interesting implementation detail
         // Read/Write version starts C# enum at ZERO and not ONE
         byte version = Version;
         // Versions after DataVersion.Second are written as BSON; older versions keep the fixed
         // field layout below so existing files still load.
         if (version > (byte) DataVersion.Second) {
            JsonObject.WriteBson(this, writer);
         } else {
            /*
             * Member Offset Calculation
             * 4 | Int _id;
             * 4 | Int _providerId;
             * 4 | Int _providerTypeId;
             * 4 | IntPtr _name;
             * 4 | IntPtr _denormalizedHosts;
             * 8 | DateTime _changeDate;
             */
            writer.Write(_id);
            // The fixed layout is written in this order and Read must consume it in exactly the
            // same order; reordering breaks every stored record of version Second or earlier.
            writer.Write(_providerId);
            writer.Write(_providerTypeId);
            BinaryFileUtility.WriteVarString1(writer, _name);
            BinaryFileUtility.WriteVarString2(writer, _denormalizedHosts);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            BinaryFileUtility.WriteEndOfRecord(writer);
         }
      }

      /// <summary>
      ///    Reads this DataObject instance in a binary form from the supplied binary reader.
      ///    Superclasses are included.
      /// </summary>
      /// <param name="reader"> The binary reader. </param>
      public override void Read(BinaryReader reader) {
         // this reads the version byte used for the entire class
         // this also reads the version bytes used for each XMLSerialize class
         base.Read(reader);
         // Interesting implementation detail
         // Read/Write version starts C# enum at ZERO and not ONE
         byte version = Version;
         // The version was just read by base.Read and picks the format, so this branch must match
         // the one in Write for the same version.
         if (version > (byte) DataVersion.Second) {
            JsonObject.ReadBson(this, reader);
         } else {
            _id = reader.ReadInt32();
            _providerId = reader.ReadInt32();
            _providerTypeId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            // A local is used so the string passes through the DenormalizedHosts setter, which
            // checks the length and refills Hosts; reading straight into the field would leave
            // Hosts stale.
            string dh = null;
            BinaryFileUtility.ReadVarString2(reader, ref dh);
            DenormalizedHosts = dh;
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            BinaryFileUtility.ReadEndOfRecord(reader);
         }
      }
      
      /// <inheritdoc cref="IEquatable{T}" />
      public bool Equals(FeederGlimpseProviderProduct other) {
         // Hosts and the cached full name are left out, because both are derived from fields that
         // are compared here.
         bool result = base.Equals(other) && _id.Equals(other._id) && _providerId.Equals(other._providerId) &&
            _providerTypeId.Equals(other._providerTypeId) && string.Equals(_name, other._name) &&
            string.Equals(_denormalizedHosts, other._denormalizedHosts) && _changeDate.Equals(other._changeDate);
         return result;
      }
      
      /// <inheritdoc cref="IRandomize" />
      public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
         // Version is set first so that Write picks the same format branch for the random data.
         Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
         _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
         _providerId = RandomizeUtility.RandomInt(parameters, RandomizeProviderId);
         _providerTypeId = RandomizeUtility.RandomInt(parameters, RandomizeProviderTypeId);
         Name = RandomizeUtility.RandomString(parameters, RandomizeName);
         // The count comes from 1 to 10, so at least one host is written; each host is 3 to 8
         // lowercase letters plus ".com", giving at most about 120 characters, well under the 1024
         // limit.
         int count = RandomizeUtility.RandomByte(parameters, RandomizeCountDenormalizedData);
         System.Text.StringBuilder denormalizedHosts = new System.Text.StringBuilder();
         for (int ith = 0; ith < count; ith++) {
            // The separator goes only between entries, so there is no trailing comma; for example
            // two hosts give "abc.com,wxyz.com".
            if (0 < ith) {
               denormalizedHosts.Append(GlimpseProviderHostSeparator);
            }
            // Invariant culture keeps the generated text the same on every machine locale.
            denormalizedHosts.AppendFormat(System.Globalization.CultureInfo.InvariantCulture,
               "{0}.com", RandomizeUtility.RandomString(parameters, RandomizeHost));
         }
         // Set through the property so the Hosts array is built from the generated string.
         DenormalizedHosts = denormalizedHosts.ToString();
         _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
      }
      
      /// <inheritdoc cref="IMonitor" />
      /// Debug, Error, Verbose
      public override string GetMonitorContent(MonitorFormat format) {
         HtmlWriter writer = new HtmlWriter();
         writer.TableKeyValueRecord("Version", Version);
         writer.TableKeyValueRecord(JsonKeyId, _id);
         // PI - Provider-ID
         writer.TableKeyValueRecord(
            "Provider-ID", FeederGlimpseProviderJob.Instance.GetMonitorAnchor(_providerId));
         // The value links to the provider-type job; the row label says product type while the
         // field holds a provider-type id.
         writer.TableKeyValueRecord(
            "Product-Type-ID", FeederGlimpseProviderTypeJob.Instance.GetMonitorAnchor(_providerTypeId));
         writer.TableKeyValueRecord("Name", _name);
         writer.TableKeyValueRecord("Denormalized-Hosts", _denormalizedHosts);
         writer.TableKeyValueRecord(
            "Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.HawkUniversalTimeNice));
         return writer.ToString();
      }

      #endregion Public Methods

      #region Public Attributes

      /// <summary>
      ///    The change date.
      /// </summary>
      [DataMember]
      public DateTime ChangeDate {
         get {
            return _changeDate;
         }

         set {
            _changeDate = value;
         }
      }

      /// <summary>
      ///    The associated hosts. Comma (',') separated.
      /// </summary>
      [DataMember]
      public string DenormalizedHosts {
         get {
            return _denormalizedHosts;
         }

         set {
            // Null is allowed, so a cleared host list is stored as null and Hosts also becomes
            // null.
            ConfigParameter.SetMember(ref _denormalizedHosts, value, 1024,
               $"{nameof(FeederGlimpseProviderProduct)}.{nameof(DenormalizedHosts)}",
               ConfigParameter.SetMemberOptions.AllowNull);
            // Split keeps empty entries, so "a.com,,b.com" gives an empty middle host; only a
            // single trailing empty entry is removed below.
            _hosts = _denormalizedHosts?.Split(GlimpseProviderHostSeparator);
            // A trailing separator leaves an empty last entry; "a.com,b.com," becomes { "a.com",
            // "b.com" }. An empty string splits into { "" } and so becomes an empty array.
            if (0 < (_hosts?.Length ?? 0) && string.IsNullOrEmpty(_hosts[_hosts.Length - 1])) {
               string[] hosts = new string[_hosts.Length - 1];
               Array.Copy(_hosts, hosts, _hosts.Length - 1);
               _hosts = hosts;
            }
         }
      }

      /// <summary>
      ///    The unique Id.
      /// </summary>
      [DataMember]
      public int Id {
         get {
            return _id;
         }

         set {
            _id = value;
         }
      }

      /// <summary>
      ///    The name.
      /// </summary>
      [DataMember]
      public string Name {
         get {
            return _name;
         }

         set {
            ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey);
         }
      }

      /// <summary>
      ///    The parent.
      /// </summary>
      [DataMember]
      public int ProviderId {
         get {
            return _providerId;
         }

         set {
            _providerId = value;
         }
      }

      /// <summary>
      ///    The grandparent.
      /// </summary>
      [DataMember]
      public int ProviderTypeId {
         get {
            return _providerTypeId;
         }

         set {
            _providerTypeId = value;
         }
      }

      /// <summary>
      ///    Gets the Glimpse provider and product name.
      /// </summary>
      public string FullName {
         get {
            // The name is built and cached only once the provider is found; after that, changes to
            // Name or ProviderId are not reflected. When the lookup fails, this returns null and
            // the lookup is tried again on the next call.
            if (string.IsNullOrEmpty(_fullName) && 0 < _providerId) {
               FeederGlimpseProviderJob jobs = FeederGlimpseProviderJob.Instance;
               FeederGlimpseProvider providerJob = jobs?[_providerId];
               if (providerJob != null) {
                  string provider = providerJob.Name;
                  // When the provider name equals the product name, it is shown once rather than
                  // twice; for example "Acme" and "Widget" give "Acme Widget".
                  _fullName = string.Equals(provider, _name) ? _name : $"{provider} {_name}";
               }
            }
            
            return _fullName;
         }
      }
      
      /// <summary>
      ///    Gets an array of the denormalized hosts.
      /// </summary>
      public string[] Hosts {
         get {
            // Hosts is the same array instance that is stored internally, not a copy, so changing
            // its elements changes the cached list.
            return _hosts;
         }
      }
      #endregion Public Attributes

      #region Public Properties

      /// <inheritdoc cref="BaseVersionedData" />
      public override int DictionaryCapacity {
         get {
            // This is the number of entries set aside when the JSON dictionary is built; it must
            // stay at least as large as the key count above.
            return 13;
         }
      }
      
      /// <inheritdoc cref="IKey" />
      public object Key {
         get {
            return _id;
         }
      }
      
      /// <inheritdoc cref="BaseVersionedData" />
      public override byte CurrentVersion {
         get {
            return CurrentVersionValue;
         }
      }
      
      #endregion Public Properties

      #region Private Data

      // Implementation values for Randomize
      private static readonly RandomizeParameter RandomizeVersion =
         new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
      /// <summary>
      /// The change-date range is given to the randomizer's date generator and is read in its
      /// units.
      /// </summary>
      private static readonly RandomizeParameter RandomizeChangeDate =
         new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
      private static readonly RandomizeParameter RandomizeCountDenormalizedData =
         new RandomizeParameter(RandomizeCountDenormalizedDataKey, 1, 10);
      private static readonly RandomizeParameter RandomizeId =
         new RandomizeParameter(RandomizeIdKey, 1, 200);
      private static readonly RandomizeParameter RandomizeHost =
         new EnglishStringRandomizeParameter(
            RandomizeHostKey, RandomizeStringCase.Lower, 3, 8);
      private static readonly RandomizeParameter RandomizeName =
         new EnglishStringRandomizeParameter(
            RandomizeNameKey, RandomizeStringCase.Upper, 8, 16);
      private static readonly RandomizeParameter RandomizeProviderId =
         new RandomizeParameter(RandomizeProviderIdKey, 1, 150);
      private static readonly RandomizeParameter RandomizeProviderTypeId =
         new RandomizeParameter(RandomizeProviderTypeIdKey, 1, 6);

      // Member variable parameter names, also part of file format, DO NOT CHANGE
      private const char GlimpseProviderHostSeparator = ','; // can not change file format
      /// <summary>
      /// The short keys are the stored JSON and BSON field names; renaming one loses that field in
      /// existing data.
      /// </summary>
      private const string JsonKeyChangeDate = "CD";
      private const string JsonKeyDenormalizedHosts = "DH";
      private const string JsonKeyId = "ID";
      private const string JsonKeyName = "N";
      private const string JsonKeyProviderId = "PI";
      private const string JsonKeyProviderTypeId = "PT";

      private DateTime _changeDate;
      private int _id;
      private int _providerId;
      private int _providerTypeId;

      private string _name;
      private string _denormalizedHosts;
      /// <summary>
      /// Derived from _denormalizedHosts and only set through its setter; it is never written out
      /// on its own.
      /// </summary>
      private string[] _hosts;
      private string _fullName;
      // Member variables should not have default values for proper memory organization.
      // Member variables which are bigger than 64 bits will impair memory organization.
      #endregion Private Data
   }
}
