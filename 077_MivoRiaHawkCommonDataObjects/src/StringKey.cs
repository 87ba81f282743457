/*
 * Maps a string_key row and exposes the LanguageString rows that refer to it through an EntitySet.
 * LINQ to SQL fills that set by matching each LanguageString.StringKeyId against this Id.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.Common;
using System.Linq.Expressions;
using System.ComponentModel;

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="string_key")]
	public class StringKey
	{
        /// <summary>
        /// Backing storage for the association: the context loads into it and the setter writes
        /// into it, so it must exist before either runs.
        /// </summary>
        private EntitySet<LanguageString> _languageStringItems;

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id { get; set; }

        [global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_languageStringItems", OtherKey="StringKeyId")]
        public EntitySet<LanguageString> LanguageString
        {
            get { return _languageStringItems; }
            // Assign replaces the contents of the existing set with the given items instead of
            // swapping the field, so the instance the context tracks stays in place.
            set { this._languageStringItems.Assign(value); }
        }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="VARCHAR(255)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        public string Name { get; set; }

        /// <summary>
        /// DefaultValue is only metadata, so a new instance's StatusTypeId is 0 because that is the
        /// default for byte.
        /// </summary>
        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
        [DefaultValue((byte)0)]
        public byte StatusTypeId { get; set; }

        [global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", IsDbGenerated=true, AutoSync=AutoSync.OnInsert, CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
        public DateTime CreateDate { get; set; }

        public StringKey()
        {
            this._languageStringItems = new EntitySet<LanguageString>();
        }
	}
}
