/*
 * JToken helpers reading a value at a JSON path, or a default when no token matches; GetOneOf
 * tries its paths in order and converts the first hit.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class SerializationUtils {
	public static T Get<T>(this JToken _token, string path, T def = default(T)) {
		JToken x = _token.SelectToken(path);
		if(x != null) {
			return x.Value<T>();
		} else {
			return def;
		}
	}

	public static T GetOneOf<T>(this JToken _token, T def, params string[] paths) {
		for(int i = 0; i < paths.Length; i++) {
			var x = _token.SelectToken(paths[i]);
			if(x != null) {
				return x.Value<T>();
			}
		}
		return def;
	}
}
