using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Maps one row of the tracing licence table. Every limit column is nullable BIGINT, so null
	/// must be kept apart from zero. Zero is a real limit, while null means no value was stored.
	/// Twelve monthly columns sit beside one yearly column, and this class applies no rule that
	/// ties them together. For example, monthly limits of 1000 each add up to 12000, yet
	/// MaxSpansYear may hold any value or null. Code that reads these limits must decide for itself
	/// which one applies. StatusTypeId and TracingPricingModelTypeId carry DefaultValue attributes
	/// for designers and serializers only. They do not set the property, so a new object starts at
	/// zero because that is the byte default.
	/// </summary>
	[Table(Name = "associated_tracing_license")]
	public class AssociatedTracingLicense : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		#region Columns

		/// <summary>
		///     Associated license information - primary key
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>
		///     Associated license specific description
		/// </summary>
		[Column(Name = "description", DbType = "NVARCHAR(512)", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Description { get; set; }

		/// <summary>
		///     Associated license contract information - foreign key business license contract
		/// </summary>
		[Column(Name = "business_license_contract_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int BusinessLicenseContractId { get; set; }

		/// <summary>
		///     Contains the current status of the license feature
		/// </summary>
		[Column(Name = "status_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
		public byte StatusTypeId { get; set; }

		/// <summary>
		///     Contains the pricing model used by the license feature
		/// </summary>
		[Column(Name = "tracing_pricing_model_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged), DefaultValue((byte)0)]
		public byte TracingPricingModelTypeId { get; set; }

		/// <summary>
		///     Max monhlty span for January.
		/// </summary>
		[Column(Name = "max_spans_month_jan", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthJan { get; set; }

		/// <summary>
		///     Max monhlty span for February.
		/// </summary>
		[Column(Name = "max_spans_month_feb", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthFeb { get; set; }

		/// <summary>
		///     Max monhlty span for March.
		/// </summary>
		[Column(Name = "max_spans_month_mar", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthMar { get; set; }

		/// <summary>
		///     Max monhlty span for April.
		/// </summary>
		[Column(Name = "max_spans_month_apr", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthApr { get; set; }

		/// <summary>
		///     Max monhlty span for May.
		/// </summary>
		[Column(Name = "max_spans_month_may", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthMay { get; set; }

		/// <summary>
		///     Max monhlty span for June.
		/// </summary>
		[Column(Name = "max_spans_month_jun", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthJun { get; set; }

		/// <summary>
		///     Max monhlty span for July.
		/// </summary>
		[Column(Name = "max_spans_month_jul", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthJul { get; set; }

		/// <summary>
		///     Max monhlty span for August.
		/// </summary>
		[Column(Name = "max_spans_month_aug", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthAug { get; set; }

		/// <summary>
		///     Max monhlty span for September.
		/// </summary>
		[Column(Name = "max_spans_month_sep", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthSep { get; set; }

		/// <summary>
		///     Max monhlty span for October.
		/// </summary>
		[Column(Name = "max_spans_month_oct", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthOct { get; set; }

		/// <summary>
		///     Max monhlty span for November.
		/// </summary>
		[Column(Name = "max_spans_month_nov", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthNov { get; set; }

		/// <summary>
		///     Max monhlty span for December.
		/// </summary>
		[Column(Name = "max_spans_month_dec", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansMonthDec { get; set; }

		/// <summary>
		/// Max allowed yearly spans for this license
		/// </summary>
		[Column(Name = "max_spans_year", DbType = "BIGINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
		public long? MaxSpansYear { get; set; }


		#endregion

		#region IChangeLogId Implementation

		/// <summary>
		/// This is the int primary key widened to long. It stays zero until the database has
		/// assigned Id on insert, so a change log entry written before the insert would not point
		/// to the row.
		/// </summary>
		public long ChangeLogId => Id;

		#endregion
		#region Implicit interface members

		#region ICreateDate Members

		/// <summary>
		///     Record creation date
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { set; get; }

		/// <summary>
		///     Contains contact id of the agent creating this record
		/// </summary>
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { set; get; }

		#endregion

		#region IChangeDate Members

		/// <summary>
		///     Record identifier date
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { set; get; }

		/// <summary>
		///     Contains contact id of the record change modifying agent
		/// </summary>
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { set; get; }

		#endregion
		#endregion
	}
}
