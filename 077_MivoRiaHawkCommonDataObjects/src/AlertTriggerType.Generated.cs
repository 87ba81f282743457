/*
 * Maps one row of the alert_trigger_type table onto an object for LINQ to SQL. TableAttribute
 * names the table, and each ColumnAttribute binds a property to a column, with Storage naming the
 * private field that LINQ to SQL fills directly when it loads a row, bypassing the setters. The
 * class holds state only and raises no change events, so a DataContext detects edits by comparing
 * against the values it first read. The caller supplies the key, and the database supplies the
 * creation date.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using System;
    using System.Data.Linq;
    using System.Data.Linq.Mapping;
    
    
    [global::System.Data.Linq.Mapping.TableAttribute(Name="alert_trigger_type")]
    public class AlertTriggerType
    {
        
        private byte _Id;

        private string _Name;

        private System.Nullable<int> _NameStringKeyId;

        private string _Description;

        private System.Nullable<int> _DescriptionStringKeyId;

        private System.DateTime _CreateDate;

        /// <summary>
        /// Primary key without IsDbGenerated, so the caller must assign it before an insert; as a
        /// byte it stays within TINYINT's range of 0 to 255.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", Storage="_Id", DbType="TINYINT", IsPrimaryKey=true, UpdateCheck=UpdateCheck.WhenChanged)]
        public byte Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                // Skips only the redundant write of an equal value; no event is raised in either
                // case, so this guard has no effect on change tracking.
                if ((this._Id != value))
                {
                    this._Id = value;
                }
            }
        }

        /// <summary>
        /// Declared non-null and at most 64 non-Unicode characters; the setter checks neither rule.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", Storage="_Name", DbType="VARCHAR(64)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                if ((this._Name != value))
                {
                    this._Name = value;
                }
            }
        }

        /// <summary>
        /// A nullable int, so the lifted != treats null to null as unchanged and null to 5 as a
        /// change.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name_string_key_id", Storage="_NameStringKeyId", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> NameStringKeyId
        {
            get
            {
                return this._NameStringKeyId;
            }
            set
            {
                if ((this._NameStringKeyId != value))
                {
                    this._NameStringKeyId = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description", Storage="_Description", DbType="VARCHAR(512)", UpdateCheck=UpdateCheck.WhenChanged)]
        public string Description
        {
            get
            {
                return this._Description;
            }
            set
            {
                if ((this._Description != value))
                {
                    this._Description = value;
                }
            }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="description_string_key_id", Storage="_DescriptionStringKeyId", DbType="INT", UpdateCheck=UpdateCheck.WhenChanged)]
        public System.Nullable<int> DescriptionStringKeyId
        {
            get
            {
                return this._DescriptionStringKeyId;
            }
            set
            {
                if ((this._DescriptionStringKeyId != value))
                {
                    this._DescriptionStringKeyId = value;
                }
            }
        }

        /// <summary>
        /// IsDbGenerated keeps this column out of the INSERT, and AutoSync.OnInsert reads the
        /// stored value back afterwards, so any date set beforehand is replaced; UpdateCheck.Never
        /// keeps it out of the update concurrency check.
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
	}
}
