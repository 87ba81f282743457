/*
 * Maps the alert_trigger_level lookup table through LINQ to SQL attributes as a plain entity with
 * an id, a name, a description, optional string-key ids for both, and a database-generated
 * creation date.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{

	[Table( Name = "alert_trigger_level" )]
	public class AlertTriggerLevel
	{

		/// <summary>
		/// UpdateCheck.WhenChanged includes a column in LINQ to SQL's optimistic concurrency check
		/// only when its value was modified on this entity.
		/// </summary>
		[Column( Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte Id
		{ 
            get; 
            set; 
        }

		[Column( Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged )]
		public string Name
		{ 
            get; 
            set; 
        }

		[Column( Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? NameStringKeyId
		{ 
            get; 
            set; 
        }

		[Column( Name = "description", DbType = "VARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged )]
		public string Description
		{ 
            get; 
            set; 
        }

		[Column( Name = "description_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? DescriptionStringKeyId
		{ 
            get; 
            set; 
        }

		/// <summary>
		/// The database generates the creation date, AutoSync.OnInsert reads it back after an
		/// insert, and UpdateCheck.Never leaves it out of concurrency checks.
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate
		{ 
            get; 
            set; 
        }

	}

}
