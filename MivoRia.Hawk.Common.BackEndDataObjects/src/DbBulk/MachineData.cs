/*
 * Holds one machine row for bulk loading. It can be filled from a FeederMachine, written to and
 * read back from a binary record, compared field by field, or filled with random values. Write and
 * Read must handle the same fields in the same order, with an end-of-record marker closing each
 * record. Nullable fields have no null marker. Write stores a missing NodeLastFeedbackChangeTime
 * as DateTime.MinValue and a missing SyntheticLocationEditionId as 0, and Read turns both values
 * back into null. Randomize takes every value from RandomizeUtility, passing the caller's
 * dictionary together with the default parameter named by the matching public key constant.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.DbBulk
{
  /// <summary>
  /// Adds binary serialization, value equality and randomization to the Machine entity, so the same
  /// property set serves both the database model and the bulk file records.
  /// </summary>
  public class MachineData : MivoRia.Hawk.Common.DataObjectsEF.Machine, IBinaryReaderWriter, IEquatable<MachineData>, IRandomize
  {
    public const string ClassName = "MachineData";
    /// <summary>
    /// These public keys name the entries a caller can put in the dictionary passed to Randomize.
    /// Each key is paired with one of the private default parameters below.
    /// </summary>
    public const string RandomizeIdKey = "MachineData.Id";
    public const string RandomizeMemoryCapacityGBKey = "MachineData.MemoryCapacityGB";
    public const string RandomizeNodeBrowserVersionChromeKey = "MachineData.NodeBrowserVersionChrome";
    public const string RandomizeNodeBrowserVersionIEKey = "MachineData.NodeBrowserVersionIE";
    public const string RandomizeNodeIPAddressDnsKey = "MachineData.NodeIPAddressDns";
    public const string RandomizeNodeIPAddressExternalKey = "MachineData.NodeIPAddressExternal";
    public const string RandomizeNodeIPAddressInternalKey = "MachineData.NodeIPAddressInternal";
    public const string RandomizeNodeIPAddressProxyKey = "MachineData.NodeIPAddressProxy";
    public const string RandomizeNodeLastFeedbackChangeTimeKey = "MachineData.NodeLastFeedbackChangeTime";
    public const string RandomizeNodeVersionDigitKey = "MachineData.NodeVersion";
    public const string RandomizeNumberOfCoresKey = "MachineData.NumberOfCores";
    public const string RandomizeSyntheticLocationEditionIdKey = "MachineData.SyntheticLocationEditionId";
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 10000L);
    private static readonly RandomizeParameter RandomizeMemoryCapacityGB = new RandomizeParameter(RandomizeMemoryCapacityGBKey, (long) 1, 2L, 4L, 8L, 16L, 32L, 64L);
    private static readonly RandomizeParameter RandomizeNodeBrowserVersionChrome = new RandomizeParameter(RandomizeNodeBrowserVersionChromeKey, "40.1.2.3", "41.2.3.4", "42.3.4.5", "43.9.8.7", "44.10.11.12");
    private static readonly RandomizeParameter RandomizeNodeBrowserVersionIE = new RandomizeParameter(RandomizeNodeBrowserVersionIEKey, "1.2.3.4", "2.3.4.5", "3.4.5.6", "9.8.7.6", "10.11.12.13");
    private static readonly RandomizeParameter RandomizeNodeIPAddressDns = new RandomizeParameter(RandomizeNodeIPAddressDnsKey, 0L, uint.MaxValue);
    private static readonly RandomizeParameter RandomizeNodeIPAddressExternal = new RandomizeParameter(RandomizeNodeIPAddressExternalKey, 0L, uint.MaxValue);
    private static readonly RandomizeParameter RandomizeNodeIPAddressInternal = new RandomizeParameter(RandomizeNodeIPAddressInternalKey, 0L, uint.MaxValue);
    private static readonly RandomizeParameter RandomizeNodeIPAddressProxy = new RandomizeParameter(RandomizeNodeIPAddressProxyKey, 0L, uint.MaxValue);
    private static readonly RandomizeParameter RandomizeNodeLastFeedbackChangeTime = new RandomizeParameter(RandomizeNodeLastFeedbackChangeTimeKey, 1L, 1000L);
    private static readonly RandomizeParameter RandomizeNodeVersionDigit = new RandomizeParameter(RandomizeNodeVersionDigitKey, 1L, 20L);
    private static readonly RandomizeParameter RandomizeNumberOfCores = new RandomizeParameter(RandomizeNumberOfCoresKey, (long) 1, 2L, 4L, 8L, 16L, 32L);
    private static readonly RandomizeParameter RandomizeSyntheticLocationEditionId = new RandomizeParameter(
      RandomizeSyntheticLocationEditionIdKey, 1L, 2L);

    public MachineData()
    {
    }

    /// <summary>
    /// Copies every field from the feeder machine except the feedback time, which the caller
    /// supplies, for example the UTC time of the latest change.
    /// </summary>
    public MachineData(FeederMachine machine, DateTime lastChangeDateUtc)
    {
      Id = machine.Id;
      // MemoryCapacity receives the feeder's MemoryCapacityGB value unchanged, so the stored
      // number is in gigabytes.
      MemoryCapacity = machine.MemoryCapacityGB;
      NodeVersion = machine.NodeVersion;
      NodeBrowserVersionChrome = machine.NodeBrowserVersionChrome;
      NodeBrowserVersionIE = machine.NodeBrowserVersionIE;
      NumberOfCores = machine.NumberOfCores;
      NodeIPAddressDns = machine.NodeIPAddressDns;
      NodeIPAddressExternal = machine.NodeIPAddressExternal;
      NodeIPAddressInternal = machine.NodeIPAddressInternal;
      NodeIPAddressProxy = machine.NodeIPAddressProxy;
      // Casts the edition to byte? only when one is set, so a machine without an edition keeps a
      // null id instead of going through the cast.
      SyntheticLocationEditionId = machine.SyntheticLocationEdition != null ? (byte?) machine.SyntheticLocationEdition : null;
      NodeLastFeedbackChangeTime = lastChangeDateUtc;
    }

    #region IBinaryReaderWriter Members

    /// <summary>
    /// Field order here is the file format: Id, NodeVersion, NumberOfCores, MemoryCapacity, the two
    /// browser versions, the four IP addresses, the feedback time and the edition id. Read consumes
    /// the same sequence.
    /// </summary>
    public void Write(BinaryWriter writer)
    {
      writer.Write(Id);
      BinaryFileUtility.WriteVarString1(writer, NodeVersion);
      // Read takes NumberOfCores and MemoryCapacity back with ReadInt32, so these writes must stay
      // four bytes wide.
      writer.Write(NumberOfCores);
      writer.Write(MemoryCapacity);
      BinaryFileUtility.WriteVarString1(writer, NodeBrowserVersionChrome);
      BinaryFileUtility.WriteVarString1(writer, NodeBrowserVersionIE);
      BinaryFileUtility.WriteVarString1(writer, NodeIPAddressDns);
      BinaryFileUtility.WriteVarString1(writer, NodeIPAddressExternal);
      BinaryFileUtility.WriteVarString1(writer, NodeIPAddressInternal);
      BinaryFileUtility.WriteVarString1(writer, NodeIPAddressProxy);
      // A null time is written as default(DateTime), which equals DateTime.MinValue, the value
      // Read maps back to null.
      BinaryFileUtility.WriteDateTime(writer, NodeLastFeedbackChangeTime.GetValueOrDefault());
      // A null edition is written as the single byte 0, so an actual edition id of 0 cannot be
      // told apart from a missing one.
      writer.Write(SyntheticLocationEditionId.GetValueOrDefault());
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public void Read(BinaryReader reader)
    {
      Id = reader.ReadInt32();
      // One buffer is reused for all string fields. Each ReadVarString1 call fills it through ref
      // before it is copied to its property.
      string value = null;
      BinaryFileUtility.ReadVarString1(reader, ref value);
      NodeVersion = value;
      NumberOfCores = reader.ReadInt32();
      MemoryCapacity = reader.ReadInt32();
      BinaryFileUtility.ReadVarString1(reader, ref value);
      NodeBrowserVersionChrome = value;
      BinaryFileUtility.ReadVarString1(reader, ref value);
      NodeBrowserVersionIE = value;
      BinaryFileUtility.ReadVarString1(reader, ref value);
      NodeIPAddressDns = value;
      BinaryFileUtility.ReadVarString1(reader, ref value);
      NodeIPAddressExternal = value;
      BinaryFileUtility.ReadVarString1(reader, ref value);
      NodeIPAddressInternal = value;
      BinaryFileUtility.ReadVarString1(reader, ref value);
      NodeIPAddressProxy = value;
      DateTime dt = DateTime.MinValue;
      BinaryFileUtility.ReadDateTime(reader, ref dt);
      // Reverses the MinValue encoding from Write. A stored time that really was DateTime.MinValue
      // also comes back as null.
      NodeLastFeedbackChangeTime = dt.Equals(DateTime.MinValue) ? null : (DateTime?) dt;
      // Reads the one byte written for the edition. The value 0 becomes null below, which mirrors
      // Write.
      SyntheticLocationEditionId = reader.ReadByte();
      if (SyntheticLocationEditionId == 0)
        SyntheticLocationEditionId = null;
      // Consumes the end-of-record marker so the reader is positioned at the start of the next
      // record.
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion

    #region IEquatable<MachineData> Members

    /// <summary>
    /// Compares the same twelve fields that Write serializes. String fields use string.Equals,
    /// which is ordinal and case-sensitive and treats two nulls as equal. The nullable fields go
    /// through ObjectUtility.Equals.
    /// </summary>
    public bool Equals(MachineData other)
    {
      bool result = Id.Equals(other.Id)
                    && MemoryCapacity.Equals(other.MemoryCapacity)
                    && string.Equals(NodeVersion, other.NodeVersion)
                    && string.Equals(NodeBrowserVersionChrome, other.NodeBrowserVersionChrome)
                    && string.Equals(NodeBrowserVersionIE, other.NodeBrowserVersionIE)
                    && string.Equals(NodeIPAddressDns, other.NodeIPAddressDns)
                    && string.Equals(NodeIPAddressExternal, other.NodeIPAddressExternal)
                    && string.Equals(NodeIPAddressInternal, other.NodeIPAddressInternal)
                    && string.Equals(NodeIPAddressProxy, other.NodeIPAddressProxy)
                    && NumberOfCores.Equals(other.NumberOfCores)
                    && ObjectUtility.Equals(NodeLastFeedbackChangeTime, other.NodeLastFeedbackChangeTime)
                    && ObjectUtility.Equals(SyntheticLocationEditionId, other.SyntheticLocationEditionId);

      return result;
    }

    #endregion

    #region IRandomize Members

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Id = RandomizeUtility.RandomInt(parameters, RandomizeId);
      MemoryCapacity = RandomizeUtility.RandomInt(parameters, RandomizeMemoryCapacityGB);
      NodeVersion = string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}.{3}",
        RandomizeUtility.RandomByte(parameters, RandomizeNodeVersionDigit),
        RandomizeUtility.RandomByte(parameters, RandomizeNodeVersionDigit),
        RandomizeUtility.RandomByte(parameters, RandomizeNodeVersionDigit),
        RandomizeUtility.RandomByte(parameters, RandomizeNodeVersionDigit)
        );
      NumberOfCores = RandomizeUtility.RandomByte(parameters, RandomizeNumberOfCores);
      NodeBrowserVersionChrome = RandomizeUtility.RandomString(parameters, RandomizeNodeBrowserVersionChrome);
      NodeBrowserVersionIE = RandomizeUtility.RandomString(parameters, RandomizeNodeBrowserVersionIE);
      NodeIPAddressDns = new IPAddress(RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressDns)).ToString();
      NodeIPAddressExternal = new IPAddress(RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressExternal)).ToString();
      NodeIPAddressInternal = new IPAddress(RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressInternal)).ToString();
      NodeIPAddressProxy = new IPAddress(RandomizeUtility.RandomInt(parameters, RandomizeNodeIPAddressProxy)).ToString();
      // The time is produced by RandomizeUtility from its parameter, so its range is whatever that
      // helper derives from the 1 to 1000 setting or from an override in the dictionary.
      NodeLastFeedbackChangeTime = RandomizeUtility.RandomDateTime(parameters, RandomizeNodeLastFeedbackChangeTime);
      SyntheticLocationEditionId = RandomizeUtility.RandomByte(parameters, RandomizeSyntheticLocationEditionId);
    }

    #endregion
  }
}
