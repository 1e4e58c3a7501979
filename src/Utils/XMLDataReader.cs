/*
 * Reads values from an XML string by keeping a stack of cursors over the parsed DOM. Open parses
 * the text and pushes the document. Begin and BeginArray push the named child element, and End and
 * EndArray pop it. Reads look up child elements or attributes of the node on top. An array
 * cursor's current item, moved by GoToNextArrayElement, is the node that reads use. A missing
 * element leaves the caller's value untouched, so callers pass in defaults.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using cyteria.bellevo.framework;

namespace Utils
{
	/// <summary>
	/// Stack entry. When ArrayElementLabel is set, the entry is an array cursor, and its
	/// CurrentArrayItem is the node that reads use.
	/// </summary>
	class XmlDomNode
	{
		public XmlNode Node;
		public string ArrayElementLabel;
		public XmlNode CurrentArrayItem;
		
		public XmlDomNode(XmlNode element, string label, XmlNode arrayItem)
		{
			Node = element;
			ArrayElementLabel = label;
			CurrentArrayItem = arrayItem;
		}
		
		public bool IsArray { get { return ArrayElementLabel != null; } }
	}

	public class XMLDataReader : IDataReader
	{
		public XMLDataReader(string xmlData)
		{
			_data = xmlData;
		}
		
		public bool IsItArrayInSquareBrackets()
		{
			return (_data.Length > 0 && _data[0] == '[' && _data[_data.Length-1] == ']');
		}
		
		public bool IsEmptyContent()
		{
			return (_data.Length < 3);
		}

		public virtual bool Open()
		{
			bool opened = false;
			try
			{
				var doc = new XmlDocument();
				// The resolver is disabled so no external DTD or entity is fetched. Whitespace is
				// kept as text nodes, which is why lookups filter for element nodes. Parse errors
				// are swallowed and reported as false.
				doc.XmlResolver = null;
				doc.PreserveWhitespace = true;
				doc.LoadXml(_data);
				
				XmlNode node = doc.FirstChild;
				// Skips a leading declaration. The document itself is pushed, so Begin finds the
				// root element as its child.
				if (node is XmlDeclaration)
				{
					node = XMLHelper.GetNextElementNode(node);
				}
				if (node != null)
				{
					_nodeStack.Push(new XmlDomNode(doc, null, node));
					opened = true;
				}
			}
			catch (Exception)
			{
			}
			
			return opened;
		}
		
		public virtual void Close()
		{
			_nodeStack.Clear();
			_data = string.Empty;
		}

		public virtual bool Begin(string label)
		{
			XmlNode element = GetTopNode();		// current node of the current stack element
			if (element != null)
			{
				// Stays on the current node when it already is the named element (exact-case
				// match). Otherwise it takes the first child element with that name, ignoring
				// case.
				if (element.NodeType != XmlNodeType.Element || element.Name != label)
				{
					element = XMLHelper.GetChildNode(label, element);		// get first child from the given node
				}
			}
			
			if (element != null)
			{
				var nodeInfo = new XmlDomNode(element, null, element.FirstChild);
				_nodeStack.Push(nodeInfo);
				_startRef++;
				
				return true;
			}
			return false;
		}
		
		public virtual void End()
		{
			// Pops unconditionally, so each Begin that returned true and each BeginArray that
			// returned a nonzero count needs exactly one End or EndArray. BeginArray pushes
			// nothing when the count is zero. An extra call on an empty stack throws
			// InvalidOperationException.
			_nodeStack.Pop();
			_startRef--;
		}

		public virtual int BeginArray(string label, string arrayElementLabel)
		{							
			int count = 0;

			XmlNode node = GetTopNode();
			if (string.Equals(node.Name, label, StringComparison.OrdinalIgnoreCase) && IsArrayMode())
			{
				//Label was win, we have a redundant tag, we use the parents.
				node = node.ParentNode;
			}

			XmlNode element = XMLHelper.GetChildNode(label, node);
			if (element != null)
			{
				// find count of items
				count = XMLHelper.GetChildrenElementNodeCount(arrayElementLabel, element);
				
				if (count > 0)
				{
					_startRef++;
					var nodeInfo = new XmlDomNode(element, arrayElementLabel, XMLHelper.GetChildNode(arrayElementLabel, element));
					_nodeStack.Push(nodeInfo);

					XmlNode startingNode = _nodeStack.Peek().CurrentArrayItem;
					
					if (NeedToUpdateIteratorPos(startingNode, arrayElementLabel))
					{
						GoToNextArrayElement();		// move to the first array element
					}
				}
			}
			
			return count;
		}
		
		public virtual void EndArray()
		{
			End();
		}
		
		public virtual void GoToNextArrayElement()
		{
			XmlDomNode node = _nodeStack.Peek();
			XmlNode elementNode = node.Node;
			if (elementNode != null)
			{
				// Moves to the next sibling element with the item label. Past the last item it
				// becomes null, after which GetTopNode returns null and reads leave values
				// unchanged.
				node.CurrentArrayItem = XMLHelper.GetNextChildElementNode(node.ArrayElementLabel, elementNode, node.CurrentArrayItem);
			}
		}

		public virtual bool Read(string label, ref int value)
		{
			XMLHelper.GetChildElementNodeNumber32(label, GetTopNode(), ref value, true);
			return true;
		}

		public virtual bool Read(string label, ref long value)
		{
			return true;
		}


		public virtual bool Read(string label, ref bool value)
		{
			string valueText = string.Empty;
			if (!Read(label, ref valueText))
			{
				return false;
			}

			// Text other than true or false, in any letter case, leaves value as it was; the
			// method still returns true.
			if (string.Compare (valueText, "true", true) == 0 || valueText == bool.TrueString)
			{
				value = true;
			}
			else if (string.Compare (valueText, "false", true) == 0 || valueText == bool.FalseString)
			{
				value = false;
			}
			
			return true;
		}
		
		public virtual bool Read(string label, ref string value)
		{
			XmlNode node = GetTopNode();
			if (node != null && node.NodeType == XmlNodeType.Element)
			{
				// A label that names the current element itself reads its whole InnerText.
				if (string.Equals(node.Name, label, StringComparison.OrdinalIgnoreCase))
				{
					value = node.InnerText;
				}
				else
				{
					XMLHelper.GetChildElementNodeText(label, node, ref value, true);
				}
			}
			return true;
		}
		
		public virtual void ReadNode(string label, ref string value)
		{
			// Replaces value only when the attribute exists on the current element and is
			// non-empty.
			var attribValue = XMLHelper.GetAttributeValue(label, GetTopNode() as XmlElement);
			if(attribValue != null)
			{
				value = attribValue;
			}
		}

		[JetBrains.Annotations.Pure]
		XmlNode GetTopNode()
		{
			if (_nodeStack.Count == 0)
			{
				return null;
			}

			XmlDomNode curNode = _nodeStack.Peek();
			if (curNode.IsArray)
			{
				if (curNode.CurrentArrayItem != null && curNode.CurrentArrayItem.NodeType == XmlNodeType.Element)
				{
					return curNode.CurrentArrayItem;
				}
				else
				{
					return null;
				}
			}
			else
			{
				return curNode.Node;
			}
		}
		
		[JetBrains.Annotations.Pure]
		bool IsArrayMode()
		{
			if (_nodeStack.Count == 0)
			{
				return false;
			}
			
			return (_nodeStack.Peek().ArrayElementLabel != null);
		}

		private bool NeedToUpdateIteratorPos(XmlNode startingNode, string arrayElementLabel)
		{
			return startingNode.NodeType != XmlNodeType.Element || startingNode.Name != arrayElementLabel;
		}

		#region Private Members

		private string _data;
		private int _startRef = 0;
		private Stack<XmlDomNode> _nodeStack = new Stack<XmlDomNode>();

		#endregion
	}
} // End of namespace "Utils"
