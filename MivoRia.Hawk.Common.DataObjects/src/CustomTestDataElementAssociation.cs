/*
 * Maps a custom_test_data_element_association row that ties a CustomTestDataElement, by its id, to
 * an object given by a type id and an object id. The CustomTestDataElement property reaches the
 * element through an EntityRef field, which LINQ to SQL fills by matching the
 * CustomTestDataElementId key.
 */
using System;
using MivoRia.Hawk.Common.Interfaces;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "custom_test_data_element_association")]
    public class CustomTestDataElementAssociation
    {
        /// <summary>
        /// Backing storage named by the Association attribute; LINQ to SQL writes to it directly,
        /// and reading Entity can load the element from the DataContext on first use.
        /// </summary>
        private EntityRef<CustomTestDataElement> _customTestDataElementRef;

        [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        [Column(Name = "custom_test_data_element_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public int CustomTestDataElementId { get; set; }

        /// <summary>
        /// ThisKey names the foreign key on this class, and with no OtherKey given it is matched to
        /// the element's primary key Id.
        /// </summary>
        [Association(Storage = "_customTestDataElementRef", ThisKey = "CustomTestDataElementId")]
        public CustomTestDataElement CustomTestDataElement
        {
            get { return this._customTestDataElementRef.Entity; }
            set { this._customTestDataElementRef.Entity = value; }
        }

        [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte ObjectTypeId { get; set; }

        [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public long ObjectId { get; set; }

        [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
        public int? CreateContactId { get; set; }
    }
}
