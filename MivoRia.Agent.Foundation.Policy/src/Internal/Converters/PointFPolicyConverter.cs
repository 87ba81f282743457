/*
 * Converter dedicated to PointF that parses an "x, y" string into two floats using the invariant
 * culture.
 */
using System;
using System.Drawing;
using System.Globalization;

using MivoRia.Agent.Foundation.Policy.Interfaces;

namespace MivoRia.Agent.Foundation.Policy.Internal.Converters
{
    internal class PointFPolicyConverter : IPolicyConverter
    {
        public (bool success, object convertedValue, string reason) TryConvert(string propName,
                                                                               Type propType,
                                                                               string value)
        {
            if (propName == null) throw new ArgumentNullException(nameof(propName));
            if (string.IsNullOrWhiteSpace(propName))
                throw new ArgumentOutOfRangeException("Cannot be empty or all-whitespace string", nameof(propName));
            if (propType == null) throw new ArgumentNullException(nameof(propType));
            if (value == null) throw new ArgumentNullException(nameof(value));


            // A false result with a null reason marks a type this converter does not handle,
            // whereas malformed PointF input returns false with a reason.
            if (propType != typeof(PointF)) return (false, null, null);

            // Empty pieces are dropped, so ",5" gives one piece and fails, "1,2,3" gives three and
            // fails, while "1.5, 2" gives "1.5" and " 2", trimmed to PointF(1.5, 2).
            var split = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (split.Length != 2 ||
                !float.TryParse(split[0].Trim(),
                    NumberStyles.Float | NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out var x) ||
                !float.TryParse(split[1].Trim(),
                    NumberStyles.Float | NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out var y))
            {
                return (false, null,
                    $"Unable to convert configuration setting value '{value}' to PointF. Expected 'x, y' format.");
            }

            return (true, new PointF(x, y), null);
        }
    }
}
