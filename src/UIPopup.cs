/*
 * Base pop-up that scales itself in and out over onOffTime seconds and can add a background and a
 * white card to the "Popup Canvas". Open shows the object, plays its AudioSource and starts the
 * open coroutine, which calls OnOpen for subclasses once fully open. Close, called from code or by
 * the Escape key, starts the close coroutine, which fades and destroys the background and then
 * deactivates the object. The isOpening and isClosing flags keep a close from starting in the
 * middle of an animation.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using SmartLocalization;

public class UIPopup : MonoBehaviour
{
    private GameObject background;
    private GameObject whitecard;

    private float onOffTime = 0.1f;

    private bool isOpening;
    private bool isClosing;

    [SerializeField]
    private bool showWhitecard;

    [SerializeField]
    private bool showBackground = true;
    
    public virtual void Open()
    {
        // Opening again while closing stops the close, which would otherwise hide the pop-up at its end.
        if (isClosing)
        {
            StopAllCoroutines();
            isClosing = false;
            if (background != null) Destroy(background);
        }

        if (showBackground)
        {
            AddBackground();
        }

        gameObject.SetActive(true);

        GetComponent<AudioSource>().Play();
        if (showWhitecard)
        {
            AddWhitecard();
        }

        isOpening = true;
        StartCoroutine(RunPopupOpen());
    }

    protected virtual void OnOpen()
    {
    }

    public virtual void Refresh()
    {
    }

    /// <summary>
    /// Escape is ignored while a close is running or while the loading or fade canvas is showing.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (isClosing == true)
            {
                return;
            }

            if (UIManager.Instance.IsCanvasShowing("Loading Canvas"))
            {
                return;
            }
            if (UIManager.Instance.IsCanvasShowing("Fade Canvas"))
            {
                return;
            }
            Debug.Log("Closing: " + gameObject.name);
            Close();
        }
    }

    public virtual void Close()
    {
        // Calls made during either animation are dropped, so a Close issued within 0.1 s of Open
        // does nothing.
        if (isOpening == true || isClosing == true)
        {
            return;
        }

        GetComponent<AudioSource>().Play();
        isClosing = true;
        StartCoroutine(RunPopupClose());
    }

    private IEnumerator RunPopupOpen()
    {
        float passed = 0.0f;

        while (passed < onOffTime)
        {
            // Square-root easing makes the pop-up grow fast at first: halfway through, at 0.05 s,
            // the scale is already about 0.71.
            transform.localScale = Vector3.Lerp(new Vector3(0, 0, 0), new Vector3(1, 1, 1), Mathf.Sqrt(passed / onOffTime));
            passed += Time.deltaTime;
            yield return -1;
        }

        transform.localScale = new Vector3(1, 1, 1);

        isOpening = false;
        OnOpen();
    }

    private IEnumerator RunPopupClose()
    {
        Image image = background != null ? background.GetComponent<Image>() : null;
        if (image != null)
        {
            // The fade takes 95% of the close time, so the background is transparent before it is
            // destroyed.
            image.CrossFadeAlpha(0, onOffTime*0.95f, false);
        }       

        float passed = 0.0f;

        while (passed < onOffTime)
        {
            // Squared easing starts slowly: halfway through, the factor is 0.25, so the scale is
            // still 0.75.
            transform.localScale = Vector3.Lerp(new Vector3(1, 1, 1), new Vector3(0, 0, 0), Mathf.Pow(passed / onOffTime, 2));
            passed += Time.deltaTime;
            yield return -1;
        }

        transform.localScale = new Vector3(0, 0, 0);

        if (background != null)
        {
            Destroy(background);
        }
        gameObject.SetActive(false);

        isClosing = false;
    }

    private void AddBackground()
    {
        background = Instantiate(Resources.Load<Transform>("Popup Back")).gameObject;
        GameObject gameObj = GameObject.Find("Popup Canvas");

        background.transform.SetParent(gameObj.transform, false);
        // Inserting the background at the pop-up's sibling index places it just before the pop-up
        // when both share this canvas, so it draws behind the pop-up.
        background.transform.SetSiblingIndex(transform.GetSiblingIndex());
    }

    private void AddWhitecard()
    {
        whitecard = Instantiate(Resources.Load<Transform>("Whitecard")).gameObject;
        GameObject gameObj = GameObject.Find("Popup Canvas");

        whitecard.transform.SetParent(gameObj.transform, false);
        // The white card goes one index later than the background.
        whitecard.transform.SetSiblingIndex(transform.GetSiblingIndex() + 1);
    }
}
