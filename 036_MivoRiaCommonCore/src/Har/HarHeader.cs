/*
 * Extends the inherited name-value pair with a header-line rendering and a typed Equals that
 * defers to the base comparison.
 */
using System;
using System.Globalization;

namespace MivoRia.Common.Core.Har
{
    public class HarHeader : HarNameValueData, IEquatable<HarHeader>
    {
        // --------------------------------------------------
        // public members
        //
        // --------------------------------------------------

        public string HeaderInfo
        {
            get
            {
                // Produces 'Name: Value' plus CRLF, e.g. 'Accept: text/html\r\n', inserting both
                // parts as they are.
                return string.Format(CultureInfo.InvariantCulture,
                    "{0}: {1}\r\n", Name, Value);
            }
        }

        // constructors
        public HarHeader()
        { }

        public HarHeader(HarHeader copyFrom)
            : base(copyFrom)
        { }

        public HarHeader(string name, string value)
            : base(name, value)
        { }

        // IEquatable
        public bool Equals(HarHeader other)
        {
            return base.Equals(other);
        }
    }
}
