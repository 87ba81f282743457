/*
 * Maps a row of the network_speed lookup table for LINQ to SQL; its NameStringKeyId column links
 * both to one StringKey row and to the LanguageString rows that share that key.
 */
#region Using Directives

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name="network_speed")]
    public class NetworkSpeed
    {

        private EntityRef<StringKey> _nameStringKeyRef;
        private EntitySet<LanguageString> _nameLanguageStrings;

        public NetworkSpeed()
        {
            _nameStringKeyRef = default(EntityRef<StringKey>);
            _nameLanguageStrings = new EntitySet<LanguageString>();
        }

        /// <summary>
        /// Caller-assigned TINYINT key, so values run from 0 to 255 and must be set before insert.
        /// </summary>
        [Column(Name="id", DbType="TINYINT", IsPrimaryKey=true, CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
        public byte Id
        {
            get;
            set;
        }

        [Column(Name="name", DbType="VARCHAR(255)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
        public string Name
        {
            get;
            set;
        }

        [Column(Name="name_string_key_id", DbType="INT", CanBeNull=true, UpdateCheck = UpdateCheck.WhenChanged)]
        public int? NameStringKeyId
        {
            get;
            set;
        }

        [Association(Storage = "_nameStringKeyRef", ThisKey = "NameStringKeyId")]
        public StringKey NameStringKey
        {
            get => _nameStringKeyRef.Entity;
            set => _nameStringKeyRef.Entity = value;
        }

        /// <summary>
        /// Both keys are given, so the set holds LanguageString rows whose StringKeyId equals this
        /// NameStringKeyId, not rows keyed on Id; Assign refills the existing set.
        /// </summary>
        [Association(Storage = "_nameLanguageStrings", ThisKey = "NameStringKeyId", OtherKey = "StringKeyId")]
        public EntitySet<LanguageString> NameLanguageString
        {
            get => _nameLanguageStrings;
            set => _nameLanguageStrings.Assign(value);
        }

        /// <summary>
        /// Not database-generated, so a caller must set it, since SQL Server DATETIME cannot store
        /// default(DateTime) in year 1.
        /// </summary>
        [Column(Name="create_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
        public DateTime CreateDate
        {
            get;
            set;
        }


    }


}
