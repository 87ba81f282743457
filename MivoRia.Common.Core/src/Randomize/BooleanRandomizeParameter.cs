using System;

namespace MivoRia.Common.Core.Randomize
{
    /// <summary>
    /// Boolean randomization parameter.
    /// </summary>
    public sealed class BooleanRandomizeParameter : RandomizeParameter
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        public BooleanRandomizeParameter(string name) 
            : base(name, 0, 1) {}

        /// <summary>
        /// Constructor that determines the chance the boolean with be true. Range is 0-100.
        /// </summary>
        /// <param name="name">Name of the parameter.</param>
        /// <param name="pctTrue">Percentage chance the boolean will be true.</param>
        public BooleanRandomizeParameter(string name, int pctTrue)
        {
            // This overload does not chain to a range constructor; the chance is expressed as a
            // 0/1 value table that is sampled uniformly.
            Name = name;
            long[] values;
            if (pctTrue <= 0)
            {
                values = new long[1];
            }
            else if (pctTrue >= 100)
            {
                values = new long[] { 1 };
            }
            else
            {
                // The table is made as small as it can be: 30 gives ten entries with three ones,
                // 75 gives four entries with three ones, and 37 gives a hundred entries with 37
                // ones.
                if (0 == (pctTrue % 10))
                {
                    values = new long[10];
                    pctTrue /= 10;
                }
                else if (0 == (pctTrue % 25))
                {
                    pctTrue /= 25;
                    values = new long[4];
                }
                else
                {
                    values = new long[100];
                }
                for (var i = 0; i < pctTrue; i++)
                {
                    values[i] = 1;
                }
            }
            NumericArray = values;
        }

        /// <summary>
        /// Get a random boolean value based on the probability defined in the paramater
        /// </summary>
        public bool RandomBoolean()
        {
            // Relies on RandomInt drawing from NumericArray when it is set, so the share of ones
            // in the table gives the chance of true.
            int i = RandomizeUtility.RandomInt(this);
            return (1 == i);
        }
    }

    /// <summary>
    /// Sealed class for a boolean true randomization parameter.
    /// </summary>
    /// <remarks>
    /// Implements a singleton pattern.
    /// </remarks>
    public sealed class TrueBooleanRandomizeParameter : RandomizeParameter
    {
        private static TrueBooleanRandomizeParameter _instance = new TrueBooleanRandomizeParameter("True");

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static TrueBooleanRandomizeParameter Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The range 1 to 1 always yields one, read as true.
        /// </summary>
        private TrueBooleanRandomizeParameter(string name) 
            : base(name, 1, 1) {}
    }

    /// <summary>
    /// Sealed class for a boolean false randomization parameter.
    /// </summary>
    /// <remarks>
    /// Implements a singleton pattern.
    /// </remarks>
    public sealed class FalseBooleanRandomizeParameter : RandomizeParameter
    {
        private static FalseBooleanRandomizeParameter _instance = new FalseBooleanRandomizeParameter("False");

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static FalseBooleanRandomizeParameter Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// The range 0 to 0 always yields zero, read as false.
        /// </summary>
        private FalseBooleanRandomizeParameter(string name)
            : base(name, 0, 0) {}
    }

    /// <summary>
    /// Zeroed randomizeation parameter.
    /// </summary>
    public sealed class ZeroedRandomizeParameter : RandomizeParameter
    {
        private static ZeroedRandomizeParameter _instance = new ZeroedRandomizeParameter("Zeroed");

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static ZeroedRandomizeParameter Instance
        {
            get
            {
                return _instance;
            }
        }

        private ZeroedRandomizeParameter(string name) 
            : base(name, new long[] { 0 }) {}
    }

    /// <summary>
    /// Randomization parameter for a 1.
    /// </summary>
    public sealed class OneRandomizeParameter : RandomizeParameter
    {
        private static OneRandomizeParameter _instance = new OneRandomizeParameter("One");

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static OneRandomizeParameter Instance
        {
            get
            {
                return _instance;
            }
        }

        private OneRandomizeParameter(string name) 
            : base(name, new long[] { 1 }) {}
    }

    /// <summary>
    /// String randomization parameter for a null string.
    /// </summary>
    public sealed class NullStringRandomizeParameter : RandomizeParameter
    {
        private static NullStringRandomizeParameter _instance = new NullStringRandomizeParameter("NullString");

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static NullStringRandomizeParameter Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// A one-element array holding null, so the drawn string is always null.
        /// </summary>
        private NullStringRandomizeParameter(string name) 
            : base(name, new string[] { null }) {}
    }

    /// <summary>
    /// String randomization parameter for an empty string.
    /// </summary>
    public sealed class EmptyStringRandomizeParameter : RandomizeParameter
    {
        private static EmptyStringRandomizeParameter _instance = new EmptyStringRandomizeParameter("EmptyString");

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static EmptyStringRandomizeParameter Instance
        {
            get
            {
                return _instance;
            }
        }

        private EmptyStringRandomizeParameter(string name) 
            : base(name, new string[] { string.Empty }) {}
    }

    /// <summary>
    /// Fixed integer randomization parameter.
    /// </summary>
    public sealed class FixedIntegerRandomizeParameter : RandomizeParameter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fixedValue">An integer value.</param>
        public FixedIntegerRandomizeParameter(long fixedValue)
            : base("FixedInteger", new long[] { fixedValue }) {}
    }

    /// <summary>
    /// Fixed floating-point randomization parameter.
    /// </summary>
    public sealed class FixedFloatRandomizeParameter : RandomizeParameter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fixedValue">A floating-point value.</param>
        public FixedFloatRandomizeParameter(double fixedValue)
            : base("FixedFloat", new double[] { fixedValue }) {}
    }

    /// <summary>
    /// Fixed string randomization parameter.
    /// </summary>
    public sealed class FixedStringRandomizeParameter : RandomizeParameter
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fixedValue">A string.</param>
        public FixedStringRandomizeParameter(string fixedValue)
            : base("FixedString", new string[] { fixedValue }) { }
    }
}
