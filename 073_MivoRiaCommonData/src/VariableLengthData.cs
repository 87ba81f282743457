/*
 * Abstract base for values that have a maximum length. From MaxLength it derives the smallest
 * VariableLengthBytes width that can count up to that length.
 */
namespace MivoRia.Common.Data
{
	public abstract class VariableLengthData : BaseData
	{
		#region Public Enumerations
		
		public enum VariableLengthBytes
		{
			One,
			Two,
			Four
		}
		
		#endregion Public Enumerations

		#region Public Properties

		public VariableLengthBytes VarLengthBytes
		{
			get { return _varLenBytes; }
		}

		public int MaxLength
		{
			get
			{
				return _maxLength;
			}

			protected set
			{
				_maxLength = value;

				// A MaxLength of zero or less falls through to Four. Otherwise 200 gives One, 300
				// gives Two and 70000 gives Four.
				if (0 < _maxLength)
				{
					if (_maxLength <= byte.MaxValue)
						_varLenBytes = VariableLengthBytes.One;
					else if (_maxLength <= ushort.MaxValue)
						_varLenBytes = VariableLengthBytes.Two;
					else
						_varLenBytes = VariableLengthBytes.Four;
				}
				else
				{
					_varLenBytes = VariableLengthBytes.Four;
				}
			}
		}

		#endregion Public Properties

		#region Protected Constructors

		protected VariableLengthData(int maxLength, object value, System.Type valueType) : base(value, valueType)
		{
			// Assigning through the property rather than to _maxLength keeps _varLenBytes in step
			// with the limit.
			MaxLength = maxLength;
		}

		#endregion Protected Constructors

		#region Protected Fields

		protected int _maxLength;

		#endregion Protected Fields

		#region Protected Members

		protected VariableLengthBytes _varLenBytes = VariableLengthBytes.Four;

		#endregion Protected Members
	}
}
