using System.Collections.Concurrent;
using System.Collections.Generic;
using MivoRia.Common.Core.Randomize;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Registry of the randomize parameters that SyntheticNodeTest declares by member name. The key
    /// is "SyntheticNodeTest." + name + subName with underscores dropped, so "ApiPostUrl_RealTime"
    /// gives "SyntheticNodeTest.ApiPostUrlRealTime", the same key as the class's Randomize*Key
    /// constants; a caller's dictionary entry under that key overrides the default.
    /// </summary>
    public static class RandomizeGlobals
    {
        public const string ClassPrefix = "SyntheticNodeTest.";

        private static readonly ConcurrentDictionary<string, RandomizeParameter> _parameters = new ConcurrentDictionary<string, RandomizeParameter>();

        public static IDictionary<string, RandomizeParameter> Parameters => _parameters;

        /// <summary>
        /// With useDefaultRange the parameter draws numbers from 0 to 8 and strings of 0 to 8
        /// letters; without it, it holds only its name and a caller must supply the values.
        /// </summary>
        public static RandomizeParameter RegisterParameter(string name, bool useDefaultRange, string subName = null)
        {
            var key = ClassPrefix + (name + subName).Replace("_", string.Empty);
            return _parameters.GetOrAdd(key, k =>
            {
                var parameter = new RandomizeParameter { Name = k };
                if (useDefaultRange)
                {
                    parameter.SetCharacterRange('a', 'z');
                    parameter.SetNumericRange(0, 8);
                }
                return parameter;
            });
        }
    }
}
