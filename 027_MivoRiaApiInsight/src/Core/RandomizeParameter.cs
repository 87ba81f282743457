/*
 * Defines RandomizeParameter subclasses for boolean and fixed values: a general boolean parameter
 * that passes 0 and 1 to the base, plus four sealed singletons that each pass one fixed value (1
 * and 1, 0 and 0, an array holding 0, or a string array holding null).
 */
using System;

namespace MivoRia.Api.Insight.Core
{
	public class BooleanRandomizeParameter : RandomizeParameter
	{
		public BooleanRandomizeParameter(string name)
			:
			base(name, 0L, 1L)
		{
		}

		/// <summary>
		/// Returns true exactly when RandomizeUtility.RandomInt yields 1 for this parameter.
		/// </summary>
		public Boolean RandomBoolean()
		{
			return 1 == RandomizeUtility.RandomInt(this);
		}
	}

	sealed public class TrueBooleanRandomizeParameter : RandomizeParameter
	{
		public static TrueBooleanRandomizeParameter Instance
		{
			get
			{
				return _instance;
			}
		}

		private TrueBooleanRandomizeParameter(string name)
			:
			base(name, 1L, 1L)
		{
		}

		/// <summary>
		/// The private constructor makes this static field, read through Instance, the only object
		/// of the class; the other singletons below follow the same shape.
		/// </summary>
		static private TrueBooleanRandomizeParameter _instance = new TrueBooleanRandomizeParameter("True");
	}

	public sealed class FalseBooleanRandomizeParameter : RandomizeParameter
	{
		public static FalseBooleanRandomizeParameter Instance
		{
			get
			{
				return _instance;
			}
		}

		private FalseBooleanRandomizeParameter(string name)
			:
			base(name, 0L, 0L)
		{
		}

		static private FalseBooleanRandomizeParameter _instance = new FalseBooleanRandomizeParameter("False");
	}

	public sealed class ZeroedRandomizeParameter : RandomizeParameter
	{
		public static ZeroedRandomizeParameter Instance
		{
			get
			{
				return _instance;
			}
		}

		private ZeroedRandomizeParameter(string name)
			:
			base(name, new long[] { 0L })
		{
		}

		static private ZeroedRandomizeParameter _instance = new ZeroedRandomizeParameter("Zeroed");
	}

	public sealed class NullStringRandomizeParameter : RandomizeParameter
	{
		public static NullStringRandomizeParameter Instance
		{
			get
			{
				return _instance;
			}
		}

		private NullStringRandomizeParameter(string name)
			:
			base(name, new string[] { null })
		{
		}

		static private NullStringRandomizeParameter _instance = new NullStringRandomizeParameter("NullString");
	}
}
