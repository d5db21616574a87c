// Stands in for galdaNex's MiniJSON (global MiniJSON.jsonEncode/jsonDecode), handed on to System.Text.Json:
// objects decode as Hashtable, arrays as ArrayList, whole numbers as long, other numbers as double; invalid
// JSON gives null.
using System.Collections;
using Fabric.Internal.ThirdParty.MiniJSON;

public static class MiniJSON
{
	public static string jsonEncode(object json)
	{
		return Json.Encode(json);
	}

	public static object jsonDecode(string json)
	{
		return Json.Decode(json, () => new Hashtable(), () => new ArrayList());
	}
}
