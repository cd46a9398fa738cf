// Stand-in for the SimpleJSON library's JSONClass (own code): a JSON object, its members kept in insertion order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public class JSONClass : JSONNode
	{
		OrderedDictionary<string, JSONNode> m_Dict = new OrderedDictionary<string, JSONNode>();

		// A missing key reads as a placeholder that equals null and attaches itself when assigned into.
		public override JSONNode this[string aKey]
		{
			get
			{
				JSONNode n;
				return m_Dict.TryGetValue(aKey, out n) ? n : new JSONLazyCreator(this, aKey);
			}
			set { m_Dict[aKey] = value; }
		}

		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < m_Dict.Count ? m_Dict.GetAt(aIndex).Value : null; }
			set
			{
				if (aIndex >= 0 && aIndex < m_Dict.Count)
				{
					m_Dict.SetAt(aIndex, value);
				}
			}
		}

		public override int Count { get { return m_Dict.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return m_Dict.Values; } }

		// The members as key/value pairs, a copy safe to enumerate while the object changes.
		public Dictionary<string, JSONNode> GetChilds()
		{
			return new Dictionary<string, JSONNode>(m_Dict);
		}

		public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
		{
			return m_Dict.GetEnumerator();
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			m_Dict[aKey ?? Guid.NewGuid().ToString()] = aItem;
		}

		public override JSONNode Remove(string aKey)
		{
			JSONNode n;
			return m_Dict.Remove(aKey, out n) ? n : null;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			for (int i = 0; i < m_Dict.Count; i++)
			{
				if (ReferenceEquals(m_Dict.GetAt(i).Value, aNode))
				{
					m_Dict.RemoveAt(i);
					return aNode;
				}
			}
			return null;
		}

		internal override void Write(StringBuilder aSB)
		{
			aSB.Append('{');
			bool first = true;
			foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
			{
				if (!first)
				{
					aSB.Append(',');
				}
				first = false;
				WriteString(aSB, pair.Key);
				aSB.Append(':');
				pair.Value.Write(aSB);
			}
			aSB.Append('}');
		}

		internal override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Class);
			aWriter.Write(m_Dict.Count);
			foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
			{
				aWriter.Write(pair.Key);
				pair.Value.Serialize(aWriter);
			}
		}
	}
}
