using UnityEngine;

public class PostRender : MonoBehaviour
{
	/// <summary>
	/// Runs after this camera renders, so the debug drawing lands on top of its image.
	/// </summary>
	void OnPostRender()
	{
		GameManager.GetInstance().GetComponent<CLgameInput>().DebugRender();
	}
}
