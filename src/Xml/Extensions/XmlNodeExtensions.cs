/*
 * Builds and reads simple XML through XmlNode extensions. SetRoot and AddChildElement create
 * elements in the owner document, append them and return the new node for nesting.
 * AddChildAttibute returns the parent, so attributes can be chained. AddChildElementIfAssigned
 * skips null values but writes empty ones. GetChildElementValue returns null when no child element
 * has that exact name.
 */
using System.Xml;

namespace Xml.Extensions
{
	public static class XmlNodeExtensions
	{
		public static XmlNode AddChildElement(this XmlNode parent, string name, string value)
		{
			var node = parent.OwnerDocument.CreateElement(name);
			node.InnerText = value;
			parent.AppendChild(node);
			return node;
		}
		
		public static XmlNode AddChildElementIfAssigned(this XmlNode parent, string name, string value)
		{
			if(value != null )
			{
				return parent.AddChildElement(name, value);
			}
			return null;
		}
		
		public static XmlNode AddChildElement(this XmlNode parent, string name)
		{
			var node = parent.OwnerDocument.CreateElement(name);
			parent.AppendChild(node);
			return node;
		}
		
		public static string GetChildElementValue(this XmlNode parent, string name)
		{
			var e = parent[name];
			if( e != null )
			{
				return e.InnerText;
			}
			return null;
		}
		
		public static XmlNode SetRoot(this XmlDocument doc, string name)
		{
			var root = doc.CreateElement(name);
			doc.AppendChild(root);
			return root;
		}
		
		public static XmlNode AddChildAttibute(this XmlNode parent, string name, string value)
		{
			var element = parent.OwnerDocument.CreateAttribute(name);
			element.Value = value;
			parent.Attributes.Append(element);
			
			return parent;
		}
	}
} // End of stuff
