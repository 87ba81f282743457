using System;
using System.Data.Common;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Holds a 64-bit value where zero stands for "no value" (see ValueNullable).
	/// </summary>
	public class LongData : BaseData
	{
		#region Constructors (2)

		public LongData() : this( 0L )
		{
		}

		public LongData( long value ) : base( value, value.GetType() )
		{
		}

		#endregion Constructors

		#region Properties (1)

		public override object ValueNullable
		{
			get
			{
				object v = null;
				// Zero is reported as null, so a true zero and a missing value look the same to
				// callers.
				if( !( ( long )_value ).Equals( 0L ) )
				{
					v = _value;
				}
				return v;
			}
		}

		#endregion Properties

		#region Methods (6)

		public override object Clone()
		{
			return new LongData( ( long )_value );
		}

		/// <summary>
		/// Condense a primitive value provided, into this object.
		/// The object is incremented or decremented by the provided value.
		/// </summary>
		/// <param name="value"></param>
		/// <param name="increment"></param>
		public override void Condense( object value, bool increment )
		{
			// Values that are not a boxed long, such as an int, are silently ignored. The
			// arithmetic is unchecked, so it wraps on overflow.
			if( value is long )
			{
				long v = ( long )value;
				if( increment )
				{
					_value = ( long )_value + v;
				}
				else
				{
					_value = ( long )_value - v;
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
			_value = reader.ReadInt64();
		}

		/// <summary>
		/// Reads from a database (via the DataReader) and sets the value
		/// to this object.
		/// </summary>
		/// <param name="reader">The DbDataReader.</param>
		public override void ReadDB( DbDataReader reader, int index )
		{
			_value = reader.GetInt64( index );
		}

		/// <summary>
		/// Reads from a database (via the DataReader) and sets the nullability (zero equals null)
		/// to this object. If the value read is null, it set it to the initial value.
		/// </summary>
		/// <param name="reader">The DbDataReader.</param>
		public override void ReadDBNullable( DbDataReader reader, int index )
		{
			// A database null is stored as 0, which ValueNullable then reports as null again.
			_value = reader.IsDBNull( index ) ? ( long )0 : reader.GetInt64( index );
		}

		/// <summary>
		/// Reads a simple textual form of the data type into this class.
		/// </summary>
		/// <param name="text">The text input.</param>
		public override void ReadText( string text )
		{
			// Null or empty text gives 0. Other text must be an invariant-culture integer, or
			// Parse throws.
			_value = string.IsNullOrEmpty( text ) ? 0L : long.Parse( text, CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Writes the current object to a supplied BinaryWriter object.
		/// </summary>
		/// <param name="writer">the binary writer to use</param>
		public override void WriteBinary( BinaryWriter writer )
		{
			writer.Write( ( long )_value );
		}

		#endregion Methods
	}
}
