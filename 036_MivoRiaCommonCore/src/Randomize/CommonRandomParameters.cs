/*
 * Fixed-value randomization parameters: shared singletons for common constants (true, false, zero,
 * one, a null string and an empty string), and small classes that wrap a single integer, float or
 * string given by the caller. Each one hands the base constructor either a range whose bounds are
 * equal or a pool with one element, so it offers only one value.
 */
namespace MivoRia.Common.Core.Randomize
{
	public sealed class TrueBooleanRandomizeParameter : RandomizeParameter
	{
		/// <summary>
		/// The range runs from 1 to 1, so the only value offered is 1.
		/// </summary>
		private TrueBooleanRandomizeParameter(string name) : base(name, 1, 1) { }

		public static TrueBooleanRandomizeParameter Instance
		{
			get { return _instance; }
		}

		/// <summary>
		/// Created once during static initialization, and the private constructor allows no other
		/// instance to be made.
		/// </summary>
		private static TrueBooleanRandomizeParameter _instance = new TrueBooleanRandomizeParameter("True");
	}

	public sealed class FalseBooleanRandomizeParameter : RandomizeParameter
	{
		/// <summary>
		/// The range runs from 0 to 0, so the only value offered is 0.
		/// </summary>
		private FalseBooleanRandomizeParameter(string name) : base(name, 0, 0) { }

		public static FalseBooleanRandomizeParameter Instance
		{
			get { return _instance; }
		}

		private static FalseBooleanRandomizeParameter _instance = new FalseBooleanRandomizeParameter("False");
	}

	public sealed class ZeroedRandomizeParameter : RandomizeParameter
	{
		/// <summary>
		/// Uses a pool holding the single long 0 rather than a range.
		/// </summary>
		private ZeroedRandomizeParameter(string name) : base(name, new long[] { 0 }) { }

		public static ZeroedRandomizeParameter Instance
		{
			get { return _instance; }
		}

		private static ZeroedRandomizeParameter _instance = new ZeroedRandomizeParameter("Zeroed");
	}

	public sealed class OneRandomizeParameter : RandomizeParameter
	{
		private OneRandomizeParameter(string name) : base(name, new long[] { 1 }) { }

		public static OneRandomizeParameter Instance
		{
			get { return _instance; }
		}

		private static OneRandomizeParameter _instance = new OneRandomizeParameter("One");
	}

	public sealed class NullStringRandomizeParameter : RandomizeParameter
	{
		/// <summary>
		/// The pool holds one null entry, so the string it offers is null rather than there being
		/// no pool.
		/// </summary>
		private NullStringRandomizeParameter(string name) : base(name, new string[] { null }) { }

		public static NullStringRandomizeParameter Instance
		{
			get { return _instance; }
		}

		private static NullStringRandomizeParameter _instance = new NullStringRandomizeParameter("NullString");
	}

	public sealed class EmptyStringRandomizeParameter : RandomizeParameter
	{
		/// <summary>
		/// The pool holds only string.Empty, which keeps it distinct from the null-string
		/// parameter.
		/// </summary>
		private EmptyStringRandomizeParameter(string name) : base(name, new string[] { string.Empty }) { }

		public static EmptyStringRandomizeParameter Instance
		{
			get { return _instance; }
		}

		private static EmptyStringRandomizeParameter _instance = new EmptyStringRandomizeParameter("EmptyString");
	}

	public sealed class FixedIntegerRandomizeParameter : RandomizeParameter
	{
		/// <summary>
		/// Every instance carries the same name, FixedInteger; only the wrapped value differs
		/// between them.
		/// </summary>
		public FixedIntegerRandomizeParameter(long fixedValue)
			: base("FixedInteger", new long[] { fixedValue })
		{ }
	}

	public sealed class FixedFloatRandomizeParameter : RandomizeParameter
	{
		public FixedFloatRandomizeParameter(double fixedValue)
			: base("FixedFloat", new double[] { fixedValue })
		{ }
	}

	public sealed class FixedStringRandomizeParameter : RandomizeParameter
	{
		public FixedStringRandomizeParameter(string fixedValue)
			: base("FixedString", new string[] { fixedValue })
		{ }
	}
}
