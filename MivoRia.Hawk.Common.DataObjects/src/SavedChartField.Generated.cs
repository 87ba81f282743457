/*
 * Maps one row of saved_chart_field, which holds one typed field of a saved chart as a string
 * value and an optional integer modifier. The database generates Id and CreateDate on insert, and
 * AutoSync reads them back into the object. Callers supply ChangeDate and the contact ids.
 * ChangeLogId returns the key for change logging.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "saved_chart_field")]
    public class SavedChartField : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        /// <summary>
        /// Returns the long Id directly, without conversion. It is 0 before the row is inserted.
        /// </summary>
        public long ChangeLogId
        {
            get
			{
				return Id;
			}
        }

        [Column(Name = "id", DbType = ("BIGINT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public long Id { get; set; }
        /// <summary>
        /// Non-null BIGINT that points at the owning saved chart. No association property is
        /// declared, so the chart is not loaded through this object.
        /// </summary>
        [Column(Name = "saved_chart_id", DbType = ("BIGINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long SavedChartId { get; set; }
        /// <summary>
        /// A single byte, 0 to 255, telling which kind of field this row carries.
        /// </summary>
        [Column(Name = "field_type_id", DbType = ("TINYINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte FieldTypeId { get; set; }
        /// <summary>
        /// Optional and at most 255 characters, so a null string is stored as NULL.
        /// </summary>
        [Column(Name = "value_string", DbType = ("NVARCHAR(255)"), UpdateCheck = UpdateCheck.WhenChanged)]
        public string ValueString { get; set; }
        /// <summary>
        /// Nullable in both the column and the property. A row without a modifier reads back as
        /// null, not 0.
        /// </summary>
        [Column(Name = "value_modifier", DbType = ("INT"), CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? ValueModifier { get; set; }
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = ("DATETIME"), IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
