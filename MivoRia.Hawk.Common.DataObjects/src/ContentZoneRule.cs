/*
 * Maps a content_zone_rule row for LINQ to SQL. Each rule is named, belongs to one ContentZone and
 * holds a regex pattern of up to 1024 characters, an optional regex flag value and optional rule
 * flags. The required ContentZoneId resolves through the ContentZone reference to that zone's Id.
 * The database generates both Id and CreateDate on insert.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "content_zone_rule")] 
	public class ContentZoneRule : IDataObject, IChangeAndCreateDate, ICreateDate
	{
 		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

 		[Column(Name = "content_zone_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int ContentZoneId { get; set; }

		/// <summary>
		/// ContentZoneId and ContentZone.Id are both int, which the key match needs. For example, a
		/// ContentZoneId of 7 loads the zone whose Id is 7 on first access.
		/// </summary>
		[Association(Storage = "_contentZoneRef", ThisKey = "ContentZoneId")]
		public ContentZone ContentZone
		{
		    get { return _contentZoneRef.Entity; }
		    set { _contentZoneRef.Entity = value; }
		}
		
		private EntityRef<ContentZone> _contentZoneRef;

 		[Column(Name = "name", DbType = "NVARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

 		[Column(Name = "content_zone_rule_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte ContentZoneRuleTypeId { get; set; }

 		[Column(Name = "regex_pattern", DbType = "NVARCHAR(1024)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string RegexPattern { get; set; }

 		[Column(Name = "regex_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? RegexFlags { get; set; }

 		[Column(Name = "rule_flags", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? RuleFlags { get; set; }

 		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

 		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

 		/// <summary>
 		/// Generated by the database and read back after insert, so any value set here before the
 		/// insert is not written.
 		/// </summary>
 		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

 		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		/// <summary>
		/// Not mapped to a column. It returns Id as a long, so 12 becomes 12L.
		/// </summary>
		public long ChangeLogId { get { return Id; } }

		public ContentZoneRule()
		{
			this._contentZoneRef = default(EntityRef<ContentZone>);
		}
	}
}
