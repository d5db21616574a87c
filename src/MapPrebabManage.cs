/*
 * Static access point to an inspector-filled map prefab array; getInstance returns null until
 * Awake has run.
 */
using UnityEngine;

public class MapPrebabManage : MonoBehaviour {

	#region 静态实例方法
	static MapPrebabManage instance = null;


	void Awake()
	{
		instance = this;
	}

	public static MapPrebabManage getInstance()
	{
		return instance;
	}
	#endregion

	public GameObject []maps;
}
