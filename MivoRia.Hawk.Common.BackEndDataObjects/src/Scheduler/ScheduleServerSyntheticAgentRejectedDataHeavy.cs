using System;
using System.IO;
using System.Collections.Generic;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.DbBulk;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
  public class ScheduleServerSyntheticAgentRejectedDataHeavy :
    BaseVersionedData, IBinaryReaderWriter, IComparable<ScheduleServerSyntheticAgentRejectedDataHeavy>,
    IEquatable<ScheduleServerSyntheticAgentRejectedDataHeavy>, IJsonReaderWriter, IMonitorHeaderContentFooter,
    IRandomize, IKey
  {
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "ScheduleServerSyntheticAgentRejectedDataHeavy";
    public const string RandomizeVersionKey = "ScheduleServerSyntheticAgentRejectedDataHeavy.Version";

    private ScheduleServerSyntheticAgentRejectedData _data;

	#region Fields (1 Public) 

    /// <summary>
    /// The setter takes any value, including null. After null, every member that forwards to the
    /// record throws.
    /// </summary>
    public ScheduleServerSyntheticAgentRejectedData Data
    {
      get { return _data; }
      set { _data = value; }
    }

	#endregion Fields 

	#region Constructors (3 Public) 

    /// <summary>
    /// Initialize a new instance of the ScheduleServerSyntheticAgentRejectedDataHeavy class.
    /// </summary>
    public ScheduleServerSyntheticAgentRejectedDataHeavy()
    {
      // Starts with an empty record so that the Read, Write and monitor members can use _data
      // without first checking for null.
      _data = new ScheduleServerSyntheticAgentRejectedData();
    }	// End of Constructor ScheduleServerSyntheticAgentRejectedDataHeavy

    /// <summary>
    /// Initialize a new instance of the ScheduleServerSyntheticAgentRejectedDataHeavy class.
    /// </summary>
    /// <param name="machineName"></param>
    /// <param name="macAddress"></param>
    /// <param name="statusTypeId"></param>
    /// <param name="ipAddressExternal"></param>
    /// <param name="ipAddressInternal"></param>
    /// <param name="numberOfCores"></param>
    /// <param name="memoryCapacity"></param>
    /// <param name="osName"></param>
    /// <param name="clientId"></param>
    /// <param name="licenseKey"></param>
    public ScheduleServerSyntheticAgentRejectedDataHeavy(string machineName, string macAddress, byte statusTypeId,
      string ipAddressExternal, string ipAddressInternal, int numberOfCores, int memoryCapacity,
      string osName, int clientId, string licenseKey)
    {
      _data = new ScheduleServerSyntheticAgentRejectedData(machineName, macAddress, statusTypeId,
        ipAddressExternal, ipAddressInternal, numberOfCores, memoryCapacity, osName, clientId,
        licenseKey);
    }	// End of Constructor ScheduleServerSyntheticAgentRejectedDataHeavy

    /// <summary>
    /// Initialize a new instance of the ScheduleServerSyntheticAgentRejectedDataHeavy class.
    /// </summary>
    /// <param name="copyFrom">Instance to copy from</param>
    public ScheduleServerSyntheticAgentRejectedDataHeavy(ScheduleServerSyntheticAgentRejectedDataHeavy copyFrom)
      : base(copyFrom)
    {
      // The inner record is rebuilt through its copy constructor, so the copy gets its own record
      // instance and setting Data on one wrapper does not swap the other's record. Passing a null
      // copyFrom throws.
      _data = new ScheduleServerSyntheticAgentRejectedData(copyFrom._data);
    }	// End of Constructor ScheduleServerSyntheticAgentRejectedDataHeavy

	#endregion Constructors 

	#region Methods (15) 

    // Public Methods (12) 

    /// <summary>
    /// Compares the current (record) instance with another object of the same type and returns an integer that
    /// indicates whether the current instance precedes, follows, or occurs in the same position in the sort order
    /// as the other object.
    /// </summary>
    /// <param name="other">An object to compare with this instance.</param>
    /// <returns>A signed integer value that indicates the relative order of the objects being compared.</returns>
    public int CompareTo(ScheduleServerSyntheticAgentRejectedDataHeavy other)
    {
      // Ordering is taken from the inner record alone. The version plays no part, so two records
      // can sort as equal yet fail Equals. A null other throws because of the field access.
      return _data.CompareTo(other._data);
    }	// End of CompareTo

    /// <summary>
    /// Write the data of the object to the binary writer
    /// </summary>
    /// <param name="writer">The writer to write to</param>
    public override void Write(BinaryWriter writer)
    {
      // Binary output is a BSON rendering of this object stamped with CurrentVersionValue rather
      // than a field-by-field stream. Read must stay the mirror of this call, so both keep the
      // same flag.
      JsonObject.WriteBson(this, writer, false, CurrentVersionValue);
    }	// End of Write

    /// <summary>
    /// Read data of the object from the binary reader.
    /// </summary>
    /// <param name="reader">The reader to read from</param>
    public override void Read(BinaryReader reader)
    {
      JsonObject.ReadBson(this, reader, false);
    }	// End of Read

    /// <summary>
    /// Write this object to a Json object.
    /// </summary>
    /// <param name="writer">The writer to write to.</param>
    public void Write(out JsonObject writer)
    {
      // The JSON forms hold only the inner record's fields. Unlike the binary form, they do not
      // stamp the version.
      _data.Write(out writer);
    }	// End of Write

    /// <summary>
    /// Read this object from a Json object.
    /// </summary>
    /// <param name="reader">The reader to read from.</param>
    public void Read(JsonObject reader)
    {
      _data.Read(reader);
    }	// End of Read

    /// <summary>
    /// Write all properties of this object that are not the default value.
    /// </summary>
    /// <param name="writer">The writer to write into.</param>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      _data.Write(writer);
    }	// End of Write

    /// <summary>
    /// Read property values from reader.
    /// </summary>
    /// <param name="reader">The reader to read values from.</param>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      _data.Read(reader);
    }	// End of Read

    /// <summary>
    /// Verify that another object is equal to this one.
    /// </summary>
    /// <param name="other">The other object to check.</param>
    /// <returns>True when the same; false otherwise.</returns>
    public bool Equals(ScheduleServerSyntheticAgentRejectedDataHeavy other)
    {
      // Equality needs both the base state (such as the version) and the inner record to match.
      // The inner record is compared with the flag set to true, which Randomize also passes, so
      // the two stay in step.
      return base.Equals(other) &&
        _data.Equals(other._data, true);
    }	// End of Equals

    /// <summary>
    /// Randomize the content of the object using parameters. Parameters that are not specified will be created and
    /// randomized too. The randomize parameters is an input/output dictionary that can be empty.
    /// </summary>
    /// <param name="parameters">
    /// The parameters container that holds parameters to use for randomization. It will also be filled with parameters
    /// that were generated at random. The parameters are a Dictionary of name/values, and can be thereafter persisted.
    /// </param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // The version is drawn first and registered in the shared parameters dictionary under its
      // own key, so the wrapper's version and the inner record's values can be persisted and
      // replayed together.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      _data.Randomize(parameters, true);
    }	// End of Randomize

    /// <summary>
    /// Create a monitor header.
    /// </summary>
    /// <param name="format">The format to use.</param>
    /// <returns>The header.</returns>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      // Header and content use the pivoted layout, but the footer goes through the plain call, so
      // those three calls have to be changed together.
      return _data.GetMonitorHeaderPivoted(format);
    }	// End of GetMonitorHeader

    /// <summary>
    /// Get monitor content.
    /// </summary>
    /// <param name="format">The format to use.</param>
    /// <returns>The body of the object.</returns>
    public override string GetMonitorContent(MonitorFormat format)
    {
      return _data.GetMonitorContentPivoted(format);
    }	// End of GetMonitorContent

    /// <summary>
    /// Get the monitor footer.
    /// </summary>
    /// <param name="format">The format to use.</param>
    /// <returns>The footer.</returns>
    public override string GetMonitorFooter(MonitorFormat format)
    {
      return _data.GetMonitorFooter(format);
    }	// End of GetMonitorFooter


    // Public Accessors (3) 

    public override byte CurrentVersion
    {
      // Returns the constant that Write stamps, so raising CurrentVersionValue changes both
      // together.
      get { return CurrentVersionValue; }
    } // End of CurrentVersion

    /// <summary>
    /// Get the capacity which is returned when dictionary will be generated.
    /// </summary>
    public override int DictionaryCapacity
    {
      get
      {
        // Taken from the inner record, since the dictionary forms write only that record's
        // properties.
        return _data.DictionaryCapacity;
      }
    }	// End of DictionaryCapacity

    public object Key
    {
      get
      {
        // Records are keyed by machine name only, so two rejections from the same machine share
        // one key.
        return _data.MachineName;
      }
    } // End of Key

	#endregion Methods 

    /// <summary>
    /// Holds only the current version as its value, so Randomize yields that version unless the
    /// parameters dictionary already carries a value under RandomizeVersionKey. Declared last, but
    /// as a static readonly field it is set before any instance can call Randomize.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
      (long)CurrentVersionValue);
  }
}
