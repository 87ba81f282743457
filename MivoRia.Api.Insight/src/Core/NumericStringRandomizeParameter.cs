/*
 * Builds a string randomize parameter restricted to the digit characters '0' to '9', with either a
 * fixed length, passed as both bounds, or a length range.
 */
namespace MivoRia.Api.Insight.Core {
    using System.Linq.Expressions;

    public class NumericStringRandomizeParameter : RandomizeParameter {
        public NumericStringRandomizeParameter(string name, int fixedStringLength)
            : this(name, fixedStringLength, fixedStringLength) {
        }
        public NumericStringRandomizeParameter(string name, int stringLengthRangeStart, int stringLengthRangeEnd)
            : base(name, '0', '9', stringLengthRangeStart, stringLengthRangeEnd) {
        }
    }
}
