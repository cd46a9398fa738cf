// Stand-in for the SimpleJSON library's JSONArray (own code): an ordered list of nodes.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public class JSONArray : JSONNode
	{
		List<JSONNode> m_List = new List<JSONNode>();

		// An index out of range reads as a placeholder and writes as an append (so [-1] appends).
		public override JSONNode this[int aIndex]
		{
			get { return aIndex >= 0 && aIndex < m_List.Count ? m_List[aIndex] : new JSONLazyCreator(this); }
			set
			{
				if (aIndex >= 0 && aIndex < m_List.Count)
				{
					m_List[aIndex] = value;
				}
				else
				{
					m_List.Add(value);
				}
			}
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this); }
			set { m_List.Add(value); }
		}

		public override int Count { get { return m_List.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return m_List; } }

		public IEnumerator<JSONNode> GetEnumerator()
		{
			return m_List.GetEnumerator();
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			m_List.Add(aItem);
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			m_List.Remove(aNode);
			return aNode;
		}

		internal override void Write(StringBuilder aSB)
		{
			aSB.Append('[');
			for (int i = 0; i < m_List.Count; i++)
			{
				if (i > 0)
				{
					aSB.Append(',');
				}
				m_List[i].Write(aSB);
			}
			aSB.Append(']');
		}

		internal override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			foreach (JSONNode n in m_List)
			{
				n.Serialize(aWriter);
			}
		}
	}
}
