/*
 * Runs the in-game pause menu. Escape toggles the Pause Menu Canvas through UIManager. When the
 * TimeController enters ENDING mode, the same canvas is forced open once as an end screen: the
 * usual items are hidden, a white card appears, and the ending items show three seconds later.
 * From then on, HideMenu refuses to close the canvas. QuitIngame disconnects from Photon at most
 * once per instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIViewPauseMenu : MonoBehaviour
{
    [SerializeField]
    private Whitecard endingWhiteCard;
    [SerializeField]
    private List<RectTransform> itemsToHideForEnding;
    [SerializeField]
    private List<RectTransform> itemsToShowForEnding;
    [SerializeField]
    private Text quitButtonText;
    [SerializeField]
    private Text resumeButtonText;
    [SerializeField]
    private Text quitAfterGameText;

    private TimeController timeController;
    /// <summary>
    /// Latch so the ending setup in Update runs only on the first frame that sees ENDING.
    /// </summary>
    private bool isEndingMenuShown = false;
    private bool isQuiting = false;

    void Awake()
    {
        timeController = FindObjectOfType<TimeController>();
    }

    void Start()
    {
        quitButtonText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Ingame.Quit");
        quitAfterGameText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Ingame.Quit");
        resumeButtonText.text = SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Ingame.Resume");
    }

    void Update()
    {
        if (timeController.timerMode == TimeController.TimerModeType.ENDING && !isEndingMenuShown)
        {
            ShowMenu();
            HideAndShowButtonsForEnding();
            endingWhiteCard.gameObject.SetActive(true);
            isEndingMenuShown = true;
            // Returning here keeps Escape from being handled in the same frame the ending menu
            // opens.
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (!UIManager.Instance.IsCanvasShowing("Pause Menu Canvas"))
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }
    }

    public void ShowMenu()
    {
        // No menu opens while the timer is in PAUSE mode, and the click sound plays only when the
        // canvas is actually requested.
        if (timeController.timerMode == TimeController.TimerModeType.PAUSE)
        {
            return;
        }

        UIManager.Instance.ShowCanvas("Pause Menu Canvas");
        GetComponent<AudioSource>().Play();
    }

    public void HideMenu()
    {
        // Once ENDING is reached the menu cannot be closed, so Escape leaves the end screen up.
        if (timeController.timerMode == TimeController.TimerModeType.ENDING)
        {
            return;
        }

        UIManager.Instance.HideCanvas("Pause Menu Canvas");
        GetComponent<AudioSource>().Play();
    }

    private void HideAndShowButtonsForEnding()
    {
        foreach (RectTransform element in itemsToHideForEnding)
        {
            element.gameObject.SetActive(false);
        }

        StartCoroutine(ShowQuitButton());
    }

    private IEnumerator ShowQuitButton()
    {
        // WaitForSeconds uses scaled time, so this delay stretches or halts with Time.timeScale.
        yield return new WaitForSeconds(3);
        foreach (RectTransform element in itemsToShowForEnding)
        {
            element.gameObject.SetActive(true);
        }
    }

    public void QuitIngame()
    {
        // 중복 Disconnect 방지
        if (isQuiting)
        {
            return;
        }

        // The flag is set before the checks, so a second call returns early even when the first
        // call did not disconnect.
        isQuiting = true;

        // ending 이전의 pausemenu는 ending시에 발동되지 않으므로 ending체크 필요 없음
        if (timeController.timerMode != TimeController.TimerModeType.PAUSE && !PhotonHandler.AppQuits)
        {
            if (PhotonNetwork.connected)
            {
                PhotonNetwork.Disconnect();
            }
        }
    }
}
