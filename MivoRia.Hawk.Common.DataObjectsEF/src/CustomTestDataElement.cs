/*
 * Maps one row of the custom_test_data_element table onto an Entity Framework entity, with one
 * property per column. ChangeLogId has no Column attribute and is computed from Id, so it reflects
 * whatever key the entity holds. The change and create date and contact columns back
 * IChangeAndCreateDate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("custom_test_data_element")]
    public class CustomTestDataElement : IDataObject, IChangeAndCreateDate
    {
        /// <summary>
        /// This has only a getter, so by Entity Framework convention it is not mapped to a column.
        /// It widens the int key to long, and it reads 0 until the database has assigned an Id.
        /// </summary>
        public long ChangeLogId => Id;

        /// <summary>
        /// Identity generation leaves this value to the database on insert. After saving, Entity
        /// Framework writes the new key back into Id, and ChangeLogId changes with it.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("id")]
        [Key]
        public int Id { get; set; }

        [Column("division_id")]
        public int DivisionId { get; set; }

        [Column("name")]
        public string Name { get; set; }

        [Column("status_type_id")]
        public byte StatusTypeId { get; set; }

        /// <summary>
        /// The type and source ids are non-nullable bytes, so they must lie in 0–255, and an unset
        /// value is stored as 0 rather than null.
        /// </summary>
        [Column("custom_test_data_type_id")]
        public byte CustomTestDataTypeId { get; set; }

        [Column("custom_test_data_source_id")]
        public byte CustomTestDataSourceId { get; set; }

        /// <summary>
        /// Null and 0 are different stored values here, because the column is nullable. This class
        /// does not interpret the individual bits.
        /// </summary>
        [Column("custom_test_data_bit_flags")]
        public int? CustomTestDataBitFlags { get; set; }

        [Column("insight_module_data_type_id")]
        public byte? InsightModuleDataTypeId { get; set; }

        [Column("data_format")]
        public string DataFormat { get; set; }

        [Column("token")]
        public string Token { get; set; }

        [Column("glimpse_flex_site_id")]
        public int? GlimpseFlexSiteId { get; set; }

        [Column("element_object_id")]
        public int? ElementObjectId { get; set; }

        [Column("change_date")]
        public DateTime ChangeDate { get; set; }

        [Column("change_contact_id")]
        public int? ChangeContactId { get; set; }

        [Column("create_date")]
        public DateTime CreateDate { get; set; }

        [Column("create_contact_id")]
        public int? CreateContactId { get; set; }
    }
}
