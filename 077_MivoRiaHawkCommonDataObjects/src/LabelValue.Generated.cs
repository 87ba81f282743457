/*
 * Maps one row of the label_value table for LINQ to SQL: a name tied to a label through the
 * label_id column, with change and creation stamps. The database generates Id and create_date, and
 * LINQ to SQL reads both back after an insert, so a caller sets only Name, LabelKeyId, ChangeDate
 * and the contact ids. ChangeLogId exposes the int key widened to long for IDataObject.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;

    /// <summary>
    /// MivoRia.Hawk.Common.DataObjects.LabelValue Auto Generated LabelValue.Generated.cs
    /// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name = @"label_value")]
    public class LabelValue : IDataObject
    {
		/// <summary>
		/// Leave this unset before insert; the database supplies the value, and it lands in this
		/// property once SubmitChanges has inserted the row.
		/// </summary>
		[ColumnAttribute(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
		
		
		[ColumnAttribute(Name = "name", DbType = "NVARCHAR(128)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }
		
		
		/// <summary>
		/// The property name differs from the column name label_id; queries use LabelKeyId and LINQ
		/// to SQL maps it to that column.
		/// </summary>
		[ColumnAttribute(Name = "label_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int LabelKeyId { get; set; }
		
		
		[ColumnAttribute(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public DateTime ChangeDate { get; set; }
		
		
		[ColumnAttribute(Name = "change_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
		
		
		[ColumnAttribute(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
		
		
		[ColumnAttribute(Name = "create_contact_id", DbType = "INT", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
		
		
        /// <summary>
        /// Gets change log identifier from <see cref="Id"/>
		/// </summary>
		public long ChangeLogId => this.Id;
	}
}
