/*
 * Represents a browser name and version under the JSON key "browser"; storage, construction and
 * equality all come from the HarNameVersionData base.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using System;

namespace MivoRia.Common.Core.Har
{
    public class HarBrowser : HarNameVersionData, IEquatable<HarBrowser>
    {
        internal const string JsonParentKeyBrowser = "browser";

        public HarBrowser()
        {
        }

        public HarBrowser(string name, string version) : base(name, version)
        {
        }

        public new bool Equals(HarBrowser other)
        {
            return base.Equals(other);
        }

    }


}
