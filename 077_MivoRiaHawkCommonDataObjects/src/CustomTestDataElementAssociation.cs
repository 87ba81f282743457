/*
 * Maps custom_test_data_element_association rows, each tying one CustomTestDataElement to an
 * object given by ObjectTypeId and ObjectId. The element is available both as the raw key and as
 * an entity resolved through an EntityRef.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
  [Table(Name = "custom_test_data_element_association")]
  public class CustomTestDataElementAssociation
  {
    private EntityRef<CustomTestDataElement> _customTestDataElementRef;

    [Column(Name = "id", DbType = "INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
    public int Id { get; set; }

    [Column(Name = "custom_test_data_element_id", DbType = "INT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public int CustomTestDataElementId { get; set; }

    /// <summary>
    /// With no OtherKey, LINQ to SQL matches CustomTestDataElementId against the primary key of
    /// CustomTestDataElement, loading that entity on first read when deferred loading is on.
    /// </summary>
    [Association(Storage = "_customTestDataElementRef", ThisKey = "CustomTestDataElementId")]
    public CustomTestDataElement CustomTestDataElement
    {
      get { return _customTestDataElementRef.Entity; }
      set { _customTestDataElementRef.Entity = value; }
    }

    [Column(Name = "object_type_id", DbType = "TINYINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public byte ObjectTypeId { get; set; }

    [Column(Name = "object_id", DbType = "BIGINT", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
    public long ObjectId { get; set; }

    /// <summary>
    /// Unlike the other audit dates, the database fills this one and AutoSync reads it back after
    /// insert, so a value set in code is not written.
    /// </summary>
    [Column(Name = "create_date", DbType = "DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert,
      CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
    public DateTime CreateDate { get; set; }

    [Column(Name = "create_contact_id", DbType = "INT", UpdateCheck = UpdateCheck.WhenChanged)]
    public int? CreateContactId { get; set; }

    public CustomTestDataElementAssociation()
    {
      _customTestDataElementRef = default(EntityRef<CustomTestDataElement>);
    }
  }
}
