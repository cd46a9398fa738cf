// Stand-in for the SimpleJSON library's JSONBinaryTag (own code): the tag byte before each node in the binary form.
namespace SimpleJSON
{
	public enum JSONBinaryTag
	{
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7
	}
}
