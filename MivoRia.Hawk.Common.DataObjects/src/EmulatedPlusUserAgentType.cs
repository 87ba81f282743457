/*
 * LINQ to SQL entity for emulated_plus_user_agent_type. The name and the description each come as
 * a text column plus an optional StringKey id. Each id is tied to a StringKey entity through an
 * EntityRef association keyed by that id. Id is a caller-assigned SMALLINT, and ChangeLogId widens
 * it to long.
 */
using System;
using System.ComponentModel;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "emulated_plus_user_agent_type")]
    public class EmulatedPlusUserAgentType : IDataObject
	{
		/// <summary>
		/// Both references start empty, so the StringKey properties read null until they are loaded
		/// or assigned.
		/// </summary>
		public EmulatedPlusUserAgentType() { 
			_nameStringKeyRef = default(EntityRef<StringKey>);
			_descriptionStringKeyRef = default(EntityRef<StringKey>);
		}
		
		public long ChangeLogId { get { return Id; } }
		
		[Column(Name = "id", DbType = "SMALLINT", IsPrimaryKey = true, CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public Int16 Id { get; set; }
		
		[Column(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public String Name { get; set; }
		
		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? NameStringKeyId { get; set; }
		
		EntityRef<StringKey> _nameStringKeyRef;
		/// <summary>
		/// ThisKey joins on NameStringKeyId, so a null id means there is no related StringKey.
		/// </summary>
		[Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
		public StringKey NameStringKey {
            get { return _nameStringKeyRef.Entity; }
            set { _nameStringKeyRef.Entity = value; }
		}
		
		[Column(Name = "description", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged)]
		public String Description { get; set; }
		
		[Column(Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public Int32? DescriptionStringKeyId { get; set; }
		
		EntityRef<StringKey> _descriptionStringKeyRef;
		/// <summary>
		/// ThisKey joins on DescriptionStringKeyId in the same way as the name association.
		/// </summary>
		[Association(Storage = "_descriptionStringKeyRef", ThisKey = "DescriptionStringKeyId")]
		public StringKey DesscriptionStringKey {
        	get { return _descriptionStringKeyRef.Entity; }
        	set { _descriptionStringKeyRef.Entity = value; }
		}
		
		[Column(Name = "user_agent_string", DbType = "NVARCHAR(255)", UpdateCheck = UpdateCheck.WhenChanged)]
		public String UserAgentString { get; set; }
		
		/// <summary>
		/// Unlike the other tables, UpdateCheck.Never keeps ChangeDate out of the concurrency check
		/// here.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }
		
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }
		
		[Column(Name = "is_mobile_simulate", DbType = "BIT", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        [DefaultValue(false)]
		public Boolean IsMobileSimulate { get; set; }
	}
}
