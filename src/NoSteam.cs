/*
 * Sets the game's no-steam flag when any collider enters this trigger and clears it when any
 * collider leaves.
 */
using UnityEngine;

//不适应蒸气的碰撞器
public class NoSteam : MonoBehaviour {

	void OnTriggerEnter(Collider other) {
		Game.GetInstance().SetNoSteam(true);
	}
	void OnTriggerExit(Collider other)
	{
		Game.GetInstance().SetNoSteam(false);
	}
}
