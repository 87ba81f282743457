using System;
using System.Reflection;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Common.Data
{
	/// <summary>
	/// Stores operands for the logic node to aid in comparison logic.
	/// </summary>
	[Serializable()]
	public class LogicNodeOperand : ICloneable, IComparable< LogicNodeOperand >, IEquatable< LogicNodeOperand >
	{
		#region Constructors (3)

		/// <summary>
		/// Construct an empty LogicNodeOperand.
		/// </summary>
		public LogicNodeOperand()
		{
		}

		/// <summary>
		/// Copy constructor. Clone an existing LogicNodeOperand.
		/// </summary>
		/// <param name="copyFrom">The LogicNodeOperand to clone.</param>
		public LogicNodeOperand( LogicNodeOperand copyFrom )
		{
			// The copy is shallow. The associated object and the value are shared with the source,
			// so changing either one through the copy is seen by the original too.
			_associatedObject = copyFrom._associatedObject;
			_operand = copyFrom._operand;
			_value = copyFrom._value;
			_variableName = copyFrom._variableName;
		}

		/// <summary>
		/// Construct a LogicNodeOperand with a specific fixed value.
		/// </summary>
		/// <param name="fixedValue">The fixed value.</param>
		public LogicNodeOperand( object fixedValue ) : this( fixedValue, OperandType.Fixed )
		{
		}

		/// <summary>
		/// Construct a LogicNodeOperand with a specific fiven value and a given operand type.
		/// </summary>
		/// <param name="fixedValueOrVariableName">The fixed value or the name of the variable.</param>
		/// <param name="operand">The fixed type of operand is this is a fixed value, or OperandType.Variable for variables.</param>
		public LogicNodeOperand( object fixedValueOrVariableName, OperandType operand )
		{
			// Any operand type other than Fixed is stored as a variable. The value is turned into
			// a name with ToString, so a null value throws here.
			if( OperandType.Fixed == operand )
			{
				_value = fixedValueOrVariableName;
			}
			else
			{
				VariableName = fixedValueOrVariableName.ToString();
				_operand = OperandType.Variable;
			}
		}

		#endregion Constructors

		#region Enums (1)

		public enum OperandType
		{
			Fixed,
			Variable
		}

		#endregion Enums

		#region Constants (1)

		/// <summary>
		/// The binding flags used to retrieve properties from an object using Reflection.
		/// </summary>
		private const BindingFlags PropertyBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.GetProperty;

		#endregion Constants

		#region Fields (4)

		private object _associatedObject;
		private object _value;
		private OperandType _operand;
		private string _variableName;

		#endregion Fields

		#region Properties (4)

		public object AssociatedObject
		{
			get { return _associatedObject; }
			set { _associatedObject = value; }
		}

		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Get or set the variable name. It also sets the operand to Operant.Variable.
		/// </summary>
		public string VariableName
		{
			get { return _variableName; }
			set
			{
				_variableName = value;
				if( null != _variableName )
				{
					_operand = OperandType.Variable;
				}
			}
		}

		public OperandType Operand
		{
			get { return _operand; }
			set { _operand = value; }
		}

		#endregion Properties

		#region Methods (14)

		#region ICloneable Members

		/// <summary>
		/// Clone the contents of this LogicNodeOperand into a new one.
		/// </summary>
		/// <returns>The new LogicNodeOperand.</returns>
		public object Clone()
		{
			return new LogicNodeOperand( this );
		}

		#endregion ICloneable Members

		#region IComparable< LogicNodeOperand > Members

		/// <summary>
		/// IComparable compare the values between for <<, >>, and !=. This method should
		/// be called after the variable names (if any) have been resolved.
		/// </summary>
		/// <param name="other">The other LogicNodeOperand to compare to.</param>
		/// <returns>A negative value if less, 0 if equal and a positive value if greater.</returns>
		public int CompareTo( LogicNodeOperand other )
		{
			// Ordering rule: a null value sorts below any non-null value. Two nulls compare equal.
			int cmp = 0;
			IComparable myself = _value as IComparable;
			IComparable input2 = other._value as IComparable;

			if( null != myself )
			{
				if( null != input2 )
				{
					if( myself.GetType().Equals( input2.GetType() ) )
					{
						cmp = myself.CompareTo( input2 );
					}
					else
					{
						// Comparing a DateTime with some other type replaces other's value with
						// the parsed UTC date, so this call changes the argument. If parsing
						// fails, this operand counts as greater.
						if( myself is DateTime )
						{
							try
							{
								other._value = DateTimeUtility.ConvertStringToDateTimeUtc( other._value.ToString(), false );
								cmp = myself.CompareTo( other._value );
							}
							catch( Exception )
							{
								cmp = 1;
							}
						}
						else
						{
							double doubleMyself;
							double doubleInput;
							// Mixed non-date types are compared as numbers when both parse as
							// doubles. For example, an int 5 and the string "10" give -1.
							// Otherwise they fall back to an ordinal string compare.
							if( double.TryParse( _value.ToString(), out doubleMyself ) && double.TryParse( other._value.ToString(), out doubleInput ) )
							{
								cmp = doubleMyself.CompareTo( doubleInput );
							}
							else
							{
								cmp = string.CompareOrdinal( _value.ToString(), other.Value.ToString() );
							}
						}
					}
				}
				else
				{
					cmp = 1;
				}
			}
			else
			{
				// This branch covers non-comparable values such as byte arrays. Each array is
				// replaced in place by its hex string, on both operands, before the ordinal
				// compare.
				if( null != _value )
				{
					if( null != other._value )
					{
						if( _value is byte[] )
						{
							_value = StringUtility.ConvertByteArrayToHexString( ( byte[] )_value );
						}
						if( other._value is byte[] )
						{
							other._value = StringUtility.ConvertByteArrayToHexString( ( byte[] )other._value );
						}
						cmp = string.CompareOrdinal( _value.ToString(), other._value.ToString() );
					}
					else
					{
						cmp = 1;
					}
				}
				else
				{
					if( null != other._value )
					{
						cmp = -1;
					}
				}
			}

			return cmp;
		}

		#endregion IComparable< LogicNodeOperand > Members

		/// <summary>
		/// Overrides the object's ToString method to something more friendly.
		/// </summary>
		/// <returns>The string of a more friendly representation of the object.</returns>
		public override string ToString()
		{
			string display = string.Empty;

			if( null != _value )
			{
				string valueText = _value.ToString();
				// Doubles, longs, regexes and bools are shown unquoted. Any other value is escaped
				// for double quotes, in the same form as a rule literal.
				if( _value is System.Double || _value is System.Int64 )
				{
					display = valueText;
				}
				else if( _value is bool )
				{
					display = valueText.ToLowerInvariant();
				}
				else
				{
					MivoRia.Common.Shared.SafeRegex.Regex regex = _value as MivoRia.Common.Shared.SafeRegex.Regex;
					if( null != regex )
					{
						display = "/" + valueText + "/";

						// A case-insensitive regex gets a trailing i. For example, the pattern abc
						// shows as /abc/i.
						if( RegexOptions.IgnoreCase == ( regex.Options & RegexOptions.IgnoreCase ) )
						{
							display += "i";
						}
					}
					else
					{
						display = StringUtility.EscapeViaBackslash( valueText, '"' );
					}
				}
			}
			else if( null != _variableName )
			{
				display = _variableName;
			}
			else
			{
				display = "null";
			}

			return display;
		}

		/// <summary>
		/// Get a value indicating whether or not a LogicNodeOperand contains a value
		/// that is true (i.e. bool and value is true).
		/// </summary>
		/// <returns>true if the contents are all true.</returns>
		public bool IsTrue()
		{
			return ( null != _value && _value is bool && ( bool )_value );
		}

		/// <summary>
		/// If a variable name is being used via a LogicNode.LogicNodeAssociatedObjectDeterminationDelegate, this method will
		/// apply the new value from the delegate.
		/// </summary>
		/// <param name="del"></param>
		public void ApplyAssociatedObjectData( LogicNode.LogicNodeAssociatedObjectDeterminationDelegate del )
		{
			if( OperandType.Variable == _operand )
			{
				// Only variable operands are resolved. Fixed values stay as they were built, so
				// each apply call overwrites the value of a variable operand only.
				_value = del( _associatedObject );
			}
		}

		/// <summary>
		/// If a variable name is being used via a LogicNode.LogicNodeVariableDeterminationDelegate, this method will
		/// apply the new value from the delegate.
		/// </summary>
		/// <param name="del"></param>
		public void ApplyDelegateData( LogicNode.LogicNodeVariableDeterminationDelegate del )
		{
			if( OperandType.Variable == _operand )
			{
				_value = del( _variableName );
			}
		}

		/// <summary>
		/// If a variable name is being used via the MetaData(Fields) interface, this method will
		/// apply the new value from the Fields to the supplied data.
		/// </summary>
		/// <param name="fields">The DataFieldCollection object.</param>
		/// <param name="data">The MetaData object.</param>
		public void ApplyMetaData( DataFieldCollection fields, DataRecord data )
		{
			if( OperandType.Variable == _operand )
			{
				// An unknown variable name is handled by the DataFieldCollection indexer. The
				// lookup happens on every record.
				_value = fields[ _variableName ].GetValueFromRecord( data );
			}
		}

		/// <summary>
		/// If a variable name is being used via a standard Reflection object, this method will
		/// apply the new value from the Reflection get property of the variable name.
		/// </summary>
		/// <param name="data"></param>
		public void ApplyReflectionData( object data )
		{
			if( OperandType.Variable == _operand )
			{
				// The member is read by name using the instance, public and non-public field or
				// property flags. A missing member makes InvokeMember throw.
				_value = data.GetType().InvokeMember( _variableName, PropertyBindingFlags, null, data, null, System.Globalization.CultureInfo.InvariantCulture );
			}
		}

		public bool Equals( LogicNodeOperand other )
		{
			bool eq = false;

			// Operands of different kinds are never equal. Variables compare by name only; fixed
			// operands compare by value.
			if( _operand == other._operand )
			{
				if( _operand == OperandType.Variable )
				{
					if( null != _variableName )
					{
						eq = _variableName.Equals( other._variableName );
					}
					else
					{
						eq = ( null == other._variableName );
					}
				}
				else
				{
					if( null != _value )
					{
						eq = _value.Equals( other._value );
					}
					else
					{
						eq = null == other._value;
					}
				}
			}

			return eq;
		}

		#endregion Methods
	}
}
