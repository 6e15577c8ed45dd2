/*
 * Declares two internal XML node contracts that extend IXmlNode: one for a document's declaration
 * data and one for elements that take attributes and resolve namespace prefixes.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace Newtonsoft.Json.Converters
{
    internal interface IXmlDeclaration : IXmlNode
    {
        string Version { get; }
        string Encoding { get; set; }
        string Standalone { get; set; }
    }

    internal interface IXmlElement : IXmlNode
    {
        void SetAttributeNode(IXmlNode attribute);
        string GetPrefixOfNamespace(string namespaceURI);
    }
}
