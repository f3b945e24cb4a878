/*
 * Controls a full-screen fade image on the canvas named "Fade Canvas", which UIManager shows and
 * hides. Start covers the screen black when shouldCoverWhenOpen is set. FadeIn clears the screen
 * over 0.75 s and hides the canvas after 1 s; FadeOut darkens it over 0.75 s and leaves the canvas
 * shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIViewFadeHUD : MonoBehaviour
{
    [SerializeField] private Image fadeImage;
    [SerializeField] private bool shouldCoverWhenOpen = true;

    void Start()
    {
        if (shouldCoverWhenOpen)
        {
            CoverBlack();
        }
    }
    
    public void CoverBlack()
    {
        UIManager.Instance.ShowCanvas("Fade Canvas");
        fadeImage.CrossFadeAlpha(1, 0, true);
    }
    
    public void FadeIn()
    {
        UIManager.Instance.ShowCanvas("Fade Canvas");
        // Snapping to opaque first makes the fade always start from full black.
        fadeImage.CrossFadeAlpha(1, 0f, true);
        fadeImage.CrossFadeAlpha(0f, 0.75f, true);
        StartCoroutine(HideFade());
    }

    System.Collections.IEnumerator HideFade()
    {
        yield return new WaitForSeconds(1.0f);
        UIManager.Instance.HideCanvas("Fade Canvas");
    }
    
    public void FadeOut()
    {
        // A pending HideFade from FadeIn would hide the canvas again.
        StopAllCoroutines();
        UIManager.Instance.ShowCanvas("Fade Canvas");
        fadeImage.CrossFadeAlpha(0, 0f, true);
        fadeImage.CrossFadeAlpha(1, 0.75f, true);
    }
}
