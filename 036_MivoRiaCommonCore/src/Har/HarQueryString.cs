/*
 * Query-string entry that adds no data to HarNameValueData; its copy constructor, its name-value
 * constructor and Equals all defer to the base class.
 */
using System;
using MivoRia.Common.Core.IO;

namespace MivoRia.Common.Core.Har {
    public class HarQueryString : HarNameValueData, IEquatable<HarQueryString> {

        #region Public Constructors

        public HarQueryString() { }
        public HarQueryString(HarQueryString copyFrom) : base(copyFrom) { }

        public HarQueryString(string name, string value) : base(name, value) {
            
        }

        #endregion Public Constructors

        #region Public Methods
        public bool Equals(HarQueryString other) {
            return base.Equals(other);
        }
        #endregion

    }
}
