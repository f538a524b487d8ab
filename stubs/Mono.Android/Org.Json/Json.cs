// Stand-in for Android (Mono.Android): the Org.Json surface the app calls, over System.Text.Json.
using System;
using System.Text.Json;

namespace Org.Json
{
	public class JSONObject : Java.Lang.Object
	{
		public JSONObject (string json)
		{
			try {
				// Stricter than Android's lenient org.json parser.
				Root = JsonDocument.Parse (json).RootElement;
			} catch (JsonException e) {
				throw new JSONException (e.Message);
			}
			if (Root.ValueKind != JsonValueKind.Object)
				throw new JSONException ("Value is not a JSONObject");
		}

		internal JsonElement Root { get; }
		public override string ToString () => Root.GetRawText ();
	}

	public class JSONException : Java.Lang.Exception
	{
		public JSONException (string message) : base (message) { }
	}
}
