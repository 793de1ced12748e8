using System.Linq;
using System.Xml.Linq;

namespace Jalsano.Utility
{
    public static class XmlExtensions
    {
        /// <summary>
        /// A copy of the document with every element and attribute in no namespace, so that
        /// Descendants("name") finds elements by their local name.
        /// </summary>
        public static XDocument RemoveNamespace(this XDocument document)
        {
            return new XDocument(document.Declaration, RemoveNamespace(document.Root));
        }

        public static XElement RemoveNamespace(this XElement element)
        {
            return new XElement(element.Name.LocalName,
                element.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => new XAttribute(a.Name.LocalName, a.Value)),
                element.Nodes().Select(n => n is XElement ? RemoveNamespace((XElement)n) : n));
        }
    }
}
