// Stand-in for the SimpleJSON library's JSONData (own code): a leaf value (text, number or bool) kept as its text.
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public class JSONData : JSONNode
	{
		string m_Data;
		JSONBinaryTag m_Tag;

		public JSONData(string aData) : this(aData, JSONBinaryTag.Value)
		{
		}

		internal JSONData(string aData, JSONBinaryTag aTag)
		{
			SetData(aData, aTag);
		}

		public override string Value
		{
			get { return m_Data; }
			set { SetData(value, JSONBinaryTag.Value); }
		}

		internal override void SetData(string aData, JSONBinaryTag aTag)
		{
			m_Data = aData ?? "";
			m_Tag = aTag;
		}

		/// <summary>
		/// Numbers and bools are written bare here, but SimpleJSON's JSONData puts every value in
		/// quotes, so 5 prints as "5" there.
		/// </summary>
		internal override void Write(StringBuilder aSB)
		{
			if (m_Tag == JSONBinaryTag.Value)
			{
				WriteString(aSB, m_Data);
			}
			else
			{
				aSB.Append(m_Data);
			}
		}

		internal override void Serialize(BinaryWriter aWriter)
		{
			aWriter.Write((byte)m_Tag);
			switch (m_Tag)
			{
				case JSONBinaryTag.IntValue: aWriter.Write(AsInt); break;
				case JSONBinaryTag.DoubleValue: aWriter.Write(AsDouble); break;
				case JSONBinaryTag.BoolValue: aWriter.Write(AsBool); break;
				case JSONBinaryTag.FloatValue: aWriter.Write(AsFloat); break;
				default: aWriter.Write(m_Data); break;
			}
		}
	}
}
