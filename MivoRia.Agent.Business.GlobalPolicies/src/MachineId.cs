/*
 * Wraps a non-blank machine identifier string as a value type, with default(MachineId) serving as
 * the Invalid sentinel whose inner string is null. Equality, hashing and string output all branch
 * on that null, and a TypeConverter attribute ties the type to StringValueObjectConverter.
 */
using System.ComponentModel;
using MivoRia.Agent.Domain.ValueTypes.TypeConverters;



namespace
	MivoRia.Agent.Business.GlobalPolicies.ValueTypes;



/// <summary>
/// Equality ignores case, so two ids differing only in letter case compare equal, and GetHashCode
/// ignores case as well.
/// </summary>
[TypeConverter( typeof( StringValueObjectConverter<MachineId> ) )]
public
readonly struct
	MachineId
{
	private static readonly string		InvalidString	= "<MachineId.Invalid>";





	public static readonly MachineId	Invalid			= new(); // use default(MachineId) as the invalid value



	private string _IdValue {get;}







	public
		MachineId
	(
		string	idValue
	)
	{
		if( idValue is null )
			throw new ArgumentNullException( nameof( idValue ) );

		if( string.IsNullOrWhiteSpace( idValue ) )
			throw new ArgumentOutOfRangeException( nameof( idValue ), "cannot be empty or all-whitespace string" );

		_IdValue = idValue;
	}





	public override bool
		Equals
	(
		object?	obj
	)
	{
		return obj is MachineId && ( this == (MachineId)obj );
	}



	public override string
		ToString
	(
	)
	{
		// For Invalid this returns the marker text rather than null, whereas the explicit string
		// conversion below returns string.Empty for the same case.
		return this != Invalid ? _IdValue : InvalidString;
	}





	public override int
		GetHashCode
	(
	)
	{
		return _IdValue is null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode( _IdValue );
	}





	public static bool
		operator ==
	(
		MachineId	lhs,
		MachineId	rhs
	)
	{
		// string.Equals treats two nulls as equal, so default(MachineId) == Invalid is true and
		// Invalid differs from every constructed id.
		return string.Equals( lhs._IdValue, rhs._IdValue, StringComparison.OrdinalIgnoreCase );
	}



	public static bool
		operator !=
	(
		MachineId	lhs,
		MachineId	rhs
	)
	{
		// Parsed as (lhs == rhs) == false, because == is left-associative.
		return lhs == rhs == false;
	}





	public static explicit operator
		string
	(
		MachineId	machineId
	)
	{
		return machineId != Invalid ? machineId.ToString() : string.Empty;
	}
}
