/*
 * Maps a row of the storage table: a SMALLINT Id, a name with an optional string key, a status,
 * three non-null SMALLINT storage columns and a creation date set by the database.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Common;
using System.Linq.Expressions;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="storage")]
	public class Storage : IDataObject
	{
		public long ChangeLogId
		{
			// Widens the short Id to long for ChangeLogId, so Id 7 becomes 7L.
			get { return Id; }
		}

		/// <summary>
		/// Id is not generated by the database, so inserts need the caller to set it within the
		/// SMALLINT range of −32768 to 32767.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="SMALLINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public short Id { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(128)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> NameStringKeyId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// Filled in by the database on insert and copied back by AutoSync.OnInsert.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        /// <summary>
        /// The three storage columns are non-null SMALLINT, so each must fit in a short, and a
        /// property left unset is written as 0.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="capture_storage", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short CaptureStorage { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="waterfall_storage", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short WaterfallStorage { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="raw_data_storage", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short RawDataStorage { get; set; }
	}
}
