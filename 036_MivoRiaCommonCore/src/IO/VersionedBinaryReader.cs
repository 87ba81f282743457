/*
 * A BinaryReader that carries a settable format version byte, starting at 1, so that reading code
 * can branch on it. The byte is only stored here and has no effect on how bytes are read.
 */
using System.IO;
using System.Text;

namespace MivoRia.Common.Core.IO
{
    public class VersionedBinaryReader : BinaryReader
    {
        #region Private Members

        private byte _version = 1;

        #endregion Private Members

        #region Constructors

        public VersionedBinaryReader(Stream input)
            : base(input)
        { }

        public VersionedBinaryReader(Stream input, Encoding encoding)
            : base(input, encoding)
        { }

        #endregion Constructors

        #region Properties

        public byte Version
        {
            get { return _version; }
            set { _version = value; }
        }

        #endregion Properties
    }
}
