/*
 * Maps one row of the chart_template table for LINQ to SQL. Column attributes bind each property
 * to a database column, and association attributes link the template to its name string key, that
 * key's language strings and its level defaults through private EntityRef and EntitySet fields.
 * The constructor creates those fields, which the association properties read and assign through.
 * Editable columns use UpdateCheck.WhenChanged, while change and create columns use Never, so they
 * are left out of optimistic concurrency checks.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "chart_template")]
	public class ChartTemplate : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		/// <summary>
		/// Read-only; widens the int Id to long. It is 0 on a new object until the insert syncs Id
		/// back.
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				return Id;
			}
		}

		/// <summary>
		/// IsDbGenerated with AutoSync.OnInsert means the identity value is read back into Id after
		/// SubmitChanges inserts the row.
		/// </summary>
		[Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert )]
		public int Id { get; set; }									//-- 	[id] [INT] IDENTITY(1,1) NOT NULL,

		[Column(Name = "name", DbType = "NVARCHAR(64)", UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }							//--	[name] [NVARCHAR](64) NOT NULL,
		[Column(Name = "name_string_key_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
		public int? NameStringKeyId { get; set; }					//--	[name_string_key_id] INT NULL,

		/// <summary>
		/// With no OtherKey given, NameStringKeyId is matched against the primary key of StringKey.
		/// </summary>
		[Association(Storage="_nameStringKeyRef", ThisKey="NameStringKeyId")]
		public StringKey NameStringKey
		{
			get
			{
				return this._nameStringKeyRef.Entity;
			}
			set
			{
				this._nameStringKeyRef.Entity = value;
			}
		}

		/// <summary>
		/// Joins on NameStringKeyId rather than Id, so a template with a null NameStringKeyId
		/// matches no language strings.
		/// </summary>
		[Association(Storage = "_languageStrings", ThisKey="NameStringKeyId", OtherKey="StringKeyId")]
		public EntitySet<LanguageString> LanguageString
		{
			get
			{
				return this._languageStrings;
			}
			set
			{
				// Assign replaces the contents of the existing tracked set instead of swapping in
				// the caller's set object.
				this._languageStrings.Assign(value);
			}
		}

		/// <summary>
		/// Matches this template's Id to LevelDefault.ChartTemplateId; the setter also assigns into
		/// the existing set.
		/// </summary>
		[Association(Storage = "_levelDefault", ThisKey = "Id", OtherKey="ChartTemplateId" )]
		public EntitySet<LevelDefault> LevelDefault
		{
			get
			{
				return this._levelDefault;
			}
			set
			{
				this._levelDefault.Assign(value);
			}
		}

		[Column(Name = "object_type_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public byte? ObjectTypeId { get; set; }							//--	[object_type_id] [TINYINT] NULL,
		[Column(Name = "object_id", DbType = "BIGINT", UpdateCheck = UpdateCheck.WhenChanged)]
		public long? ObjectId { get; set; }								//--	[object_id] [bigint] NULL,
		[Column(Name = "test_type_display_id", DbType = "TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged )]
		public byte DisplayTestTypeId { get; set; }						//--	[test_type_display_id] [TINYINT] NOT NULL,
		[Column(Name = "chart_test_content_filter_id", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public byte? TestContentFilter { get; set; }						//--	[chart_test_content_filter_id] [TINYINT] NULL,
		[Column(Name = "feature_bit_flags", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged )]
		public int? FeatureBitFlags { get; set; }							//--	[feature_bit_flags] [INT] NULL,
		[Column(Name = "chart_synthetic_metric_type_bit_flags", DbType = "BIGINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged )]
		public long SyntheticMetricTypeBitFlags { get; set; }				//--	[chart_synthetic_metric_type_bit_flags] [BIGINT] NOT NULL,
		[Column(Name = "chart_synthetic_metric_type_bit_flags_2", DbType = "BIGINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged )]
		public long SyntheticMetricTypeBitFlags2 { get; set; }			//--	[chart_synthetic_metric_type_bit_flags_2] [BIGINT] NOT NULL,
		[Column(Name = "chart_synthetic_metric_type_bit_flags_3", DbType = "BIGINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged )]
		public long SyntheticMetricTypeBitFlags3 { get; set; }			//--	[chart_synthetic_metric_type_bit_flags_3] [BIGINT] NOT NULL,
		[Column(Name = "chart_real_metric_type_bit_flags", DbType = "BIGINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged )]
		public long RealMetricTypeBitFlags { get; set; }					//--	[chart_real_metric_type_bit_flags] [BIGINT] NOT NULL,
		/// <summary>
		/// Column allows NULL, so a stored NULL loads as a null DisplayIndex.
		/// </summary>
		[Column(Name = "display_index", DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged )]
		public byte? DisplayIndex { get; set; }								//--	[display_index] [TINYINT] NULL,

		/// <summary>
		/// Not database-generated, so the caller has to set ChangeDate before an insert.
		/// </summary>
		[Column(Name = "change_date", DbType = "DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }							//--	[change_date] [DATETIME2](7) NOT NULL,
		[Column(Name = "change_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }							//--	[change_contact_id] [INT] NULL,
		/// <summary>
		/// As a generated column it is left out of the insert, and the database value is copied
		/// back afterwards, so a value set in code before insert is not stored.
		/// </summary>
		[Column(Name = "create_date", DbType = "DATETIME", CanBeNull = false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }							//--	[create_date] [DATETIME2](7) NOT NULL
		[Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId { get; set; }							//--	[create_contact_id] [INT] NULL,

		#region Class members

		private EntityRef<StringKey> _nameStringKeyRef;
		private EntitySet<LanguageString> _languageStrings;
		private EntitySet<LevelDefault> _levelDefault;
		#endregion

		/// <summary>
		/// Declared explicitly for DataContractSerializer
		/// </summary>
		public ChartTemplate()
		{
			// An empty reference, so NameStringKey returns null until it is assigned or loaded.
			this._nameStringKeyRef = default(EntityRef<StringKey>);
			// Created here so the LanguageString getter never returns null and its setter's Assign
			// has a set to fill.
			this._languageStrings = new EntitySet<LanguageString>();
			// Same reason as above, for the LevelDefault association.
			this._levelDefault = new EntitySet<LevelDefault>();
		}
	}
}
