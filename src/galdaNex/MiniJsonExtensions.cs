/*
 * Extension methods that delegate to MiniJSON, encoding Hashtables or string dictionaries and
 * decoding text into ArrayList or Hashtable.
 */
using System.Collections;
using System.Collections.Generic;


namespace galdaNex
{
	public static class MiniJsonExtensions
	{
		#region serialization
		public static string toJson (this Hashtable obj)
		{
			return MiniJSON.jsonEncode(obj);
		}


		public static string toJson (this Dictionary<string, string> obj)
		{
			return MiniJSON.jsonEncode(obj);
		}
		#endregion


		#region deserialization
		public static ArrayList arrayListFromJson (this string json)
		{
			// The "as" cast yields null when the top-level JSON value is of another kind.
			return MiniJSON.jsonDecode(json) as ArrayList;
		}


		public static Hashtable hashtableFromJson (this string json)
		{
			return MiniJSON.jsonDecode(json) as Hashtable;
		}
		#endregion
	}
}
