using UnityEngine;

/// <summary>
/// A character spawned by a CharacterGroup and the object that shows it.
/// </summary>
public class CharacterListEntry
{
    public int characterID;
    public GameObject gameObject;
}
