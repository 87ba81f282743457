using System.Data.Common;
using System.Globalization;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Holds a long that may be truly null, unlike LongData, which uses zero for null.
	/// </summary>
	public class LongNullableData : BaseData
	{
		#region Constructors (2)

		public LongNullableData() : this( null )
		{
		}

		public LongNullableData( long? value ) : base( value, typeof( long? ) )
		{
		}

		#endregion Constructors

		#region Methods (6)

		public override object Clone()
		{
			return new LongNullableData( ( long? )_value );
		}

		/// <summary>
		/// Condense a primitive value provided, into this object.
		/// The object is incremented or decremented by the provided value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="increment"></param>
		public override void Condense( object value, bool increment )
		{
			if( value is long )
			{
				long v = ( long )value;
				if( increment )
				{
					// A null value counts as 0.
					_value = ((long?)_value ?? 0) + v;
				}
				else
				{
					_value = ((long?)_value ?? 0) - v;
				}
			}
		}

		/// <summary>
		/// Reads an object from a supplied BinaryReader and assigns the value
		/// to this class. This method overwrites the value with the new
		/// assignment.
		/// </summary>
		/// <param name="reader">the binary reader to use for parsing</param>
		public override void ReadBinary( BinaryReader reader )
		{
			_value = BinaryFileUtility.ReadNullableLong( reader );
		}

		/// <summary>
		/// Reads from a database (via the DataReader) and sets the value
		/// to this object.
		/// </summary>
		/// <param name="reader">The DbDataReader.</param>
		public override void ReadDB( DbDataReader reader, int index )
		{
			// This call does not check for a database null; ReadDBNullable is the form that maps
			// nulls.
			_value = reader.GetInt64( index );
		}

		/// <summary>
		/// Reads from a database (via the DataReader) and sets the nullability (zero equals null)
		/// to this object. If the value read is null, it set it to the initial value.
		/// </summary>
		/// <param name="reader">The DbDataReader.</param>
		public override void ReadDBNullable( DbDataReader reader, int index )
		{
			_value = reader.IsDBNull( index ) ? null : ( long? )reader.GetInt64( index );
		}

		/// <summary>
		/// Reads a simple textual form of the data type into this class.
		/// </summary>
		/// <param name="text">The text input.</param>
		public override void ReadText( string text )
		{
			// Null or empty text stays null, not 0, so the text form and the binary form agree on
			// missing values.
			_value = string.IsNullOrEmpty( text ) ? null : ( long? )long.Parse( text, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Writes the current object to a supplied BinaryWriter object.
		/// </summary>
		/// <param name="writer">the binary writer to use</param>
		public override void WriteBinary( BinaryWriter writer )
		{
			BinaryFileUtility.WriteNullable( writer, ( long? )_value );
		}

		#endregion Methods
	}
}
