using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Utils
{
	/// <summary>
	/// One node of the save tree: a named value, or a group holding child entries. Its JSON form
	/// is {"N":name,"T":type,"V":value}, where a group's value is the array of its children.
	/// </summary>
	public class SGEntry
	{
		private List<SGEntry> _items = new List<SGEntry>();

		public SGEntry()
		{
			Name = string.Empty;
			Type = SGType.sgGroup;
			Value = null;
			Valid = false;
		}

		public SGEntry(string name, SGType type, object value)
		{
			Name = name;
			Type = type;
			Value = value;
			Valid = true;
		}

		public string Name { get; set; }

		public SGType Type { get; set; }

		/// <summary>
		/// int, string, bool or long, as the type says; unused by groups.
		/// </summary>
		public object Value { get; set; }

		public bool Valid { get; set; }

		/// <summary>
		/// Child entries in the order they were added.
		/// </summary>
		public List<SGEntry> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// A missing entry, a group with no children or a value entry holding null.
		/// </summary>
		public static bool IsNullOrEmpty(SGEntry entry)
		{
			if (entry == null)
			{
				return true;
			}

			if (entry.Type == SGType.sgGroup)
			{
				return entry._items.Count == 0;
			}

			return entry.Value == null;
		}

		/// <summary>
		/// Drops the children and the value; name and type stay.
		/// </summary>
		public void Clear()
		{
			_items.Clear();
			Value = null;
		}

		/// <summary>
		/// First direct child with this name, or null.
		/// </summary>
		public SGEntry FindItem(string name)
		{
			foreach (SGEntry item in _items)
			{
				if (item.Name == name)
				{
					return item;
				}
			}

			return null;
		}

		/// <summary>
		/// Sets the child of that name, adding it when missing, and returns it.
		/// </summary>
		public SGEntry AddItem(string name, SGType type, object value)
		{
			SGEntry item = FindItem(name);

			if (item == null)
			{
				item = new SGEntry(name, type, value);
				_items.Add(item);
			}
			else
			{
				item.Type = type;
				item.Value = value;
				item.Valid = true;
			}

			return item;
		}

		/// <summary>
		/// Appends the entry as a child, even when one of the same name exists.
		/// </summary>
		public SGEntry AddItem(SGEntry entry)
		{
			if (entry != null)
			{
				_items.Add(entry);
			}

			return entry;
		}

		public bool RemoveItem(SGEntry entry)
		{
			return _items.Remove(entry);
		}

		/// <summary>
		/// Value of the named child, or defaultValue when there is no such child or it holds null.
		/// </summary>
		public object GetValue(string name, object defaultValue)
		{
			SGEntry item = FindItem(name);

			if (item == null || item.Value == null)
			{
				return defaultValue;
			}

			return item.Value;
		}

		/// <summary>
		/// Appends this entry's JSON to sb (a new builder when null) and returns the whole text of
		/// the builder.
		/// </summary>
		public string ToJson(StringBuilder sb)
		{
			if (sb == null)
			{
				sb = new StringBuilder();
			}

			WriteJson(sb);
			return sb.ToString();
		}

		private void WriteJson(StringBuilder sb)
		{
			sb.Append("{\"N\":");
			WriteString(sb, Name);
			sb.Append(",\"T\":");
			sb.Append(((int)Type).ToString(CultureInfo.InvariantCulture));
			sb.Append(",\"V\":");

			switch (Type)
			{
				case SGType.sgGroup:
					sb.Append('[');
					for (int i = 0; i < _items.Count; i++)
					{
						if (i > 0)
						{
							sb.Append(',');
						}
						_items[i].WriteJson(sb);
					}
					sb.Append(']');
					break;
				case SGType.sgInt:
					sb.Append(Convert.ToInt32(Value ?? 0, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
					break;
				case SGType.sgUInt64:
					sb.Append(Convert.ToInt64(Value ?? 0L, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
					break;
				case SGType.sgBool:
					sb.Append(Convert.ToBoolean(Value ?? false, CultureInfo.InvariantCulture) ? "true" : "false");
					break;
				default:
					WriteString(sb, Value == null ? string.Empty : Convert.ToString(Value, CultureInfo.InvariantCulture));
					break;
			}

			sb.Append('}');
		}

		private static void WriteString(StringBuilder sb, string text)
		{
			sb.Append('"').Append(text == null ? string.Empty : SimpleJSON.JSONNode.Escape(text)).Append('"');
		}
	}
}
