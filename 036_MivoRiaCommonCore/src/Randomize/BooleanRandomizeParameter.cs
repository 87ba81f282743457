/*
 * Builds boolean randomization parameters as pools of 0s and 1s in which the share of 1s equals
 * the requested percentage.
 */
namespace MivoRia.Common.Core.Randomize
{
	public sealed class BooleanRandomizeParameter : RandomizeParameter
	{
		public BooleanRandomizeParameter(string name)
			: base(name, 0, 1)
		{
		}

		public BooleanRandomizeParameter(string name, int pctTrue)
		{
			Name = name;

			if (pctTrue <= 0)
			{
				NumericArray = new long[1];
			}
			else if (pctTrue >= 100)
			{
				NumericArray = new long[] { 1 };
			}
			else
			{
				long[] pool;
				// For example, 30 gives ten slots with three 1s, 75 gives four slots with three
				// 1s, and 37 gives a hundred slots with 37 1s.
				if (pctTrue % 10 == 0)
				{
					pool = new long[10];
					pctTrue = pctTrue / 10;
				}
				else if (pctTrue % 25 == 0)
				{
					pctTrue = pctTrue / 25;
					pool = new long[4];
				}
				else
				{
					pool = new long[100];
				}

				for (int i = 0; i < pctTrue; i++)
					pool[i] = 1;

				NumericArray = pool;
			}
		}

		// convenience method

		public bool RandomBoolean()
		{
			return 1 == RandomizeUtility.RandomInt(this);
		}
	}
}
