// Stand-in for the SimpleJSON library's JSONLazyCreator (own code): a missing key's placeholder; equals null, attaches when assigned into.
using System.IO;
using System.Text;

namespace SimpleJSON
{
	internal class JSONLazyCreator : JSONNode
	{
		JSONNode m_Node;
		string m_Key;

		public JSONLazyCreator(JSONNode aNode, string aKey = null)
		{
			m_Node = aNode;
			m_Key = aKey;
		}

		T Set<T>(T aVal) where T : JSONNode
		{
			if (m_Key == null)
			{
				m_Node.Add(aVal);
			}
			else
			{
				m_Node[m_Key] = aVal;
			}
			return aVal;
		}

		public override JSONNode this[int aIndex]
		{
			get { return new JSONLazyCreator(this); }
			set { Set(new JSONArray()).Add(value); }
		}

		public override JSONNode this[string aKey]
		{
			get { return new JSONLazyCreator(this, aKey); }
			set { Set(new JSONClass())[aKey] = value; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			Set(new JSONClass()).Add(aKey, aItem);
		}

		public override void Add(JSONNode aItem)
		{
			Set(new JSONArray()).Add(aItem);
		}

		/// <summary>
		/// Reading AsInt, AsFloat, AsDouble or AsBool attaches nothing here, unlike SimpleJSON,
		/// whose placeholder adds the default value to its parent.
		/// </summary>
		public override JSONArray AsArray { get { return Set(new JSONArray()); } }
		public override JSONClass AsObject { get { return Set(new JSONClass()); } }

		internal override void SetData(string aData, JSONBinaryTag aTag)
		{
			Set(new JSONData(aData, aTag));
		}

		internal override void Write(StringBuilder aSB)
		{
		}

		internal override void Serialize(BinaryWriter aWriter)
		{
			new JSONData("").Serialize(aWriter);
		}
	}
}
