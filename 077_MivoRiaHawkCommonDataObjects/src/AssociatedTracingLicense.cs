/*
 * Maps associated_tracing_license rows for LINQ to SQL: a business license contract id, status and
 * pricing model type ids, an optional description, optional span caps for each calendar month, and
 * an optional yearly cap. Id and CreateDate are generated by the database and synced back on
 * insert; ChangeDate and the contact ids are written from the properties. ChangeLogId exposes Id
 * as a long for callers that work through the data-object interfaces.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;
using System.ComponentModel;
using System;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "associated_tracing_license")]
	public class AssociatedTracingLicense : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// LINQ to SQL creates instances through a parameterless constructor when it materializes
		/// rows.
		/// </summary>
		public AssociatedTracingLicense() { }

		[Column(Name = "id", DbType = "INT", IsDbGenerated = true, IsPrimaryKey = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "description", DbType = "NVARCHAR(512)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public string Description { get; set; }

		[Column(Name = "business_license_contract_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		public int BusinessLicenseContractId { get; set; }

		/// <summary>
		/// DefaultValue is component-model metadata read by designers and serializers; it does not
		/// assign the property, which starts at 0 as the byte default.
		/// </summary>
		[Column(Name = "status_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		[DefaultValue((byte)0)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		/// Same metadata default of 0 as StatusTypeId; the column is non-nullable and holds 0 to
		/// 255.
		/// </summary>
		[Column(Name = "tracing_pricing_model_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = false)]
		[DefaultValue((byte)0)]
		public byte TracingPricingModelTypeId { get; set; }

		/// <summary>
		/// Each monthly cap is its own nullable bigint column, so null is stored as SQL NULL and a
		/// month can have no value while others do.
		/// </summary>
		[Column(Name = "max_spans_month_jan", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthJan { get; set; }

		[Column(Name = "max_spans_month_feb", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthFeb { get; set; }

		[Column(Name = "max_spans_month_mar", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthMar { get; set; }

		[Column(Name = "max_spans_month_apr", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthApr { get; set; }

		[Column(Name = "max_spans_month_may", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthMay { get; set; }

		[Column(Name = "max_spans_month_jun", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthJun { get; set; }

		[Column(Name = "max_spans_month_jul", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthJul { get; set; }

		[Column(Name = "max_spans_month_aug", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthAug { get; set; }

		[Column(Name = "max_spans_month_sep", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthSep { get; set; }

		[Column(Name = "max_spans_month_oct", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthOct { get; set; }

		[Column(Name = "max_spans_month_nov", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthNov { get; set; }

		[Column(Name = "max_spans_month_dec", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansMonthDec { get; set; }

		/// <summary>
		/// Stored independently of the twelve monthly columns; nothing here derives it from them or
		/// checks it against their sum.
		/// </summary>
		[Column(Name = "max_spans_year", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? MaxSpansYear { get; set; }

		/// <summary>
		/// Generated by the database, so a value set before insert is replaced with the stored one.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }

		/// <summary>
		/// Must be set by the caller before insert, since it is not database-generated.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Not mapped; an Id of 7 reads as 7L.
		/// </summary>
		public long ChangeLogId => Id;
	}
}
