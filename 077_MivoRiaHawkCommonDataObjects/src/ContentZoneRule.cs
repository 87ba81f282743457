/*
 * Maps a content_zone_rule row: a named rule of a given type that belongs to one ContentZone. The
 * rule carries a required regex pattern of up to 1024 characters, optional regex and rule flag
 * values, and change and create audit columns. The ContentZone association is resolved from
 * ContentZoneId against ContentZone's primary key.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.Data.Linq;
  using System.Data.Linq.Mapping;

  [Table( Name = "content_zone_rule" )]
  public class ContentZoneRule : IDataObject, IChangeAndCreateDate, ICreateDate
  {
    #region interface implementation

    /// <summary>
    /// The int Id is widened to long for the change log.
    /// </summary>
    public long ChangeLogId { get { return this.Id; } }

    #endregion interface implementation

    #region database properties

    [Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
    public int Id { get; set; }

    /// <summary>
    /// Required foreign key; the ContentZone association below is keyed on this column.
    /// </summary>
    [Column( Name = "content_zone_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public int ContentZoneId { get; set; }

    /// <summary>
    /// Holds the lazily loaded ContentZone; the default EntityRef has no entity until the context
    /// loads one or one is assigned.
    /// </summary>
    private EntityRef<ContentZone> _contentZoneRef;

    [Association( Storage = "_contentZoneRef", ThisKey = "ContentZoneId" )]
    public ContentZone ContentZone { get { return _contentZoneRef.Entity; } set { _contentZoneRef.Entity = value; } }

    [Column( Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public string Name { get; set; }

    [Column( Name = "content_zone_rule_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public byte ContentZoneRuleTypeId { get; set; }

    /// <summary>
    /// Stored as a plain string; nothing in this class compiles or checks it as a regular
    /// expression.
    /// </summary>
    [Column( Name = "regex_pattern", DbType = "NVARCHAR(1024)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
    public string RegexPattern { get; set; }

    /// <summary>
    /// Nullable int with no conversion here; callers decide how null is treated.
    /// </summary>
    [Column( Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
    public int? RegexFlags { get; set; }

    /// <summary>
    /// Nullable TINYINT, separate from RegexFlags and left uninterpreted here.
    /// </summary>
    [Column( Name = "rule_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
    public byte? RuleFlags { get; set; }

    [Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime ChangeDate { get; set; }

    [Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public int? ChangeContactId { get; set; }

    /// <summary>
    /// Filled by the database on insert and never part of concurrency checks.
    /// </summary>
    [Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
    public DateTime CreateDate { get; set; }

    [Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
    public int? CreateContactId { get; set; }

    #endregion database properties
  }
}
