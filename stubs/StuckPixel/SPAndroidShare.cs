// Stands in for StuckPixel's Android share plugin: each call is logged; permission is granted.
using UnityEngine;

namespace StuckPixel
{
	public static class SPAndroidShare
	{
		public static bool CheckPermissions()
		{
			return true;
		}

		public static void AskPermission()
		{
			Debug.Log("SPAndroidShare: ask permission");
		}

		public static void ShareByteArray(byte[] bytes, string subject, string text, bool isImage, bool chooser)
		{
			Debug.Log("SPAndroidShare: share " + (isImage ? "an image of " : "") + bytes.Length + " bytes '" + subject + "' '" + text + "'");
		}
	}
}
