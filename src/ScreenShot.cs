/*
 * Captures a still image from a dedicated camera into a shared, point-filtered RGB texture. Start
 * creates that texture and assigns it to a material, and DoScreenShot needs it to exist.
 * DoScreenShot also shows the result in a preview RawImage. haveScreenShot stays false until a
 * capture finishes and goes back to false on Reset.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenShot : MonoBehaviour {
	public bool haveScreenShot{get;private set;}//检查是否截过图

	/// <summary>
	/// Static, so every ScreenShot instance writes into the most recently created texture.
	/// </summary>
	public static Texture2D texture;
	public Camera screenShotCamera;
	public Material material;
	public int screenShotWidth = 256;
	public int screenShotHeight = 512;
	public RawImage previewRawImage;

	void Start () {
		texture = new Texture2D(screenShotWidth, screenShotHeight, TextureFormat.RGB24, false);
		texture.filterMode = FilterMode.Point;
		material.mainTexture = texture;
		haveScreenShot = false;//初始化设置为没有截图（为了回调）
	}

	/// <summary>
	/// Unity also calls a method named Reset in the editor when the component is added or reset.
	/// </summary>
	public void Reset()
	{
		haveScreenShot = false;
	}

	public void DoScreenShot()
	{
		// Temporary target with a 24-bit depth buffer, released and destroyed before the method
		// returns.
		RenderTexture screenShotRenderTexture = new RenderTexture (screenShotWidth, screenShotHeight, 24);//创建一个renderTexture
		int cachedAntiAliasing = QualitySettings.antiAliasing;//抗锯齿

		screenShotCamera.gameObject.SetActive (true);//开启截图相机
		// Example: the default 256 by 512 gives an aspect of 0.5.
		screenShotCamera.aspect = (float)screenShotWidth / (float)screenShotHeight;//设置相机截图时的屏幕大小
		screenShotCamera.targetTexture = screenShotRenderTexture;//设置相机目标的renderTexture
		screenShotCamera.Render ();//调用相机截图

		// ReadPixels copies from the active render texture, so the target must be made active
		// first; Apply then uploads the copied pixels.
		RenderTexture.active = screenShotRenderTexture;
		texture.ReadPixels (new Rect (0, 0, screenShotWidth, screenShotHeight), 0, 0);
		texture.Apply ();

		RenderTexture.active = null;
		screenShotCamera.targetTexture = null;
		screenShotRenderTexture.Release ();
		Destroy (screenShotRenderTexture);
		screenShotCamera.gameObject.SetActive (false);
		// Writes back the anti-aliasing setting that was read before the capture.
		QualitySettings.antiAliasing = cachedAntiAliasing;


		//从上到下依次为RT 转 Tex 的过程:创建一个rt作为保存图片的地方， 创建一个tex作为保存图片的volumn， 从rt中读入像素信息，然后保存到tex中
		previewRawImage.texture = texture;
		haveScreenShot = true;//设置为已经截过图了
	} 

}
