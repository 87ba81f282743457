/*
 * Maps the level_default table. A row names an optional object type and id, a required chart
 * template id and optional test type display and content filter ids. ChartTemplateId is linked
 * through an EntityRef to a ChartTemplate. Id and CreateDate come from the database on insert.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table( Name = "level_default" )]
	public class LevelDefault : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		public long ChangeLogId { get { return Id; } }
		[Column( Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public int Id { get; set; }

		[Column( Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public byte? ObjectTypeId { get; set; }

		[Column( Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public long? ObjectId { get; set; }

		[Column( Name = "chart_template_id ", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int ChartTemplateId { get; set; }

		/// <summary>
		/// The association gives no OtherKey, so ChartTemplateId is matched against ChartTemplate's
		/// primary key.
		/// </summary>
		EntityRef<ChartTemplate> _chartTemplateRef;
		[Association( Storage = "_chartTemplateRef", ThisKey = "ChartTemplateId" )]
		public ChartTemplate ChartTemplate
		{
			get
			{
				return this._chartTemplateRef.Entity;
			}
			set
			{
				this._chartTemplateRef.Entity = value;
			}
		}
		/// <summary>
		/// The property and column names differ: DisplayTestTypeId reads test_type_display_id, and
		/// TestContentFilter below holds the chart_test_content_filter_id value, not a filter
		/// object.
		/// </summary>
		[Column( Name = "test_type_display_id", DbType = "TINYINT", CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte? DisplayTestTypeId { get; set; }

		[Column( Name = "chart_test_content_filter_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public byte? TestContentFilter { get; set; }

		/// <summary>
		/// ChangeDate and both contact ids are set by the caller and excluded from the update
		/// concurrency check.
		/// </summary>
		[Column( Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never )]
		public DateTime ChangeDate { get; set; }

		[Column( Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public int? ChangeContactId { get; set; }

		/// <summary>
		/// Generated by the database on insert and synced back through AutoSync.OnInsert.
		/// </summary>
		[Column( Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never )]
		public DateTime CreateDate { get; set; }

		[Column( Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never )]
		public int? CreateContactId { get; set; }
	}
}
