// Stand-in for the game's NewtonJsonSerializer (a JWT IJsonSerializer over Newtonsoft.Json).
using Newtonsoft.Json;

namespace JWT
{
	public class NewtonJsonSerializer : IJsonSerializer
	{
		public string Serialize(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}

		public T Deserialize<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
	}
}
