// Stand-in for the old JWT library's static JsonWebToken class (not in JWT 3.0.1): hands on to the package's JwtEncoder.
using JWT.Algorithms;

namespace JWT
{
	public static class JsonWebToken
	{
		public static IJsonSerializer JsonSerializer { get; set; } = new NewtonJsonSerializer();

		public static string Encode(object payload, string key, JwtHashAlgorithm algorithm)
		{
			IJwtAlgorithm alg = new HMACSHAAlgorithmFactory().Create(algorithm);
			return new JwtEncoder(alg, JsonSerializer, new JwtBase64UrlEncoder()).Encode(payload, key);
		}
	}
}
