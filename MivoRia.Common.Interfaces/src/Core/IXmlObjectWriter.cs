/*
 * Lets an object write itself under a parent node, given the owning XmlDocument.
 */
using System.Xml;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IXmlObjectWriter
    {
        void Write(XmlNode parent, XmlDocument document);
    }
}
