/*
 * Maps a LINQ to SQL table row that implements IDataObject and ICreateDate. It has a
 * database-generated key and create date, a status byte, a creating contact and a required
 * division.
 */
using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.Table(Name="wpt_instant_test")]
	public partial class WptInstantTest : IDataObject, ICreateDate
	{
		/// <summary>
		/// Database generated and copied back by AutoSync.OnInsert. It reads 0 until SubmitChanges,
		/// and ChangeLogId widens it to long.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="id", DbType="BIGINT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

		#region IDataObject implementation
		public long ChangeLogId
		{
			get { return Id; }
		}
		#endregion

		/// <summary>
		/// DefaultValue is metadata for designers and serializers and does not assign the property.
		/// A new instance holds 0 because that is byte's default.
		/// </summary>
		[global::System.Data.Linq.Mapping.Column(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		[DefaultValue((byte)0)]
		public byte StatusTypeId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public Nullable<int> CreateContactId { get; set; }

		[global::System.Data.Linq.Mapping.Column(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int DivisionId { get; set; }
	}
}
