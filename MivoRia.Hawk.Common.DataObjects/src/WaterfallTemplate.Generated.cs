/*
 * Maps one row of waterfall_template, which holds display and template flag values optionally
 * bound to an object by type and id. One property name differs from its column name, so LINQ
 * queries use the property name while the SQL uses the column name. The database assigns Id and
 * CreateDate on insert. ChangeLogId returns the key for change logging.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;

    [Table(Name = "waterfall_template")]
    public class WaterfallTemplate : IDataObject, IChangeAndCreateDate, ICreateDate
    {
        public long ChangeLogId
        {
            // Widens the int key to long, so Id 3 gives 3.
            get 
			{
				return Id;
			}
        }
        
        [Column(Name = "id", DbType = ("INT"), IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }
        /// <summary>
        /// Nullable, like ObjectId below. A template with neither value is not tied to any object.
        /// </summary>
        [Column(Name = "object_type_id", DbType = ("TINYINT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public byte? ObjectTypeId { get; set; }
        [Column(Name = "object_id", DbType = ("BIGINT"), UpdateCheck = UpdateCheck.WhenChanged)]
        public long? ObjectId { get; set; }
        /// <summary>
        /// Property DisplayFieldBitFlags maps to column waterfall_display_fields_bit_flags. The
        /// column is a non-null BIGINT, which allows up to 64 flags.
        /// </summary>
        [Column(Name = "waterfall_display_fields_bit_flags", DbType = ("BIGINT"), CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long DisplayFieldBitFlags { get; set; }
        /// <summary>
        /// Nullable INT column, so a template without flags reads back as null rather than 0.
        /// </summary>
        [Column(Name = "waterfall_template_flags", DbType = ("INT"), CanBeNull = true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? TemplateFlags { get; set; }
        [Column(Name = "change_date", DbType = ("DATETIME"), CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime ChangeDate { get; set; }
        [Column(Name = "change_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? ChangeContactId { get; set; }
        [Column(Name = "create_date", DbType = ("DATETIME"), CanBeNull = false, IsDbGenerated = true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }
        [Column(Name = "create_contact_id", DbType = ("INT"), UpdateCheck = UpdateCheck.Never)]
        public int? CreateContactId { get; set; }
    }
}
