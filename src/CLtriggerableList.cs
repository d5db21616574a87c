using System.Collections.Generic;
using UnityEngine;

public class CLtriggerableList : MonoBehaviour {

  public enum e_type {Doors}

  struct triggerableListEntry
  {
   public GameObject gameObject;
   public e_type type;
   public float z;
  }

  List<triggerableListEntry> triggerableList;

	// Use this for initialization
	void Start () {
    triggerableList = new List<triggerableListEntry>(10);
	}
	
	public void Add(GameObject gameObject, e_type type){
    triggerableListEntry newEntry = new triggerableListEntry();
    newEntry.gameObject = gameObject;
    newEntry.type = type;
    newEntry.z = gameObject.transform.position.z;

    // Keeps the list sorted by z ascending; equal z inserts before existing entries.
    for(int i = 0; i < triggerableList.Count; i++){
      if(newEntry.z <= triggerableList[i].z){
        triggerableList.Insert(i, newEntry);
        return;
      }
    }

    //If we got here, it's the latest in the track
    triggerableList.Add(newEntry);
  }

  public void Remove(GameObject gameObject){
    triggerableList.RemoveAll(
      delegate(triggerableListEntry tle){
        return tle.gameObject == gameObject;
      }
    );
  }

  //Going to assume the first one in the list is the closest
  public GameObject PopNext(e_type type){
    for(int i = 0; i < triggerableList.Count; i++){
      triggerableListEntry entry = triggerableList[i];
      if(entry.type == type){
        triggerableList.Remove(entry);
        return entry.gameObject;
      }
    }

    return null;
  }
}
