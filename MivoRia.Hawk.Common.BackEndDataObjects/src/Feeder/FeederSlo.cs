using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using System.Collections.Generic;
using System;
using ProtoBuf;
using System.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// Represents the cached feeder data belonging to a slo.
  /// </summary>
  [ProtoContract]
  public class FeederSlo : BaseVersionedDataAutoMember, IKey, IIsActive, IName, IEquatable<FeederSlo>
  {    
    /// <summary>
    /// Any change to the protobuf members should move this value and be handled in
    /// GetVersionParameters.
    /// </summary>
    public const byte CurrentVersionValue = 2;
    public const string ClassName = "FeederSlo";

    /// <summary>
    /// These short keys are the names used in the JSON form; changing one breaks reading JSON
    /// written earlier.
    /// </summary>
    public const string JsonKeyActiveStartTimeAbbreviation = "AST";
    public const string JsonKeyActiveEndTimeAbbreviation = "AET";
    public const string JsonKeyAlertGroupIdAbbreviation = "AG";
    public const string JsonKeyChangeDateAbbreviation = "CD";
    public const string JsonKeyDivisionAbbreviation = "D";
    public const string JsonKeyGoalAbbrviation = "G";
    public const string JsonKeyGoalOperatorTypeIdAbbreviation = "GOT";
    public const string JsonKeyIdAbbreviation = "I";     
    public const string JsonKeyIsActiveActualAbbreviation = "IAA";
    public const string JsonKeyNameAbbreviation = "N";
    
    #region Public Properties

    /// <summary>
    /// Gets or sets the unique-id of the slo.
    /// </summary>
    [ProtoMember(1)]
    [CPMember(JsonKey = JsonKeyIdAbbreviation)]
    public int Id { get; set; }

    /// <summary>
    /// Gets or sets the name of the slo.
    /// </summary>
    [ProtoMember(2)]
    [CPMember(JsonKey = JsonKeyNameAbbreviation)]
    public string Name { get; set; }

    /// <summary>
    /// Alert group the slo reports to; the monitor shows it as a link built by
    /// GetAlertGroupAnchorFromId.
    /// </summary>
    [ProtoMember(3)]
    [CPMember(JsonKey = JsonKeyAlertGroupIdAbbreviation, MonitorDisplayOverride = nameof(GetAlertGroupAnchorFromId))]
    public int AlertGroupId { get; set; }   
    
    /// <summary>
    /// Raw operator byte as stored and serialized; GoalOperatorType casts it to
    /// AvailableOperatorType without range checking.
    /// </summary>
    [ProtoMember(4)]
    [CPMember(JsonKey = JsonKeyGoalOperatorTypeIdAbbreviation)]
    public byte GoalOperatorTypeId { get; set; }

    /// <summary>
    /// Null when the slo has no goal; protobuf omits the field then, so it reads back as null.
    /// </summary>
    [ProtoMember(5)]
    [CPMember(JsonKey = JsonKeyGoalAbbrviation)]
    public float? Goal { get; set; }

    [ProtoMember(6)]
    [CPMember(JsonKey = JsonKeyChangeDateAbbreviation)]
    public DateTime ChangeDate { get; set; }

    /// <summary>
    /// Holds the real active state, because IsActive always reports true to the generic feeder
    /// code.
    /// </summary>
    [ProtoMember(7)]
    [CPMember(JsonKey = JsonKeyIsActiveActualAbbreviation)]
    public bool IsActiveActual { get; set; }

    [ProtoMember(8)]
    [CPMember(JsonKey = JsonKeyDivisionAbbreviation, MonitorDisplayOverride = nameof(GetDivisionAnchorFromId))]
    public int DivisionId { get; set; }

    /// <summary>
    /// Optional window during which the slo is active; either end may be null.
    /// </summary>
    [ProtoMember(9)]
    [CPMember(JsonKey = JsonKeyActiveStartTimeAbbreviation)]
    public DateTime? ActiveStartTime { get; set; }

    [ProtoMember(10)]
    [CPMember(JsonKey = JsonKeyActiveEndTimeAbbreviation)]
    public DateTime? ActiveEndTime { get; set; }

    /// <summary>
    /// Always return the same version for this class.
    /// </summary>
    public override byte CurrentVersion { get { return CurrentVersionValue; } }

    [ProtoIgnore]
    public AvailableOperatorType GoalOperatorType { get { return (AvailableOperatorType)GoalOperatorTypeId; } }

    [ProtoIgnore]
    public object Key { get { return Id; } }

    /// <summary>
    /// The getter always returns true so that generic inactive filtering never drops a slo; the
    /// setter keeps the real state in IsActiveActual.
    /// </summary>
    [ProtoIgnore]
    public bool IsActive
    {
      get { return true; }
      set { IsActiveActual = value; }
    }
    #endregion    

    #region Public Methods
    /// <summary>
    /// Creates a new FeederSlo object from a database Slo.
    /// </summary>
    public FeederSlo(DataObjectsEF.Slo data)
    {
      this.Id = data.Id;
      this.Name = data.Name;
      this.AlertGroupId = data.AlertGroupId;
      this.DivisionId = data.DivisionId;
      this.GoalOperatorTypeId = data.GoalOperatorTypeId;
      this.Goal = data.Goal;
      this.ActiveStartTime = data.ActiveStartTime;
      this.ActiveEndTime = data.ActiveEndTime;
      this.ChangeDate = data.ChangeDate;
      // The status is set through IsActive, so it lands in IsActiveActual; any status other than
      // Active counts as inactive.
      IsActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
    }
    
    #endregion Public Methods

    #region Public Constructors 

    /// <summary>
    /// Initializes an empty FeederSlo object, for random initialization and deserialization.
    /// </summary>
    public FeederSlo()
    {
    }

    /// <summary>
    /// Builds an entry holding only the id; the job adds these for deleted slos, with every other
    /// field left at its default.
    /// </summary>
    public FeederSlo(int id)
    {
      Id = id;
    }
    #endregion Public Constructors

    #region Public Static Methods

    ///<inheritdoc/>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $"{ClassName}.Version");
    }

    /// <summary>
    /// Gets the monitor anchor of the given alert group.
    /// </summary>
    /// <param name="value">Alert group id</param>
    /// <returns>An anchor of the given alert group</returns>
    public static string GetAlertGroupAnchorFromId(int value)
    {
      return MonitorQuerySingleton.GetMonitorAnchor(FeederAlertGroupJob.Instance, value);
    }

    /// <summary>
    /// Gets the monitor anchor of the given division.
    /// </summary>
    /// <param name="value">Division id</param>
    /// <returns>An anchor of the given division</returns>
    public static string GetDivisionAnchorFromId(int value)
    {
      return MonitorQuerySingleton.GetMonitorAnchor(Reporting.ReportFeederDivisionJob.Instance, value);
    }
    #endregion

    #region Public Methods

    ///<inheritdoc/>
    public override void Write(IDictionary<string, JsonObject> writer)
    {       
      SerializationLinker<FeederSlo>.SerializeJson(this, writer);
    }

    ///<inheritdoc/>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      // Directly use the protocol buffer serializer on the object.
      ProtoBuf.Serializer.SerializeWithLengthPrefix<FeederSlo>(writer.BaseStream, this, PrefixStyle.Base128);         
    }

    ///<inheritdoc/>
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      // Directly use the protocol buffer serializer on the object.
      ProtoBuf.Serializer.MergeWithLengthPrefix<FeederSlo>(reader.BaseStream, this, PrefixStyle.Base128);     
    }

    ///<inheritdoc/>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      // DeserializeJson takes a ref argument, and this cannot be passed by ref, hence the local
      // copy.
      FeederSlo taco = this;
      SerializationLinker<FeederSlo>.DeserializeJson(reader, ref taco);
    }
    #endregion Public Methods    

    #region IEquatable<FeederSlo> Members
    /// <summary>
    /// Returns whether the current object equals the specified one, by comparing each
    /// property for equality.
    /// </summary>
    /// <param name="other">The other object.</param>
    /// <returns>Whether the objects are equal.</returns>
    public bool Equals(FeederSlo other)
    {
      // Compares every auto member, so two deletion entries with the same id count as equal.
      return ObjectUtility.AutoMemberEquals(this, other);
    }
    #endregion IEquatable<FeederSlo> Members
  }
}
