// Stand-in for JsonFx: its two calls, handed on to System.Text.Json.
using System.Text.Json;

namespace JsonFx.Json {
	public static class JsonWriter {
		public static string Serialize(object value) => JsonSerializer.Serialize(value, value.GetType(), JsonReader.options);
	}

	public static class JsonReader {
		internal static JsonSerializerOptions options = new() { IncludeFields = true };
		public static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
	}
}
