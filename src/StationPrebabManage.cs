/*
 * Static access point to a station object and a ground array; getInstance returns null until Awake
 * has run.
 */
using UnityEngine;

public class StationPrebabManage : MonoBehaviour {

	#region 静态实例方法

	static StationPrebabManage instance = null;

	void Awake()
	{
		instance = this;
	}

	public static StationPrebabManage getInstance()
	{
		return instance;
	}
	#endregion
	
	public GameObject station;//火车站（及其里面的乘客）
	public GameObject[] ground;
}
