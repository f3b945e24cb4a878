using UnityEngine;

/// <summary>
/// Image effect options.
/// </summary>
public class ImageEffectOptions : MonoBehaviour {
	
	/// <summary>
	/// Vignetting.
	/// </summary>
	[SerializeField]
	private MonoBehaviour vignettingEffect;

	// Use this for initialization
	void Start () {
		//check if disable vignetting effect
		if (!PerformanceManager.ShowVignetting) {
			// This only runs in Start, so a later change to the setting is not picked up.
			vignettingEffect.enabled = false;
		}
	}
}
