/*
 * Holds a non-nullable unsigned 16-bit value where zero doubles as "no value". ValueNullable
 * reports 0 as null, and ReadDBNullable and ReadText turn a database null or empty text into 0.
 * Condense clamps results to the ushort range instead of wrapping.
 */
namespace MivoRia.Common.Data
{
	public class UShortData : BaseData
	{
		#region Public Properties

		public override object ValueNullable
		{
			// _value holds a boxed ushort, so it must be compared with a boxed (ushort)0; an int 0
			// would never be equal to it.
			get { return !_value.Equals((ushort)0) ? _value : null; }
		}

		#endregion Public Properties

		#region Construction and Finalization

		public UShortData() : this(0) { }

		public UShortData(ushort value) : base(value, value.GetType()) { }

		#endregion Construction and Finalization

		#region Public Methods

		#endregion Public Methods

		#region CloneablePayload Members

		public override object Clone()
		{
			return new UShortData((ushort)_value);
		}

		#endregion CloneablePayload Members
		
		#region IBytePayload Members

		public override void Condense(object value, bool increment)
		{
			if (value is ushort iv)
			{
				if (increment)
				{
					// The sum is computed as an int, so 65530 + 10 gives 65540, which is clamped
					// to 65535.
					_value = (ushort)System.Math.Min(ushort.MaxValue, (ushort)_value + iv);
				}
				else
				{
					// In the same way, 3 - 5 gives -2 as an int, which is clamped to 0.
					_value = (ushort)System.Math.Max(ushort.MinValue, (ushort)_value - iv);
				}
			}
		}

		public override void ReadBinary(System.IO.BinaryReader reader)
		{
			_value = reader.ReadUInt16();
		}

		public override void ReadDB(System.Data.Common.DbDataReader reader, int index)
		{
			_value = (ushort)reader.GetInt16(index);
		}

		public override void ReadDBNullable(System.Data.Common.DbDataReader reader, int index)
		{
			_value = reader.IsDBNull(index) ? (ushort)0 : (ushort)reader.GetInt16(index);
		}

		public override void ReadText(string text)
		{
			_value = string.IsNullOrEmpty(text) ? (ushort)0 : ushort.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
		}

		public override void WriteBinary(System.IO.BinaryWriter writer)
		{
			writer.Write((ushort)_value);
		}

		#endregion IBytePayload Members
	}
}
