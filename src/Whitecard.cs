using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// Keeps the image fully visible for 0.25 s, fades its alpha to zero over one second, then destroys
/// its GameObject.
/// </summary>
public class Whitecard : MonoBehaviour {
	[SerializeField]
	private Image imageToUse;

	// Use this for initialization
	void Start () {
		StartCoroutine (DestroyThisAfterCrossFade ());
	}

	IEnumerator DestroyThisAfterCrossFade()
	{
		yield return new WaitForSeconds (0.25f);

		// The last argument, true, makes the fade ignore Time.timeScale.
		imageToUse.CrossFadeAlpha(0, 1, true);

		yield return new WaitForSeconds (1f);

		Destroy (gameObject);
	}
}
