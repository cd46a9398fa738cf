// Stand-in for the SimpleJSON library's JSON class (own code): the parse entry point.
namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			return JSONNode.Parse(aJSON);
		}
	}
}
