/*
 * Hides the loading image when the object starts and shows it again after one second of scaled
 * time, using a coroutine.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class UIViewLoading : MonoBehaviour {
	[SerializeField] private Image loadingImage;
	[SerializeField] private Image loadingLogo;

	// Use this for initialization
	private void Start () {
		StartCoroutine(ShowLoading());
	}

    private IEnumerator ShowLoading()
    {
        loadingImage.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.0f);
        loadingImage.gameObject.SetActive(true);
    }
}
