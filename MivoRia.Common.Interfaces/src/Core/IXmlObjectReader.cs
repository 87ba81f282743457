/*
 * Lets an object read itself from a parent XmlNode.
 */
using System.Xml;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IXmlObjectReader
    {
        void Read(XmlNode parent);
    }
}
