using System.Xml;

namespace Utils
{
	public static class XMLHelper
	{
		/// <summary>
		/// Returns the first child element node with the given name
		/// </summary>
		public static XmlNode GetChildNode(string nodeName, XmlNode parentNode)
		{
			if (parentNode != null)
			{
				XmlNodeList childNodes = parentNode.ChildNodes;
				foreach (XmlNode cNode in childNodes)
				{
					if (cNode.NodeType == XmlNodeType.Element && 
					    string.Equals(cNode.Name, nodeName, System.StringComparison.OrdinalIgnoreCase))
					{
						return cNode;
					}
				}
			}

			return null;
		}

		public static string GetAttributeValue(string attribName, XmlElement domElement)
		{
			if(domElement != null)
			{
				var value = domElement.GetAttribute(attribName);
				// An empty attribute is treated the same as a missing one and gives null.
				if(!string.IsNullOrEmpty(value))
				{
					return value;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the children element node count.
		/// </summary>
		/// <returns>The children element node count.</returns>
		/// <param name="childrenNodeName">Children node name.</param>
		/// <param name="parentNode">Parent node.</param>
		public static int GetChildrenElementNodeCount(string childrenNodeName, XmlNode parentNode)
		{
			int numberOfChildrenNodeElements = 0;
			// Throws on a null parent, unlike GetChildNode.
			XmlNodeList childNodes = parentNode.ChildNodes;
			foreach (XmlNode cNode in childNodes)
			{
				if (cNode.NodeType == XmlNodeType.Element && 
				    string.Equals(cNode.Name, childrenNodeName, System.StringComparison.OrdinalIgnoreCase))
				{
					numberOfChildrenNodeElements++;
				}
			}
			
			return numberOfChildrenNodeElements;
		}

		/// <summary>
		/// Returns the next element node having the same name as the given element
		/// </summary>
		/// <returns>The next array item node.</returns>
		/// <param name="nodeName">Node name that we are looking for.</param>
		/// <param name="parentNode">Parent node that has the child nodes.</param>
		/// <param name="currentArrayItem">Current array item.</param>

		public static XmlNode GetNextChildElementNode(string nodeName, XmlNode parentNode, XmlNode currentArrayItem)
		{
			if (parentNode != null)
			{
				// Starts after the current item, so passing the first item skips it. A null
				// current item returns null.
				while (currentArrayItem != null)
				{
					currentArrayItem = currentArrayItem.NextSibling;
					if (currentArrayItem != null && 
					    currentArrayItem.NodeType == XmlNodeType.Element && 
					    string.Equals(currentArrayItem.Name, nodeName, System.StringComparison.OrdinalIgnoreCase))
					{
						return currentArrayItem;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the next node with the type `Element`
		/// </summary>
		/// <param name="currentChildNode">Current child node.</param>
		public static XmlNode GetNextElementNode(XmlNode currentChildNode)
		{
			while (currentChildNode != null)
			{
				currentChildNode = currentChildNode.NextSibling;
				if (currentChildNode != null && currentChildNode.NodeType == XmlNodeType.Element)
				{
					return currentChildNode;
				}
			}
			return null;
		}
		
		/// <summary>
		/// optional is not used; a missing child simply leaves nodeText unchanged.
		/// </summary>
		public static void GetChildElementNodeText(string childrenNodeName, XmlNode parentNode, ref string nodeText, bool optional = false)
		{
			XmlNode tempNode = GetChildNode(childrenNodeName, parentNode);
			
			if (tempNode != null)
			{
				nodeText = tempNode.InnerText;
			}
		}
		
		public static void GetChildElementNodeNumber32(string childrenNodeName, XmlNode parentNode, ref int number, bool optional = false)
		{
			XmlNode tempNode = GetChildNode(childrenNodeName, parentNode);
			
			if (tempNode != null)
			{
				string numberText = tempNode.InnerText;
				if (!string.IsNullOrEmpty(numberText))
				{
					// A failed parse sets number to 0, though a missing or empty child keeps the
					// old value.
					int.TryParse(numberText, out number);	
				}
			}
		}
	}
} // End of namespace "Utils"
