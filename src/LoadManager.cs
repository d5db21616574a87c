/*
 * Loads a JSON table from Resources at gameData/<DataType name>, unloads the text asset, and
 * returns an empty JSONObject when no such asset exists.
 */
using UnityEngine;
public class LoadManager  {
	public static JSONObject GetGamedata(DataType type)
	{
		TextAsset txtAsset = Resources.Load<TextAsset> ("gameData/" + type.ToString());
        if (txtAsset != null)
        {
            JSONObject json = new JSONObject(txtAsset.text);
            Resources.UnloadAsset(txtAsset);
            return json;
        }
		return new JSONObject();
	}
}
