// Stands in for Fabric's bundled MiniJSON (Fabric.Internal.ThirdParty.MiniJSON.Json), handed on to
// System.Text.Json: objects decode as Dictionary<string,object>, arrays as List<object>, whole numbers as long,
// other numbers as double; invalid JSON gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Fabric.Internal.ThirdParty.MiniJSON
{
	/// <summary>
	/// Decodes by walking a parsed JsonDocument into containers made by the given factories, so a
	/// repeated key keeps its last value, and encodes with System.Text.Json's relaxed escaping.
	/// </summary>
	public static class Json
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static object Deserialize(string json)
		{
			return Decode(json, () => new Dictionary<string, object>(), () => new List<object>());
		}

		public static string Serialize(object obj)
		{
			return Encode(obj);
		}

		internal static object Decode(string json, Func<IDictionary> newObject, Func<IList> newArray)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return Read(doc.RootElement, newObject, newArray);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		internal static string Encode(object obj)
		{
			return JsonSerializer.Serialize(obj, options);
		}

		static object Read(JsonElement e, Func<IDictionary> newObject, Func<IList> newArray)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					IDictionary dict = newObject();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Read(p.Value, newObject, newArray);
					return dict;
				case JsonValueKind.Array:
					IList list = newArray();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item, newObject, newArray));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}
	}
}
