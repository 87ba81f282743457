/*
 * Maps the status_type lookup table, whose rows pair a TINYINT Id with a name, a description and
 * optional string key ids for each text.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Common;
using System.Linq.Expressions;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="status_type")]
	public class StatusType : IDataObject
	{
		public long ChangeLogId
		{
			// Widens the byte Id to long, so Id 3 gives ChangeLogId 3.
			get { return Id; }
		}

		/// <summary>
		/// Id is not generated by the database, so the caller must supply it, and TINYINT limits it
		/// to 0 through 255.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte Id { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> NameStringKeyId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", DbType="VARCHAR(255)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string Description { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> DescriptionStringKeyId { get; set; }

        /// <summary>
        /// The database sets CreateDate when the row is inserted and AutoSync.OnInsert reads it
        /// back, so a value set beforehand is not sent.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
	}
}
