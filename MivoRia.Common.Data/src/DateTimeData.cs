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
	public class DateTimeData : BaseData
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public DateTimeData()
			: this( DateTime.MinValue )
		{ }
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="value"></param>
		public DateTimeData( DateTime value )
			: base( value, value.GetType() )
		{ }

		/// <summary>
		/// The value for this data
		/// </summary>
		public override object ValueNullable
		{
			get
			{
				// DateTime.MinValue stands for "no value", since a DateTime cannot hold null.
				if ( _value.Equals( DateTime.MinValue ) )
					return null;

				return _value;
			}
		}

		/// <summary>
		/// Clone this object
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			DateTimeData data = new DateTimeData();
			// The clone keeps the ticks but always marks the kind as UTC, whatever the original
			// kind was.
			data.Value = new DateTime( ( (DateTime)_value ).Ticks, DateTimeKind.Utc );
			return data;
		}

		/// <summary>
		/// Read from a binary file
		/// </summary>
		/// <param name="reader"></param>
		public override void ReadBinary( BinaryReader reader )
		{
			DateTime value = DateTime.MinValue;
			BinaryFileUtility.ReadDateTime( reader, ref value );

			_value = value;
		}

		/// <summary>
		/// Read from component
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="index"></param>
		public override void ReadDB( DbDataReader reader, int index )
		{
			_value = reader.GetDateTime( index );
		}

		/// <summary>
		/// Read from component
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="index"></param>
		public override void ReadDBNullable( DbDataReader reader, int index )
		{
			// A database NULL becomes DateTime.MinValue, which ValueNullable later reports as
			// null.
			_value = reader.IsDBNull( index ) ? DateTime.MinValue : reader.GetDateTime( index );
		}

		/// <summary>
		/// Read from text file
		/// </summary>
		/// <param name="text"></param>
		public override void ReadText( string text )
		{
			// Null or empty text gives DateTime.MinValue, which means "no value".
			_value = string.IsNullOrEmpty( text ) ? DateTime.MinValue : DateTimeUtility.ConvertStringToDateTimeUtc( text );
		}

		/// <summary>
		/// Print as a string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return DateTimeUtility.GetString( (DateTime)_value );
		}

		/// <summary>
		/// Write to binary
		/// </summary>
		/// <param name="writer"></param>
		public override void WriteBinary( BinaryWriter writer )
		{
			BinaryFileUtility.WriteDateTime( writer, (DateTime)_value );
		}
	}
}
