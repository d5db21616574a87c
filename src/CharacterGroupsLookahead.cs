using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the upcoming character groups in the order they were added, each tagged with the track
/// section where it spawns; callers add them in rising section order.
/// </summary>
public class CharacterGroupsLookahead : MonoBehaviour
{
	struct CharacterGroupListEntry
	{
		public CharacterGroup characterGroup;
		public int trackSectionNum;
	};

	List<CharacterGroupListEntry> characterGroupList;

	public void Reset()
	{
		// Must be called before any other method, since the list is only created here.
		characterGroupList = new List<CharacterGroupListEntry>(10);
	}

	public int GetFirstCharacterGroupTrackSectionNum()
	{
		// An empty list reports a section number far beyond any real one, so "first group is
		// before X" checks come out false.
		if (characterGroupList.Count > 0)
			return characterGroupList[0].trackSectionNum;
		else
			return 999999999;
	}

	public void AddCharacterGroupAtTrackSection(CharacterGroup characterGroup, int trackSectionNum)
	{
		// if the new character group is the same, and is within 2 track sections of the last character group
		// then don't spawn it as it will cause spawning already in progress problems
		int last = characterGroupList.Count;
		
		if(last>0)
		{
			CharacterGroupListEntry lastEntry = characterGroupList[last-1];
			// Example: the same group at section 10 and then at 12 is dropped, but at 13 it is
			// added.
			if (lastEntry.characterGroup == characterGroup && lastEntry.trackSectionNum >= trackSectionNum - 2)
				return;
		}
		
		CharacterGroupListEntry newEntry;
		newEntry.characterGroup = characterGroup;
		newEntry.trackSectionNum = trackSectionNum;
		characterGroupList.Add(newEntry);
	}

	public void RemoveAllCharacterGroupsBeforeTrackSection(int trackSectionNum)
	{
		// Because we should always have enough lookahead, we can just start scanning at the beginning
		int p = 0;
		// Stops at the first entry at or past the section, so this relies on entries being sorted
		// by section.
		while (p < characterGroupList.Count && characterGroupList[p].trackSectionNum < trackSectionNum)
			p += 1;

		if (p > 0)
		{
			if (p > 0)
				characterGroupList.RemoveRange(0, p);
		}
	}

	public void RemoveAllCharacterGroupsFromTrackSection(int trackSectionNum)
	{
		// Removes the first entry at or past the section and everything after it, again relying on
		// sorted order.
		for (int p = 0; p < characterGroupList.Count; p++)
		{
			if (characterGroupList[p].trackSectionNum >= trackSectionNum)
			{
				characterGroupList.RemoveRange(p, characterGroupList.Count - p);
				return;
			}
		}

	}

	public void RemoveCharacterGroup(CharacterGroup characterGroup)
	{
		characterGroupList.RemoveAll(cgle => cgle.characterGroup == characterGroup);
	}
}
