/*
 * Maps the language table: a small lookup row with a display name, an optional string-key id and a
 * culture name. Id is not generated by the database, so a new row needs its key set before insert.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;

    /// <summary>
    /// MivoRia.Hawk.Common.DataObjects.Language Auto Generated Language.Generated.cs
    /// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name = @"language")]
    public class Language : IDataObject
    {
        /// <summary>
        /// Gets change log identifier from <see cref="Id"/>
		/// </summary>
		public long ChangeLogId => this.Id;

		/// <summary>
		/// TINYINT and byte both span 0 to 255, so this key allows at most 256 distinct languages.
		/// </summary>
		[ColumnAttribute(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }
		
		
		[ColumnAttribute(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
		
		
		[ColumnAttribute(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId { get; set; }
		
		
		/// <summary>
		/// Has no mapping attribute, so LINQ to SQL neither loads nor saves it as a column or
		/// association.
		/// </summary>
		public EntityRef<StringKey> StringKey { get; set; }
		
		[ColumnAttribute(Name = "culture_name", DbType = "VARCHAR(16)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string CultureName { get; set; }
		
		
		[ColumnAttribute(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
	}
}
