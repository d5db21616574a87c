/*
 * Bridges Unity code to methods on the current Android activity for SDK init, login, payment and
 * pay-way queries. Each request method stores the caller's Action<bool> in a public field, then
 * calls a Java method by name on the activity. initCb, loginCb and payCb receive the result as a
 * string and invoke the matching stored callback, which gets true only for "1". A new request of
 * the same kind replaces any callback still waiting for its result.
 */
using UnityEngine;

public class TalkwebSdkCtrl : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so getInstance returns null until a component has awoken, and the last one to
	/// awake wins.
	/// </summary>
	private static TalkwebSdkCtrl instance = null;

	private string appId = "YOUR_APP_ID";
	
	public System.Action<bool> twSdkInitCb;
	public System.Action<bool> twSdkLoginCb;
	public System.Action<bool> twSdkPayCb;
	
    public static TalkwebSdkCtrl getInstance()
    {
        return instance;
    }
	
    void Awake()
    {
		instance = this;
    }
	
	// Use this for initialization
    void Start ()
    {
        
    }

    // Update is called once per frame
    void Update ()
    {
	
    }
	
	/**
 	* Sdk初始化回调方法
 	* @param ret 成功时为1，失败为0
 	*/
	void initCb(string ret)
	{
		// Only the exact string "1" counts as success; any other text, including "0" or null,
		// passes false.
		if (ret == "1")
        {
            twSdkInitCb(true);
        }
        else
        {
            twSdkInitCb(false);
        }
	}

	/**
	 * 登录成功回调方法
	 * @param ret 成功时为1，失败为0
	 */
	void loginCb(string ret)
	{
	   if (ret == "1")
	   {
		   twSdkLoginCb(true);
	   }
	   else
	   {
		   twSdkLoginCb(false);
	   }
	}
	
	/**
	 * 支付成功回调方法
	 * @param ret 成功时为1，失败为0
	 */
	void payCb(string ret)
	{
	   if (ret == "1")
	   {
		   twSdkPayCb(true);
	   }
	   else
	   {
		   twSdkPayCb(false);
	   }
	}

	/**
	 * 初始化sdk
	 */
	public void talkWebSdkInit(System.Action<bool> cb)
	{
		// Stored before the Java call so initCb has a target when the result arrives.
		this.twSdkInitCb = cb;
		
		// The activity is read from UnityPlayer's static currentActivity field, so the named
		// method must exist on that activity class.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("talkWebSdkInit", appId);
	}
		
	/**
	 * sdk登录
	 */
	public void talkWebSdkLogin(System.Action<bool> cb)
	{
		this.twSdkLoginCb = cb;

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("talkWebSdkLogin");
	}

	/**
	 * sdk充值,支付类型为计费点
	 * @param payCode 计费点/商品名
	 */
	public void talkWebSdkPay(string payCode, System.Action<bool> cb)
	{   
		this.twSdkPayCb = cb;

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("talkWebSdkPay", payCode);
	}
	
	/**
	 * sdk充值,可以指定支付类型
	 * @param payCode 计费点/商品名
	 * @param payType 支付类型
	 */
	public void talkWebSdkPay(string payCode, int payType, System.Action<bool> cb)
	{   
		this.twSdkPayCb = cb;

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("talkWebSdkPay", payType);
	}

	/**
	 * 指定支付方式是否开启
	 * @param payType 支付方式
	 */
	public bool talkWebPayTypeIsOpen(string payCode, int payType)
	{
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		// Synchronous query: the Java method's boolean return comes straight back, with no
		// callback involved.
		return jo.Call<bool>("isPayWayOpened", payCode, payType);
	}
}
