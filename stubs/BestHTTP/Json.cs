// Stand-in for BestHTTP's JSON helper (BestHTTP.JSON.Json): Encode / Decode with the same shapes as
// MiniJSON (Dictionary<string, object>, List<object>, long, double, bool, string); it hands on to
// the MiniJSON stand-in.
namespace BestHTTP.JSON
{
	public static class Json
	{
		/// <summary>Null when the text is not JSON.</summary>
		public static object Decode(string json)
		{
			return MiniJSON.Json.Deserialize(json);
		}

		public static string Encode(object obj)
		{
			return MiniJSON.Json.Serialize(obj);
		}
	}
}
