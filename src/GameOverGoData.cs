/*
 * Builds one GameOverGo for each element of the gameovergo game data when the component wakes, and
 * indexes each entry by its id so it can be looked up by GoType.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameOverGoData : MonoBehaviour {
	public GameOverGo[] gameOverGoDatas;
	public Dictionary<GoType,GameOverGo> gameOverGoDatasDir = new Dictionary<GoType, GameOverGo>();

	void Awake () {
		JSONObject json = LoadManager.GetGamedata (DataType.gameovergo);
		List<JSONObject> jsonList = json.GetListValue ();

		gameOverGoDatas = new GameOverGo[jsonList.Count];
		//go through list to get data
		for (int i = 0; i < jsonList.Count; i++)
		{
			gameOverGoDatas[i] = new GameOverGo();
			gameOverGoDatas[i].DeserializeData(jsonList[i]);
			// Two entries with the same id make Dictionary.Add throw.
			gameOverGoDatasDir.Add (gameOverGoDatas [i].id, gameOverGoDatas [i]);
		}
	}
	[System.Serializable]
	public class GameOverGo
	{
			public GoType id;
			public string bodyName;

			public void DeserializeData(JSONObject json)
			{
				id = (GoType)(int.Parse(json.GetString("id", string.Empty)));
				bodyName = json.GetString("body",string.Empty);
			}
	}
	public enum GoType
	{
		/// <summary>
		/// The members after the first count up by one, so missionRewardCost is 90001 and
		/// newTrainCanBuy is 90009.
		/// </summary>
		newMapExplor = 90000,
		missionRewardCost,
		trainUpLevel,
		newPassangers,
		changeMission,
		upkeepTrain,
		stationOpen,
		againNewMisson,
		chooseStartMap,
		newTrainCanBuy,
	}
}
