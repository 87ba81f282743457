/*
 * Maps rows of the associated_model table for LINQ to SQL, tying a smallint model id to an object
 * identified by an object type id and an object id. Id and CreateDate are produced by the database
 * and read back after insert, while ChangeDate and both contact ids are written from whatever the
 * caller put in the properties.
 */
using System;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name = "associated_model")]
	public class AssociatedModel : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Exposes Id widened to long; with no Column attribute it is never loaded or saved, so an
		/// Id of 42 simply reads as 42L.
		/// </summary>
		public long ChangeLogId { get { return Id; } }

		/// <summary>
		/// Identity column: the value held before insert is not sent, and AutoSync.OnInsert copies
		/// the new key back into Id once the row exists.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "id", DbType = "int", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = global::System.Data.Linq.Mapping.AutoSync.OnInsert)]
		public int Id
		{
			get; set;
		}

		/// <summary>
		/// smallint maps to Int16, so only -32768 to 32767 fit; WhenChanged makes the column part
		/// of the concurrency check only after it has been modified.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "model_id", DbType = "smallint", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public System.Int16 ModelId
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "object_type_id", DbType = "tinyint", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public byte ObjectTypeId
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "object_id", DbType = "bigint", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.WhenChanged, CanBeNull = false)]
		public long ObjectId
		{
			get; set;
		}

		/// <summary>
		/// Not generated by the database, so it must be set before insert; the default DateTime
		/// lies below the lower bound of SQL datetime.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "change_date", DbType = "datetime", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = false)]
		public global::System.DateTime ChangeDate
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "change_contact_id", DbType = "int", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = true)]
		public Nullable<int> ChangeContactId
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "create_date", DbType = "datetime", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = false)]
		public global::System.DateTime CreateDate
		{
			get; set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name = "create_contact_id", DbType = "int", UpdateCheck = global::System.Data.Linq.Mapping.UpdateCheck.Never, CanBeNull = true)]
		public Nullable<int> CreateContactId
		{
			get; set;
		}
	}
}
