using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Holds a single data value
	/// </summary>
	public class DateTimeNullableData : BaseData
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DateTimeNullableData()
			: this( null )
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value"></param>
		public DateTimeNullableData( DateTime? value )
			: base( value, typeof( DateTime? ) )
		{ }

		/// <summary>
		/// Clone this object
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			return new DateTimeNullableData( (DateTime?)_value );
		}

		/// <summary>
		/// Read from a binary file
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadBinary( BinaryReader reader )
		{
			_value = BinaryFileUtility.ReadNullableDateTime( reader );
		}

		/// <summary>
		/// Read from component
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="index"></param>
		public override void ReadDB( DbDataReader reader, int index )
		{
			// A database NULL makes GetDateTime throw; use ReadDBNullable for columns that allow
			// NULL.
			_value = reader.GetDateTime( index );
		}

		/// <summary>
		/// Read from component
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="index"></param>
		public override void ReadDBNullable( DbDataReader reader, int index )
		{
			// The conditional needs the cast to DateTime? so that both branches have the same
			// type.
			_value = reader.IsDBNull( index ) ? (DateTime?)null : reader.GetDateTime( index );
		}

		/// <summary>
		/// Read from text file
		/// </summary>
		/// <param name="text"></param>
		public override void ReadText( string text )
		{
			// Null or empty text is stored as null, not as DateTime.MinValue.
			_value = string.IsNullOrEmpty( text ) ? (DateTime?)null : DateTimeUtility.ConvertStringToDateTimeUtc( text );
		}

		/// <summary>
		/// Print as a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// A null value prints as a null string, not as an empty one.
			if ( _value == null )
				return null;
			return DateTimeUtility.GetString( (DateTime)_value );
		}

		/// <summary>
		/// Write to binary
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteBinary( BinaryWriter writer )
		{
			BinaryFileUtility.WriteNullable( writer, (DateTime?)_value );
		}
	}
}
