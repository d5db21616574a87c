using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Component on CharacterTypes prefab
/// </summary>
public class CharacterTypes : MonoBehaviour
{
	[System.Serializable]
	public class CharacterType : Item
	{
		public string editorName;
		public string nameKey;
		public GameObject prefab;

		// TMP
		public bool enabled;
		public float probability;

		public CharacterRule[] rules;

		// Editor only
		public bool expandInEditor;

		public byte quality;

		/// <summary>
		/// Numeric fields arrive as strings and are parsed with the invariant culture; a malformed
		/// value throws. Each rule is a float list of type, parameter and scale, in that order.
		/// </summary>
		public void DeserializeData(JSONObject json)
		{			
			
			editorName = json.GetString("Editor Name");
			nameKey =  json.GetString("Name Key");	
			probability = float.Parse(json.GetString("probability"), CultureInfo.InvariantCulture);	
			enabled = int.Parse(json.GetString("enabled"))==1;
			quality = byte.Parse(json.GetString("quality"));


			List<JSONObject> ruleData = json.GetList("rules");
			rules = new CharacterRule[ruleData.Count];
			for(int i=0;i<ruleData.Count;i++)
			{
				List<float> rd = ruleData[i].GetListFloat();
				rules[i] = new CharacterRule();
				// The rule type is stored as a float and truncated to the enum value.
				rules[i].ruleType = (e_characterRuleType) rd[0];
				rules[i].ruleParam = rd[1];
				rules[i].probabilityScale = rd[2];
			}
		}
	}

	[System.Serializable]
	public class CharacterPair
	{
		public int index1;
		public int index2;
		public bool alwaysAvailable;

		public void DeserializeData(JSONObject json)
		{			
			index1 = int.Parse(json.GetString("index1"));
			index2 = int.Parse(json.GetString("index2"));
			alwaysAvailable = int.Parse(json.GetString("alwaysAvailable")) == 1;
		}
	}

	[System.Serializable]
	public class CharacterRule
	{
		public e_characterRuleType ruleType;
		public float ruleParam;
		public float probabilityScale;
	}

	public CharacterType[] characterTypes;

	public CharacterPair[] characterPairs;

	public enum e_characterRuleType
	{
		CurrentDistanceLessThan,	// less
		CurrentDistanceMoreThan,	// more
		BestDistanceLessThan,		// less
		BestDistanceMoreThan,		// more
		TotalDistanceLessThan,		// less
		TotalDistanceMoreThan,		// more
		TotalGamesPlayedLessThan,	// less
		TotalGamesPlayedMoreThan,	// more
		TargetHasTag,				// These two can be trouble
		TargetDoesNotHaveTag,		// as it means more hand-coded character groups
		Unlocked,
		NotUnlocked
	}

	#region Datas
	/// <summary>
	/// Returns the index of the first pair that holds the character in either slot, or -1 if none
	/// does.
	/// </summary>
	public int GetCharcterIdToCharacterPair(int charcterId)
	{
		for(int i=0; i<characterPairs.Length; i++)
		{
			if(characterPairs[i].index1 == charcterId || characterPairs[i].index2 == charcterId)
			{
				return i;
			}
		}
		return -1;
	}
	public int GetCharcterIdToCharacterPair(int charcterId, out CharacterPair cp)
	{
		for(int i=0; i<characterPairs.Length; i++)
		{
			if(characterPairs[i].index1 == charcterId || characterPairs[i].index2 == charcterId)
			{
				cp = characterPairs[i];
				return i;
			}
		}
		cp = null;
		return -1;
	}
    #endregion

	void Awake()
	{
        // Entries are matched to the serialized characterTypes by position. Extra data entries, or
        // extra array slots, are left untouched.
        JSONObject characterTypesJson = LoadManager.GetGamedata(DataType.characterTypes);

        List<JSONObject> dataList = characterTypesJson.GetListValue();
        for (int i = 0; i < characterTypes.Length && i < dataList.Count; i++)
        {
            characterTypes[i].DeserializeData(dataList[i]);
            // The item ID is the array index, which is why other methods can index characterTypes
            // by ItemID.
            characterTypes[i].InitItem(ItemsType.Character, i, 1);
        }

        JSONObject characterPairsJson = LoadManager.GetGamedata(DataType.characterPairs);

        List<JSONObject> characterPairsDataList = characterPairsJson.GetListValue();
        // Pairs are rebuilt from the data on every Awake, replacing whatever was serialized.
        characterPairs = new CharacterPair[characterPairsDataList.Count];
        for (int i = 0; i < characterPairsDataList.Count; i++)
        {
            characterPairs[i] = new CharacterPair();
            characterPairs[i].DeserializeData(characterPairsDataList[i]);
        }
    }

	Dictionary<int,float> lastSpawnZ;

	public void Reset()
	{		
		// Clears the per-character last spawn positions so that a new run starts with no spawn
		// penalties.
		if (lastSpawnZ == null)
		{
			var numCharacterTypes = characterTypes.Length;
			lastSpawnZ = new Dictionary<int, float>(numCharacterTypes);
		}
		else
		{
			lastSpawnZ.Clear();
		}
	}

	public int GetNumCharacterTypes()
	{		
		return characterTypes.Length;
	}
	
	public string GetCharacterName(int characterID)
	{
		CharacterType ct = characterTypes[characterID];
		return SmartLocalization.LanguageManager.Instance.GetTextValue(ct.nameKey);
	}
	
	public GameObject GetCharacterPrefab(int characterID)
	{		
		return characterTypes[characterID].prefab;
	}

	public CharacterType GetCharacterTypeByItemId(int itemId){
		return characterTypes [itemId];
	}

	/// <summary>
	/// Picks pairs at random until both characters have been dropped off at least once or the pair
	/// is always available. If no pair qualifies, this loops forever.
	/// </summary>
	public void ChooseHandCarCharacterPair(out GameObject characterPrefab1, out GameObject characterPrefab2, int trySelectCharaterId = -1)
	{
		// See if our target can be found
		int c1;
		int c2;
		bool alwaysAvailable;
		bool d1;
		bool d2;
		bool found = false;
		
		do
		{
			int selectElem = UnityEngine.Random.Range(0, characterPairs.Length);

			// The requested character's pair is tried only on the first pass; later passes are
			// purely random.
			if(!found && trySelectCharaterId != -1){
				found = true;
				int cpIndex = GetCharcterIdToCharacterPair( trySelectCharaterId );
				if(cpIndex != -1)
					selectElem = cpIndex;
			}
			

			c1 = characterPairs[selectElem].index1;
			c2 = characterPairs[selectElem].index2;
			
			alwaysAvailable = characterPairs[selectElem].alwaysAvailable;
			d1 = CLsaveData.GetInstance().GetPassengerTimesDroppedOff(c1) > 0;
			d2 = CLsaveData.GetInstance().GetPassengerTimesDroppedOff(c2) > 0;
			
		} while ( !(d1 && d2) && !alwaysAvailable );
		
		
		Debug.Log("Chose characters " + c1 + " (" + characterTypes[c1].editorName  
			+ ") and " + c2 + " (" + characterTypes[c2].editorName + ")");
		
		characterPrefab1 = characterTypes[c1].prefab;
		characterPrefab2 = characterTypes[c2].prefab;
	}

	public GameObject ChooseRandomCharacterPrefab(CharacterGroup target, out int characterID)
	{		
		// The traditional way of doing things is to base probability on an integer count of
		// the number of tickets that a character is entered into the raffle with, plus various
		// per-character exceptions - didn't work because different probabilities required different
		// numbers of tickets, and also, didn't work in general because you couldn't express things
		// like two times more likely or an exponential probability curve.
		
		// We are now using a rule based approach, where each character has a base probability,
		// (because without this, you need a lot of extra configuration, where many characters would
		// need to specify the same probability in the common case), and then a set of rules which
		// will modify (relative to 1) that probability based on game / player state. (The probability
		// of each character is only used relative to other characters in the run, so a typical value
		// scaling a probability could be 2, or 10, for instance.)
		
		// The algorithm is simply to construct an array of probability values, totting up the total
		// probability at the same time. To choose a character, pick a random number between zero and
		// total, and compute all probabilities again, excluding choosing that character, until we exceed
		// the random number - that character is the chosen one.

		var currentDistance = target.transform.position.z;
		// Only the passengers of the current ground type take part. probabilityMap is indexed by
		// position in that list, not by item ID.
		int[] id = GameManager.GetInstance().mapUnlockData.GetMapAllPassengers(Game.GetInstance().GetCurrentGroundType().unlockID, true);
        CharacterTypes.CharacterType[] characterTypes = IdsConvertCharcterTypes( id );
		var probabilityMap = new float[id.Length];
		
		float totalProbability = 0.0f;
		var index = 0;
		foreach (var characterType in characterTypes)
		{		
			probabilityMap[index] = 0;
			if (characterType.enabled) // TMP
			{
				float p = characterType.probability;
				
				foreach (CharacterRule rule in characterType.rules)
				{
					switch (rule.ruleType)
					{
					case CharacterTypes.e_characterRuleType.CurrentDistanceLessThan:
						if (currentDistance  < rule.ruleParam)
							p = p * rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.CurrentDistanceMoreThan:
						if (currentDistance  >= rule.ruleParam)
							p = p * rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.BestDistanceLessThan:
						if (CLsaveData.GetInstance().bestScore  < rule.ruleParam)
							p = p * rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.BestDistanceMoreThan:
						if (CLsaveData.GetInstance().bestScore  >= rule.ruleParam)
							p = p * rule.probabilityScale;
						break;

					case CharacterTypes.e_characterRuleType.TotalDistanceLessThan:
						if (CLsaveData.GetInstance().totalDistanceTravelledForward  < rule.ruleParam)
							p = p * rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.TotalDistanceMoreThan:
						if (CLsaveData.GetInstance().totalDistanceTravelledForward  >= rule.ruleParam)
							p = p * rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.TotalGamesPlayedLessThan:
						if (CLsaveData.GetInstance().totalGamesPlayed  < rule.ruleParam)
							p = p * rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.TotalGamesPlayedMoreThan:
						if (CLsaveData.GetInstance().totalGamesPlayed  >= rule.ruleParam)
							p = p * rule.probabilityScale;
						break;
					
					case CharacterTypes.e_characterRuleType.TargetHasTag:
						// For the tag rules, ruleParam holds the tag enum value stored as a float.
						var taghas = (CharacterGroup.e_characterGroupTag)rule.ruleParam;
						if (target.HasTag(taghas))
							p *= rule.probabilityScale;
						break;

					case CharacterTypes.e_characterRuleType.TargetDoesNotHaveTag:
						var tag = (CharacterGroup.e_characterGroupTag)rule.ruleParam;
						if (!target.HasTag(tag))
							p *= rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.Unlocked:
						var cidUnlocked = (int)rule.ruleParam;
						if (CLsaveData.GetInstance().IsUnlocked(cidUnlocked))
							p = p * rule.probabilityScale;
						break;
						
					case CharacterTypes.e_characterRuleType.NotUnlocked:
						var cidNotUnlocked = (int)rule.ruleParam;
						if (!CLsaveData.GetInstance().IsUnlocked(cidNotUnlocked))
							p = p * rule.probabilityScale;
						break;
						
					default:
						Debug.LogError("Unknown rule type");
						break;
					}
				}
				
				float previousSpawnZ;
				// The stored value is the z position of the last spawn, not a time. A repeat
				// within 2 units scales by 0.0001, within 30 by 0.01, within 60 by 0.1.
				var canFind = lastSpawnZ.TryGetValue(characterType.ItemID, out previousSpawnZ);
				if (canFind)
				{
					float spawnDistance = currentDistance - previousSpawnZ;
					if (spawnDistance < 2.0f)
						p *= 0.0001f; 
					else if (spawnDistance < 30.0f)
						p *= 0.01f;
					else if (spawnDistance < 60.0f)
						p *= 0.1f;
				} 
				
				probabilityMap [index] = p;
				totalProbability += p;
			}
			
			++index;
		}

		// Choose a random character
		float target_selection = UnityEngine.Random.Range(0, totalProbability);

		float sum = 0;
		index = 0;
		// Walks the running total until it reaches the random value. Example: weights 1, 3 and
		// total 4 with a draw of 2.5 give the second character.
		for (; index < characterTypes.Length; index++)
		{
			float thisProb = probabilityMap[index];
			
			// Disabled characters and characters with zero weight are skipped, so they can never
			// be chosen.
			if (thisProb > 0)
			{
				if (target_selection <= (sum + thisProb))
				{	
					// Found our character, return
					characterID = characterTypes[index].ItemID;
					lastSpawnZ[characterID] = currentDistance;
					return characterTypes[index].prefab;
				}
				else
				{
					sum += thisProb;
				}
			}
		}
		
		// some error occurred

		Debug.LogError("No valid character available!");
		// Fallback when every weight is zero, or the map has no open passengers: item 0.
		characterID = 0;
		lastSpawnZ[characterID] = currentDistance;
		return this.characterTypes[0].prefab;
	}

	public CharacterType[] IdsConvertCharcterTypes(int[] ids)
	{
		CharacterType[] cts = new CharacterType[ids.Length];
		for (int i=0; i<ids.Length; i++) {
			cts[i] = characterTypes[ ids[i] ];
		}
		return cts;
	}
}
