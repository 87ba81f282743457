/*
 * Holds a nullable unsigned 16-bit value; unlike UShortData, it keeps a database null or empty
 * text as null rather than 0. Condense treats null as 0 and clamps results to the ushort range.
 * Binary reads and writes go through the nullable helpers of BinaryFileUtility, with
 * ReadNullableUShort on the read side paired with WriteNullable.
 */
namespace MivoRia.Common.Data
{
	public class UShortNullableData : BaseData
	{
		#region Public Properties



		#endregion Public Properties

		#region Construction and Finalization

		public UShortNullableData() : this(null) { }

		public UShortNullableData(ushort? value) : base(value, typeof(ushort?)) { }

		#endregion Construction and Finalization

		#region Public Methods



		#endregion Public Methods

		#region CloneablePayload Members

		public override object Clone()
		{
			return new UShortNullableData((ushort?)_value);
		}

		#endregion CloneablePayload Members
		
		#region IBytePayload Members

		public override void Condense(object value, bool increment)
		{
			// Any argument other than a boxed ushort is ignored, so passing a boxed int does
			// nothing.
			if (value is ushort iv)
			{
				if (increment)
				{
					// Clamped like UShortData, e.g. 65530 + 10 gives 65535; a null value counts
					// as 0.
					_value = (ushort)System.Math.Min(ushort.MaxValue, ((ushort?)_value ?? 0) + iv);
				}
				else
				{
					// Subtraction clamps at zero, so null - 5 gives 0 rather than wrapping to
					// 65531.
					_value = (ushort)System.Math.Max(ushort.MinValue, ((ushort?)_value ?? 0) - iv);
				}
			}
		}

		public override void ReadBinary(System.IO.BinaryReader reader)
		{
			_value = Core.IO.BinaryFileUtility.ReadNullableUShort(reader);
		}

		public override void ReadDB(System.Data.Common.DbDataReader reader, int index)
		{
			_value = (ushort)reader.GetInt16(index);
		}

		public override void ReadDBNullable(System.Data.Common.DbDataReader reader, int index)
		{
			_value = reader.IsDBNull(index) ? null : (ushort?)reader.GetInt16(index);
		}

		public override void ReadText(string text)
		{
			// Non-empty text that is not a number within the ushort range makes ushort.Parse
			// throw.
			_value = string.IsNullOrEmpty(text) ? null : (ushort?)ushort.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override void WriteBinary(System.IO.BinaryWriter writer)
		{
			Core.IO.BinaryFileUtility.WriteNullable(writer, (ushort?)_value);
		}

		#endregion IBytePayload Members
	}
}
