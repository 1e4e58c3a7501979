/*
 * Implements the object node of a JSON tree, keeping its members in a string-keyed dictionary that
 * can be read by key, by position, or as a sequence of children. Reading a missing key returns a
 * new lazy placeholder tied to this object and key, and no entry is added. Writes and Add replace
 * existing keys and store null as a JSON null node. Access and removal by position follow the
 * dictionary's enumeration order. Binary output writes a type byte, a count and key/child pairs.
 * Text output is compact or indented, and the inline flag forces compact mode for this object and
 * the values nested in it. The static JSON class passes parsing on to JSONNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SimpleJSON
{
    public class JSONObject : JSONNode, IEnumerable
    {
        /// <summary>
        /// When true, WriteToStringBuilder switches to compact mode for this object, and nested
        /// values are written in that mode.
        /// </summary>
        public bool inline;
        /// <summary>
        /// Keys are unique; the string indexer setter and Add overwrite an existing key instead of
        /// adding a second entry.
        /// </summary>
        private Dictionary<string, JSONNode> m_Dict = new Dictionary<string, JSONNode>();

        public override JSONNodeType Tag
        {
            get { return JSONNodeType.Object; }
        }

        public override bool IsObject
        {
            get { return true; }
        }

        public override JSONNode this[string aKey]
        {
            get
            {
                if (m_Dict.ContainsKey(aKey))
                {
                    return m_Dict[aKey];
                }
                // The placeholder is not stored, so reading an absent key leaves Count unchanged.
                return new JSONLazyCreator(this, aKey);
            }
            set
            {
                // Null becomes a JSONNull node, so no stored value is ever null and the string
                // getter never returns null.
                if (value == null)
                {
                    value = new JSONNull();
                }
                if (m_Dict.ContainsKey(aKey))
                {
                    m_Dict[aKey] = value;
                }
                else
                {
                    m_Dict.Add(aKey, value);
                }
            }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                // An out-of-range index returns null, unlike the string indexer.
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                {
                    return null;
                }
                // ElementAt enumerates the dictionary, so index i is the i-th entry in enumeration
                // order and each lookup is a linear scan.
                return m_Dict.ElementAt(aIndex).Value;
            }
            set
            {
                if (value == null)
                {
                    value = new JSONNull();
                }
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                {
                    // Out-of-range writes are dropped without notice; this indexer cannot append.
                    return;
                }
                // Finds the key at that position and reassigns it, so the entry keeps its key and
                // position.
                string key = m_Dict.ElementAt(aIndex).Key;
                m_Dict[key] = value;
            }
        }

        public override int Count
        {
            get { return m_Dict.Count; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (aItem == null)
            {
                aItem = new JSONNull();
            }
            // Dictionary.Add throws on a null key, so null and empty keys are stored under a fresh
            // GUID string instead, giving each unnamed item its own member.
            if (!string.IsNullOrEmpty(aKey))
            {
                if (m_Dict.ContainsKey(aKey))
                {
                    m_Dict[aKey] = aItem;
                }
                else
                {
                    m_Dict.Add(aKey, aItem);
                }
            }
            else
            {
                m_Dict.Add(Guid.NewGuid().ToString(), aItem);
            }
        }

        public override JSONNode Remove(string aKey)
        {
            // A missing key returns null instead of throwing.
            if (!m_Dict.ContainsKey(aKey))
            {
                return null;
            }
            JSONNode removed = m_Dict[aKey];
            m_Dict.Remove(aKey);
            return removed;
        }

        public override JSONNode Remove(int aIndex)
        {
            if (aIndex < 0 || aIndex >= m_Dict.Count)
            {
                return null;
            }
            // The pair is read before removal so that its value can still be returned.
            KeyValuePair<string, JSONNode> entry = m_Dict.ElementAt(aIndex);
            m_Dict.Remove(entry.Key);
            return entry.Value;
        }

        public override JSONNode Remove(JSONNode aNode)
        {
            try
            {
                // First throws when nothing matches, and the catch turns that into a null return.
                // Only the first matching entry is removed, even if the same node is stored under
                // several keys.
                KeyValuePair<string, JSONNode> entry = m_Dict.Where(k => k.Value == aNode).First();
                m_Dict.Remove(entry.Key);
                return aNode;
            }
            catch
            {
                return null;
            }
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
                {
                    yield return pair.Value;
                }
            }
        }

        /// <summary>
        /// Yields KeyValuePair entries as object, so a foreach over this object sees keys as well
        /// as values; Children yields values only.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                yield return pair;
            }
        }

        public override void Serialize(BinaryWriter aWriter)
        {
            // Writes a leading type byte, then the member count as a 4-byte int, then each key as
            // a length-prefixed string followed by that child's own serialized form.
            aWriter.Write((byte)2);
            aWriter.Write(m_Dict.Count);
            foreach (string key in m_Dict.Keys)
            {
                aWriter.Write(key);
                m_Dict[key].Serialize(aWriter);
            }
        }

        internal override void WriteToStringBuilder(StringBuilder aSB, int aIndent, int aIndentInc, JSONTextMode aMode)
        {
            aSB.Append('{');
            // Suppresses the comma before the first member, so commas appear only between members.
            bool first = true;
            if (inline)
            {
                aMode = JSONTextMode.Compact;
            }
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                if (!first)
                {
                    aSB.Append(',');
                }
                first = false;
                // In indent mode each member goes on a new line, one step deeper than this object;
                // with aIndent 2 and aIndentInc 2 that is 4 spaces.
                if (aMode == JSONTextMode.Indent)
                {
                    aSB.AppendLine();
                }
                if (aMode == JSONTextMode.Indent)
                {
                    aSB.Append(' ', aIndent + aIndentInc);
                }
                aSB.Append('"').Append(JSONNode.Escape(pair.Key)).Append('"');
                // Compact mode writes a bare colon; any other mode writes a colon with a space on
                // each side.
                if (aMode == JSONTextMode.Compact)
                {
                    aSB.Append(':');
                }
                else
                {
                    aSB.Append(" : ");
                }
                pair.Value.WriteToStringBuilder(aSB, aIndent + aIndentInc, aIndentInc, aMode);
            }
            // In indent mode the closing brace goes on its own line at this object's indent, so an
            // empty object becomes an opening brace, a newline, the indent spaces, then the
            // closing brace.
            if (aMode == JSONTextMode.Indent)
            {
                aSB.AppendLine().Append(' ', aIndent);
            }
            aSB.Append('}');
        }
    }

    public static class JSON
    {
        /// <summary>
        /// Passes the text unchanged to JSONNode.Parse, which does all the parsing.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
