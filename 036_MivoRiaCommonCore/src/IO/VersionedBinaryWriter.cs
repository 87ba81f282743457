/*
 * A BinaryWriter that carries a settable format version byte, starting at 1, for the writing code
 * to consult. The byte is only stored here and is never written to the output by this class.
 */
using System.IO;
using System.Text;

namespace MivoRia.Common.Core.IO
{
    public class VersionedBinaryWriter : BinaryWriter
    {
        #region Private Members

        private byte _version = 1;

        #endregion Private Members

        #region Constructors

        public VersionedBinaryWriter()
            : base()
        { }

        public VersionedBinaryWriter(Stream output)
            : base(output)
        { }

        public VersionedBinaryWriter(Stream output, Encoding encoding)
            : base(output, encoding)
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
