/*
 * Maps rows of test_folder_type through LINQ to SQL; both columns take part in
 * optimistic-concurrency checks only when they have changed.
 */
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "test_folder_type")]
    public class TestFolderType : IDataObject
    {
        #region IChangeLogId Members

        public long ChangeLogId
        {
            // Widens the byte key to long, so a row with id 7 reports change-log id 7.
            get { return Id; }
        }

        #endregion

        [Column(Name = "id", IsPrimaryKey = true, DbType = "TINYINT", UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id { get; set; }

        [Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name { get; set; }        
    }
}
