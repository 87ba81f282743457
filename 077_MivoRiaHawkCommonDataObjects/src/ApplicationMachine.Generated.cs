/*
 * Maps a row of application_machine for LINQ to SQL. Each row pairs an application type id with a
 * machine id, plus a status, an optional single-character drive letter, optional partition bit
 * flags and audit columns. The database assigns the key and the creation date; the change date and
 * contact ids are written from the object. It implements IChangeAndCreateDate and ICreateDate but
 * not IDataObject, so it has no ChangeLogId.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="application_machine")]
    public class ApplicationMachine : IChangeAndCreateDate, ICreateDate
    {
        private int _Id;

        private short _ApplicationTypeId;

        private int _MachineId;

        private byte _StatusTypeId;

        private System.Nullable<char> _RootDirectoryDriveLetter;

        private System.Nullable<short> _PartitionTypeBitFlags;

        private System.DateTime _ChangeDate;

        private System.Nullable<int> _ChangeContactId;

        private System.DateTime _CreateDate;

        private System.Nullable<int> _CreateContactId;

        /// <summary>
        /// Database-assigned key: left out of the INSERT and read back by AutoSync.OnInsert, so it
        /// is 0 until the row is submitted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", Storage="_Id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this._Id = value;
                }
            }
        }

        /// <summary>
        /// A short for SMALLINT, so up to 32767, wider than the byte-sized type ids in the other
        /// tables.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="application_type_id", Storage="_ApplicationTypeId", DbType="SMALLINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public short ApplicationTypeId
        {
            get
            {
                return this._ApplicationTypeId;
            }
            set
            {
                if ((this._ApplicationTypeId != value))
                {
                    this._ApplicationTypeId = value;
                }
            }
        }

        /// <summary>
        /// A required INT; a new object stores 0 unless it is set.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="machine_id", Storage="_MachineId", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public int MachineId
        {
            get
            {
                return this._MachineId;
            }
            set
            {
                if ((this._MachineId != value))
                {
                    this._MachineId = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", Storage="_StatusTypeId", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte StatusTypeId
        {
            get
            {
                return this._StatusTypeId;
            }
            set
            {
                if ((this._StatusTypeId != value))
                {
                    this._StatusTypeId = value;
                }
            }
        }

        /// <summary>
        /// A nullable char mapped to CHAR(1), holding one character or null; no check here limits
        /// it to letters, so '1' is accepted.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="root_directory_drive_letter", Storage="_RootDirectoryDriveLetter", DbType="CHAR(1)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<char> RootDirectoryDriveLetter
        {
            get
            {
                return this._RootDirectoryDriveLetter;
            }
            set
            {
                // Lifted char comparison is case-sensitive: 'C' to 'c' counts as a change, while
                // null to null does not.
                if ((this._RootDirectoryDriveLetter != value))
                {
                    this._RootDirectoryDriveLetter = value;
                }
            }
        }

        /// <summary>
        /// Nullable 16-bit flags; null means no value, distinct from 0 with every bit clear.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="partition_type_bit_flags", Storage="_PartitionTypeBitFlags", DbType="SMALLINT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<short> PartitionTypeBitFlags
        {
            get
            {
                return this._PartitionTypeBitFlags;
            }
            set
            {
                if ((this._PartitionTypeBitFlags != value))
                {
                    this._PartitionTypeBitFlags = value;
                }
            }
        }

        /// <summary>
        /// Required and not generated, so the caller must set it; the default DateTime, year 1, is
        /// below the 1753 start of SQL Server DATETIME.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", Storage="_ChangeDate", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public System.DateTime ChangeDate
        {
            get
            {
                return this._ChangeDate;
            }
            set
            {
                if ((this._ChangeDate != value))
                {
                    this._ChangeDate = value;
                }
            }
        }

        /// <summary>
        /// UpdateCheck.Never on both contact ids keeps them out of the concurrency check even when
        /// changed, unlike the status and type columns above.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", Storage="_ChangeContactId", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public System.Nullable<int> ChangeContactId
        {
            get
            {
                return this._ChangeContactId;
            }
            set
            {
                if ((this._ChangeContactId != value))
                {
                    this._ChangeContactId = value;
                }
            }
        }

        /// <summary>
        /// Filled by the database on insert and read back by AutoSync.OnInsert, so a value set on
        /// the object beforehand is replaced.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", Storage="_CreateDate", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public System.DateTime CreateDate
        {
            get
            {
                return this._CreateDate;
            }
            set
            {
                if ((this._CreateDate != value))
                {
                    this._CreateDate = value;
                }
            }
        }

        /// <summary>
        /// Written only from the object; it stays null unless the caller sets it.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", Storage="_CreateContactId", DbType="INT", UpdateCheck=UpdateCheck.Never)]
        public System.Nullable<int> CreateContactId
        {
            get
            {
                return this._CreateContactId;
            }
            set
            {
                if ((this._CreateContactId != value))
                {
                    this._CreateContactId = value;
                }
            }
        }
    }
}
