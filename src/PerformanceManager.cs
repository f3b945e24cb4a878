/*
 * Runs once at Start to set the target frame rate and the static ShowVignetting flag for the
 * current platform. On Android it also lowers the screen resolution while keeping the aspect
 * ratio.
 */
using UnityEngine;


public class PerformanceManager : MonoBehaviour {

	// Vignetting 노출여부
	public static bool ShowVignetting = false;

	// Instance
	static PerformanceManager instance = null;
	public static PerformanceManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<PerformanceManager>();
			}
			return instance;
		}
	}

	// 플랫폼별 FPS 설정
	[SerializeField]
	int iosFPS = 60;
	[SerializeField]
	int androidFPS = 60;
	[SerializeField]
	int editorFPS = 60;


	// Use this for initialization
	void Start () {
		// Only the macOS editor, iOS and Android are handled; on any other platform the frame rate
		// is left unchanged and ShowVignetting keeps its false default.
		if (Application.platform == RuntimePlatform.OSXEditor)
		{
			ShowVignetting = true;
			Application.targetFrameRate = editorFPS;
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			ShowVignetting = true;
			Application.targetFrameRate = iosFPS;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			ShowVignetting = false;
			Application.targetFrameRate = androidFPS;

			// 화면 사이즈 조절 (안드로이드만..) (비율 유지, screen 높이 맥스는 720)
			Debug.Log("Original ratio: " + Screen.width + "x" + Screen.height);
			if (Screen.height > 720)
			{
				int width = Screen.width;
				int height = Screen.height;
				float ratio = (float)width / height;
				// Width is scaled to keep the ratio: 1920x1080 gives 1.777..., so 1280x720.
				// Heights from 541 to 720 go to 540 instead, so 960x600 becomes 864x540, and
				// heights of 540 or less are left as they are.
				Screen.SetResolution((int)(ratio * 720f), 720, true);
				Debug.Log("Adjusted ratio: " + Screen.width + "x" + Screen.height);
			}
			else if (Screen.height > 540)
			{
				int width = Screen.width;
				int height = Screen.height;
				float ratio = (float)width / height;
				Screen.SetResolution((int)(ratio * 540f), 540, true);
				Debug.Log("Adjusted ratio: " + Screen.width + "x" + Screen.height);
			}
		}
	}
	
}
