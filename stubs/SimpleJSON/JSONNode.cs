// Stand-in for the SimpleJSON library's JSONNode (own code): base node; parse, print, conversions, binary form.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SimpleJSON
{
	public abstract class JSONNode
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public virtual JSONNode this[int aIndex] { get { return null; } set { } }
		public virtual JSONNode this[string aKey] { get { return null; } set { } }
		public virtual string Value { get { return ""; } set { SetData(value, JSONBinaryTag.Value); } }
		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }

		public virtual void Add(string aKey, JSONNode aItem) { }
		public virtual void Add(JSONNode aItem) { Add(null, aItem); }
		public virtual JSONNode Remove(string aKey) { return null; }
		public virtual JSONNode Remove(JSONNode aNode) { return aNode; }

		// Leaf values are stored as text plus a tag saying how to print and save them.
		internal virtual void SetData(string aData, JSONBinaryTag aTag) { }
		internal abstract void Write(StringBuilder aSB);
		internal abstract void Serialize(BinaryWriter aWriter);

		public virtual JSONArray AsArray { get { return this as JSONArray; } }
		public virtual JSONClass AsObject { get { return this as JSONClass; } }

		public int AsInt
		{
			get
			{
				int i;
				if (int.TryParse(Value, NumberStyles.Integer, Inv, out i))
				{
					return i;
				}
				// Text that is not a whole number is read as a double and truncated, so "2.7"
				// gives 2; SimpleJSON's AsInt gives 0 for it.
				return (int)AsDouble;
			}
			set { SetData(value.ToString(Inv), JSONBinaryTag.IntValue); }
		}

		public float AsFloat
		{
			get { float f; return float.TryParse(Value, NumberStyles.Float, Inv, out f) ? f : 0f; }
			set { SetData(value.ToString(Inv), JSONBinaryTag.FloatValue); }
		}

		public double AsDouble
		{
			get { double d; return double.TryParse(Value, NumberStyles.Float, Inv, out d) ? d : 0.0; }
			set { SetData(value.ToString("R", Inv), JSONBinaryTag.DoubleValue); }
		}

		public bool AsBool
		{
			get
			{
				bool b;
				double d;
				if (bool.TryParse(Value, out b))
				{
					return b;
				}
				// A number counts as true unless it is zero, so "0" gives false; SimpleJSON's
				// AsBool gives true for any non-empty text that is not a bool.
				if (double.TryParse(Value, NumberStyles.Float, Inv, out d))
				{
					return d != 0.0;
				}
				return !string.IsNullOrEmpty(Value);
			}
			set { SetData(value ? "true" : "false", JSONBinaryTag.BoolValue); }
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}

		public static implicit operator JSONNode(string s)
		{
			return new JSONData(s);
		}

		public static implicit operator string(JSONNode d)
		{
			return d == null ? null : d.Value;
		}

		// A missing key's placeholder equals null, as in SimpleJSON.
		public static bool operator ==(JSONNode a, object b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			bool aNull = ReferenceEquals(a, null) || a is JSONLazyCreator;
			bool bNull = b == null || b is JSONLazyCreator;
			return aNull && bNull;
		}

		public static bool operator !=(JSONNode a, object b)
		{
			return !(a == b);
		}

		#region Text
		// Empty, bare null or malformed text gives null, so callers' null checks catch bad replies.
		public static JSONNode Parse(string aJSON)
		{
			if (aJSON == null)
			{
				return null;
			}
			int i = 0;
			try
			{
				JSONNode node = ParseValue(aJSON, ref i);
				SkipWhite(aJSON, ref i);
				return i == aJSON.Length ? node : null;
			}
			catch (FormatException)
			{
				// SimpleJSON's own parser throws on some malformed text, such as unbalanced quotes
				// or extra closing brackets, where this one gives null.
				return null;
			}
		}

		static void SkipWhite(string s, ref int i)
		{
			while (i < s.Length && char.IsWhiteSpace(s[i]))
			{
				i++;
			}
		}

		static char Next(string s, ref int i)
		{
			SkipWhite(s, ref i);
			if (i >= s.Length)
			{
				throw new FormatException("JSON: unexpected end");
			}
			return s[i];
		}

		static void Expect(string s, ref int i, char c)
		{
			if (Next(s, ref i) != c)
			{
				throw new FormatException("JSON: expected '" + c + "' at " + i);
			}
			i++;
		}

		static JSONNode ParseValue(string s, ref int i)
		{
			char c = Next(s, ref i);
			if (c == '{')
			{
				JSONClass obj = new JSONClass();
				i++;
				if (Next(s, ref i) == '}')
				{
					i++;
					return obj;
				}
				while (true)
				{
					if (Next(s, ref i) != '"')
					{
						throw new FormatException("JSON: expected a key at " + i);
					}
					string key = ParseString(s, ref i);
					Expect(s, ref i, ':');
					JSONNode item = ParseValue(s, ref i);
					// A null member is left out, so reading it gives the placeholder that equals
					// null; SimpleJSON's parser keeps it as a value holding the text null.
					if (item != null)
					{
						obj.Add(key, item);
					}
					if (Next(s, ref i) == '}')
					{
						i++;
						return obj;
					}
					Expect(s, ref i, ',');
				}
			}
			if (c == '[')
			{
				JSONArray arr = new JSONArray();
				i++;
				if (Next(s, ref i) == ']')
				{
					i++;
					return arr;
				}
				while (true)
				{
					JSONNode item = ParseValue(s, ref i);
					arr.Add(item ?? new JSONData(""));
					if (Next(s, ref i) == ']')
					{
						i++;
						return arr;
					}
					Expect(s, ref i, ',');
				}
			}
			if (c == '"')
			{
				return new JSONData(ParseString(s, ref i));
			}
			int start = i;
			while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.'))
			{
				i++;
			}
			string word = s.Substring(start, i - start);
			int n;
			double d;
			if (word == "true" || word == "false")
			{
				return new JSONData(word, JSONBinaryTag.BoolValue);
			}
			if (word == "null")
			{
				return null;
			}
			if (int.TryParse(word, NumberStyles.Integer, Inv, out n))
			{
				return new JSONData(n.ToString(Inv), JSONBinaryTag.IntValue);
			}
			if (word.Length > 0 && double.TryParse(word, NumberStyles.Float, Inv, out d) && double.IsFinite(d))
			{
				return new JSONData(word, JSONBinaryTag.DoubleValue);
			}
			throw new FormatException("JSON: unexpected '" + word + "' at " + start);
		}

		static string ParseString(string s, ref int i)
		{
			StringBuilder sb = new StringBuilder();
			i++;
			while (true)
			{
				if (i >= s.Length)
				{
					throw new FormatException("JSON: unterminated string");
				}
				char c = s[i++];
				if (c == '"')
				{
					return sb.ToString();
				}
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (i >= s.Length)
				{
					throw new FormatException("JSON: unterminated string");
				}
				c = s[i++];
				switch (c)
				{
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						int code;
						if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, Inv, out code))
						{
							throw new FormatException("JSON: bad \\u escape at " + i);
						}
						sb.Append((char)code);
						i += 4;
						break;
					default: sb.Append(c); break;
				}
			}
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					default:
						if (c < ' ')
						{
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			sb.Append('"');
		}
		#endregion

		#region Binary
		public void SaveToStream(Stream aData)
		{
			BinaryWriter w = new BinaryWriter(aData, Encoding.UTF8, true);
			Serialize(w);
			w.Flush();
		}

		public void SaveToFile(string aFileName)
		{
			using (FileStream f = File.Create(aFileName))
			{
				SaveToStream(f);
			}
		}

		public string SaveToBase64()
		{
			using (MemoryStream m = new MemoryStream())
			{
				SaveToStream(m);
				return Convert.ToBase64String(m.ToArray());
			}
		}

		public static JSONNode LoadFromStream(Stream aData)
		{
			using (BinaryReader r = new BinaryReader(aData, Encoding.UTF8, true))
			{
				return Deserialize(r);
			}
		}

		public static JSONNode LoadFromFile(string aFileName)
		{
			using (FileStream f = File.OpenRead(aFileName))
			{
				return LoadFromStream(f);
			}
		}

		public static JSONNode LoadFromBase64(string aBase64)
		{
			using (MemoryStream m = new MemoryStream(Convert.FromBase64String(aBase64)))
			{
				return LoadFromStream(m);
			}
		}

		static JSONNode Deserialize(BinaryReader r)
		{
			JSONBinaryTag tag = (JSONBinaryTag)r.ReadByte();
			switch (tag)
			{
				case JSONBinaryTag.Array:
					JSONArray arr = new JSONArray();
					for (int n = r.ReadInt32(); n > 0; n--)
					{
						arr.Add(Deserialize(r));
					}
					return arr;
				case JSONBinaryTag.Class:
					JSONClass obj = new JSONClass();
					for (int n = r.ReadInt32(); n > 0; n--)
					{
						string key = r.ReadString();
						obj.Add(key, Deserialize(r));
					}
					return obj;
				case JSONBinaryTag.Value: return new JSONData(r.ReadString());
				case JSONBinaryTag.IntValue: return new JSONData(r.ReadInt32().ToString(Inv), tag);
				case JSONBinaryTag.DoubleValue: return new JSONData(r.ReadDouble().ToString("R", Inv), tag);
				case JSONBinaryTag.BoolValue: return new JSONData(r.ReadBoolean() ? "true" : "false", tag);
				case JSONBinaryTag.FloatValue: return new JSONData(r.ReadSingle().ToString(Inv), tag);
				default: throw new FormatException("JSON: unknown binary tag " + (int)tag);
			}
		}
		#endregion
	}
}
