/*
 * Provides boolean and fixed-value parameters for the randomization code. One class draws a
 * boolean from a 0–1 range through RandomizeUtility. Four sealed singletons hand the base
 * constructor a 1–1 range, a 0–0 range, a lone zero in a long array, or a lone null in a string
 * array.
 */
using MivoRia.Api.Insight.Main;

namespace MivoRia.Api.Insight.Core
{
	public class BooleanRandomizeParameter : RandomizeParameter
	{
		#region Initialization

		public BooleanRandomizeParameter(string name)
			: base(name, 0, 1)
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns true only when RandomInt, given this parameter's 0–1 range, yields 1; any other
		/// result maps to false.
		/// </summary>
		public bool RandomBoolean()
		{
			return (1 == RandomizeUtility.RandomInt(this));
		}
		#endregion
	}

	public sealed class TrueBooleanRandomizeParameter : RandomizeParameter
	{
		#region Members
		
		/// <summary>
		/// Created once by the static initializer, and the private constructor prevents any other
		/// instance, so Instance is the only object of this type.
		/// </summary>
		private static TrueBooleanRandomizeParameter _instance = new TrueBooleanRandomizeParameter("True");
		
		#endregion

		#region Properties

		public static TrueBooleanRandomizeParameter Instance
		{
			get { return _instance; }
		}
		#endregion

		#region Initialization

		private TrueBooleanRandomizeParameter(string name)
			: base(name, 1, 1)
		{
		}
		#endregion
	}

	public sealed class FalseBooleanRandomizeParameter : RandomizeParameter
	{
		#region Members

		private static FalseBooleanRandomizeParameter _instance = new FalseBooleanRandomizeParameter("False");

		#endregion

		#region Properties

		public static FalseBooleanRandomizeParameter Instance
		{
			get { return _instance; }
		}

		#endregion

		#region Initialization

		private FalseBooleanRandomizeParameter(string name)
			: base(name, 0, 0)
		{
		}
		#endregion
	}

	public sealed class ZeroedRandomizeParameter : RandomizeParameter
	{
		#region Members
		
		private static ZeroedRandomizeParameter _instance = new ZeroedRandomizeParameter("Zeroed");

		#endregion

		#region Properties

		public static ZeroedRandomizeParameter Instance
		{
			get { return _instance; }
		}
		#endregion

		#region Initialization

		private ZeroedRandomizeParameter(string name)
			: base(name, new long[] { 0 })
		{
		}
		#endregion
	}

	public sealed class NullStringRandomizeParameter : RandomizeParameter
	{
		#region Members
		
		private static NullStringRandomizeParameter _instance = new NullStringRandomizeParameter("NullString");

		#endregion

		#region Properties

		public static NullStringRandomizeParameter Instance
		{
			get { return _instance; }
		}

		#endregion

		#region Initialization

		/// <summary>
		/// The cast gives the array an element type of string, so it holds one null entry; an
		/// uncast null alone would leave the array type undetermined.
		/// </summary>
		private NullStringRandomizeParameter(string name)
			: base(name, strings: new[] { (string) null})
		{
		}

		#endregion
	}
}
