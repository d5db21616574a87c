using UnityEngine;

/// <summary>
/// Holding these references makes the assets load together with the scene.
/// </summary>
public class PreloadList : MonoBehaviour
{
	public Object[] preloadObjects;
}
