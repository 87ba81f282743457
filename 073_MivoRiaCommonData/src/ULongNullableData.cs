/*
 * Holds a nullable unsigned 64-bit value in the inherited _value field and moves it between binary
 * streams, database readers and invariant-culture text. Condense adds a ulong to the held value or
 * subtracts one from it. WriteBinary and ReadBinary use the matching nullable helpers of
 * BinaryFileUtility.
 */
namespace MivoRia.Common.Data
{
	public class ULongNullableData : BaseData
	{
		#region Public Properties



		#endregion Public Properties

		#region Construction and Finalization

		public ULongNullableData() : this(null) { }

		public ULongNullableData(ulong? value) : base(value, typeof(ulong?)) { }

		#endregion Construction and Finalization

		#region Public Methods



		#endregion Public Methods

		#region CloneablePayload Members

		public override object Clone()
		{
			return new ULongNullableData((ulong?)_value);
		}

		#endregion CloneablePayload Members
		
		#region IBytePayload Members

		public override void Condense(object value, bool increment)
		{
			// Only a boxed ulong is applied; any other argument, including null, leaves the value
			// unchanged.
			if (value is ulong iv)
			{
				if (increment)
				{
					// Unchecked ulong arithmetic wraps on overflow or below zero; a null value
					// counts as 0.
					_value = ((ulong?)_value ?? 0UL) + (ulong)iv;
				}
				else
				{
					_value = ((ulong?)_value ?? 0UL) - (ulong)iv;
				}
			}
		}

		public override void ReadBinary(System.IO.BinaryReader reader)
		{
			_value = Core.IO.BinaryFileUtility.ReadNullableULong(reader);
		}

		public override void ReadDB(System.Data.Common.DbDataReader reader, int index)
		{
			_value = (ulong)reader.GetInt64(index);
		}

		public override void ReadDBNullable(System.Data.Common.DbDataReader reader, int index)
		{
			// A database null becomes null here, while ReadDB calls GetInt64 without checking for
			// it.
			_value = reader.IsDBNull(index) ? null : (ulong?)reader.GetInt64(index);
		}

		public override void ReadText(string text)
		{
			// Empty or null text gives null rather than zero.
			_value = string.IsNullOrEmpty(text) ? null : (ulong?)ulong.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override void WriteBinary(System.IO.BinaryWriter writer)
		{
			Core.IO.BinaryFileUtility.WriteNullable(writer, (ulong?)_value);
		}

		#endregion IBytePayload Members
	}
}
