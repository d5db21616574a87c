/*
 * Fills one map-unlock mission row in the UI. Show takes a map-unlock entry and a mission index,
 * reads that mission's id and requirement array, and puts the localized text built by
 * GetMissionText into the label. Both methods read the saved progress for the mission id, where
 * -100 marks a finished mission. Show uses that progress to swap the complete and incomplete
 * images and set isComplete. GetMissionText reads the mapUnlock field, so Show stores the entry
 * before calling it.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapMissionShow : MonoBehaviour {
	public Text mapMissionText;
	public GameObject completeImage;
	public GameObject unCompleteImage ;
	public bool isComplete ;//标示是否已经完成


	private MapUnlockData.MapUnlock mapUnlock;
	/// <summary>
	/// The same index selects both the mission id and its requirement array, so the two describe
	/// one mission.
	/// </summary>
	public void Show (MapUnlockData.MapUnlock mapUnlock,int index)
	{
		this.mapUnlock = mapUnlock;
		int missionId = mapUnlock.GetMapMissionIdByIndex( index );
		print ("mapMissionId = " + missionId);
		
		int[] missionRequirement =  mapUnlock.GetMapMissionRequirementByIndex( index );

		//------显示文字----------
		mapMissionText.text = GetMissionText (missionId, missionRequirement);

		//-------是否已经完成----------
		int progress = (int)CLsaveData_tw.Instance.GetMapMissionsProgress( missionId );
		// -100 is the saved-progress marker for a finished mission; any other value counts as
		// unfinished, even one at or above the target.
		if (progress == -100)//已经完成了
		{
			completeImage.SetActive( true );
			unCompleteImage.SetActive( false );

			//存储该进度
			isComplete = true;
		}
		else//没有完成
		{
			completeImage.SetActive( false );
			unCompleteImage.SetActive( true );

			isComplete = false;
		}

	}

	/// <summary>
	/// Looks up the mission type's label key by id, which must be a key of the dictionary, and
	/// localizes it. It then fills the label's placeholders in a way chosen by the id and appends a
	/// progress suffix whose target is the last requirement element.
	/// </summary>
	private string GetMissionText(int missionId, int[] missionRequirement) //返回任务用的字符串
	{
		string missionText = GameManager.GetInstance().mapMissionData.mapMissionaTypesDic[missionId].editorLable;
		missionText = SmartLocalization.LanguageManager.Instance.GetTextValue (missionText);

		int progress = (int)CLsaveData_tw.Instance.GetMapMissionsProgress( missionId );



		//拼凑任务的文字
		if (missionId == 80000) {//多少个地图的任务
			missionText = string.Format (missionText, missionRequirement [0]);
		} else if (missionId == 80001) {//指定地形跑了多少米任务
			GroundData.GroundType groundType = GameManager.GetInstance ().groundData.groundTypesDic [missionRequirement [0]];
			// The ground name gets a suffix from the map id: id 0 gives 1, id 1 gives 2 and id 2
			// gives 0, repeating every three maps.
			string groundName = SmartLocalization.LanguageManager.Instance.GetTextValue (groundType.nameKey) + (mapUnlock.id+1)%3;
			missionText = string.Format (missionText, groundName, missionRequirement [1]);
		} else if (missionId == 80002) {//连续x米不掉下铁轨
			missionText = string.Format (missionText, missionRequirement [0]);
		} else if (missionId == 80003) {//拿到x个奖励
			missionText = string.Format (missionText, missionRequirement [0]);
		} else if (missionId == 80004) {//跑了x米
			missionText = string.Format (missionText, missionRequirement [0]);
		} else if (missionId == 80005) {//某某火车跑了多少米
			print ("trainId = " + missionRequirement [0]);
			TrainTypes.TrainType trainType = GameManager.GetInstance ().trainTypes.trainTypesDic [missionRequirement [0]];
			string trainName = SmartLocalization.LanguageManager.Instance.GetTextValue (trainType.trainNameKey);
			missionText = string.Format (missionText, trainName, missionRequirement [1]);
		} else {
			missionText = null;
			print ("what's happen");
		}

		//拼凑任务的英文任务进度
		int length = missionRequirement.Length;
		// Example: requirement {3, 500} with progress 120 gives "(120/500)", and a finished
		// mission shows "(500/500)"; the array needs at least one element for length - 1 to be a
		// valid index.
		if (progress == -100) {//已经完成了
			missionText = missionText + "(" + missionRequirement [length - 1] + "/" + missionRequirement [length - 1] + ")";
		}else {
			missionText = missionText + "(" + progress + "/" + missionRequirement [length - 1] + ")";
		}

		return missionText;

	}

}
