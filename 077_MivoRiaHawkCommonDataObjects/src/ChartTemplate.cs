/*
 * Maps a chart_template row for LINQ to SQL together with three associations that the DataContext
 * resolves through key columns: the name string key, the language strings sharing that key, and
 * the level defaults that point back at this template. The remaining columns hold display settings
 * and several flag columns; Id and CreateDate come from the database on insert, and ChangeLogId
 * reuses Id.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "chart_template")]
	public class ChartTemplate : IDataObject, IChangeAndCreateDate
	{
		#region IDataObject Members

		public long ChangeLogId => Id;

		#endregion

		[Column(Name = "id", DbType="INT", IsPrimaryKey = true, IsDbGenerated = true
			, AutoSync = AutoSync.OnInsert)]
		public int Id { get; set; }

		[Column(Name = "name", DbType="NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public string Name { get; set; }

		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }

		/// <summary>
		/// Backing store for the association; OtherKey is omitted, so NameStringKeyId is matched
		/// against the primary key of StringKey, and reading Entity may trigger a deferred load
		/// when the object is attached to a DataContext.
		/// </summary>
		private EntityRef<StringKey> _nameStringKeyRef;
		/// <summary>
		/// Association
		/// </summary>
		[Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
		public StringKey NameStringKey
		{
			get { return this._nameStringKeyRef.Entity; }
			set { this._nameStringKeyRef.Entity = value; }
		}


		/// <summary>
		/// Joins NameStringKeyId to LanguageString.StringKeyId, so every language string sharing
		/// this template's name key appears here; with a null NameStringKeyId the set stays empty.
		/// </summary>
		private EntitySet<LanguageString> _languageStrings = new EntitySet<LanguageString>();
		/// <summary>
		/// Association
		/// </summary>
		[Association(Storage = "_languageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
		public EntitySet<LanguageString> LanguageString
		{
			get { return this._languageStrings; }
			// Assign replaces the contents of the existing EntitySet instead of swapping out the
			// instance that LINQ to SQL tracks.
			set { this._languageStrings.Assign(value); }
		}


		/// <summary>
		/// Holds the LevelDefault rows whose ChartTemplateId equals this template's Id.
		/// </summary>
		private EntitySet<LevelDefault> _levelDefault = new EntitySet<LevelDefault>();
		/// <summary>
		/// Association
		/// </summary>
		[Association(Storage = "_levelDefault", ThisKey = "Id", OtherKey = "ChartTemplateId")]
		public EntitySet<LevelDefault> LevelDefault
		{
			get { return this._levelDefault; }
			set { this._levelDefault.Assign(value); }
		}

		[Column(Name = "object_type_id", DbType="TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public byte? ObjectTypeId { get; set; }

		[Column(Name = "object_id", DbType="BIGINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public long? ObjectId { get; set; }

		[Column(Name = "test_type_display_id", DbType="TINYINT", UpdateCheck = UpdateCheck.WhenChanged,
			CanBeNull=false)]
		public byte DisplayTestTypeId { get; set; }

		[Column(Name = "chart_test_content_filter_id", DbType="TINYINT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public byte? TestContentFilter { get; set; }

		[Column(Name = "feature_bit_flags", DbType="INT", UpdateCheck = UpdateCheck.WhenChanged, CanBeNull = true)]
		public int? FeatureBitFlags { get; set; }

		/// <summary>
		/// These four flag fields map to non-null BIGINT columns, so each holds 64 bits and starts
		/// at 0 on a new object.
		/// </summary>
		[Column(Name = "chart_synthetic_metric_type_bit_flags", DbType="BIGINT", UpdateCheck = UpdateCheck.WhenChanged
			,CanBeNull=false)]
		public long SyntheticMetricTypeBitFlags { get; set; }

		[Column(Name = "chart_synthetic_metric_type_bit_flags_2", DbType="BIGINT", UpdateCheck = UpdateCheck.WhenChanged
			, CanBeNull=false)]
		public long SyntheticMetricTypeBitFlags2 { get; set; }

		[Column(Name = "chart_synthetic_metric_type_bit_flags_3", DbType="BIGINT", UpdateCheck = UpdateCheck.WhenChanged
			, CanBeNull=false)]
		public long SyntheticMetricTypeBitFlags3 { get; set; }

		[Column(Name = "chart_real_metric_type_bit_flags", DbType="BIGINT", UpdateCheck = UpdateCheck.WhenChanged
			, CanBeNull=false)]
		public long RealMetricTypeBitFlags { get; set; }

		/// <summary>
		/// Nullable, so a template may have no display index at all.
		/// </summary>
		[Column(Name = "display_index", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? DisplayIndex { get; set; }

		// IChangeAndCreateDate implementation

		[Column(Name = "change_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never,
			CanBeNull = false)]
		public DateTime ChangeDate { get; set; }

		[Column(Name="change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		[Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true
			, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never
			, CanBeNull = false)]
		public DateTime CreateDate { get; set; }

		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
	}
}
