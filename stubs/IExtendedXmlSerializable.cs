/*
 * Stand-in for OblaLia.XMLLibrary: an object that restores itself from the XML node that holds its
 * element.
 */
using System.Xml;

namespace OblaLia.XMLLibrary
{
    public interface IExtendedXmlSerializable
    {
        void ReadXml(XmlNode xmlNode);
    }
}
