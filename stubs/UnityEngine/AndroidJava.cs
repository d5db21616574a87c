// Stands in for Unity's AndroidJavaObject and AndroidJavaClass (the JNI bridge). The one Java object reached is
// com.unity3d.player.UnityPlayer's currentActivity; its calls go to the Talkweb activity stand-in.
using System;
using Talkweb;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		readonly string className;

		public AndroidJavaObject(string className)
		{
			this.className = className;
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
			{
				return (FieldType)(object)new AndroidJavaObject("android.app.Activity");
			}
			throw new NotSupportedException(className + "." + fieldName);
		}

		public void Call(string methodName, params object[] args)
		{
			Call<object>(methodName, args);
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			if (className != "android.app.Activity")
			{
				throw new NotSupportedException(className + "." + methodName);
			}
			return (ReturnType)TalkwebActivity.Call(methodName, args);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
