/*
 * Shows the end-of-match banner once, on the first frame the timer reaches ENDING. It opens the
 * win/lose canvas, plays the attached AudioSource and switches on one group of RectTransforms
 * chosen by mode. Team modes pick win, lose or draw from the ScoreBoardController flags, and
 * F4A_DEATHMATCH picks 1st to 4th from the local player's position in the score list. A coroutine
 * then waits two seconds, fades the CanvasGroup out over one second and hides the canvas.
 * QuitIngame disconnects from Photon at most once per instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UIViewWinLose : MonoBehaviour
{
    // --- Variables ---
    // Settings

    // Show the win/lose/draw result while in Team Death Match Mode
    [SerializeField]
    List<RectTransform> itemsForWin;
    [SerializeField]
    List<RectTransform> itemsForLose;
    [SerializeField]
    List<RectTransform> itemsForDraw;

    // Show the 1st 2nd 3rd 4th result while in F4A Death Match Mode
    [SerializeField]
    List<RectTransform> itemsFor1;
    [SerializeField]
    List<RectTransform> itemsFor2;
    [SerializeField]
    List<RectTransform> itemsFor3;
    [SerializeField]
    List<RectTransform> itemsFor4;

    [SerializeField]
    CanvasGroup canvasGroup;
    [SerializeField]
    Image backImage;

    // Others
    TimeController timeController;
    ScoreBoardController scoreBoardController;
    /// <summary>
    /// Set after the first show so later ENDING frames neither reopen the canvas nor replay the
    /// sound. It is never cleared.
    /// </summary>
    bool isEndingMenuShown;
    /// <summary>
    /// Guards QuitIngame against repeated calls; never reset.
    /// </summary>
    bool isQuiting;
    // --- Variables ---

    // --- Unity functions ---
    void Awake()
    {
        timeController = FindObjectOfType<TimeController>();
        scoreBoardController = FindObjectOfType<ScoreBoardController>();
    }


    void Update()
    {
        // Show the ending content if the game has ended by time or the players has destroyed
        if (timeController.timerMode == TimeController.TimerModeType.ENDING && isEndingMenuShown == false)
        {
            UIManager.Instance.ShowCanvas("Win Lose Canvas");
            GetComponent<AudioSource>().Play();

            // Other modes open the canvas and play the sound but enable no image group.
            if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_DEATHMATCH ||
                RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
                ShowWinLoseDrawImages();
            else if (RealtimeNetworkManager.Instance.GameplayMode == GameplayModeType.F4A_DEATHMATCH)
                Show1234Images();

            StartCoroutine(HideThisAfterCrossFade());
            isEndingMenuShown = true;
        }
    }

    void ShowWinLoseDrawImages()
    {
        // DoesMyTeamWin is checked first, so it wins if both flags are true; when neither flag is
        // set, the draw images show.
        if (scoreBoardController.DoesMyTeamWin)
        {
            // Show the images for win
            foreach (RectTransform item in itemsForWin)
                item.gameObject.SetActive(true);
        }
        else if (scoreBoardController.DoesMyTeamLose)
        {
            // Show the images for lose
            foreach (RectTransform item in itemsForLose)
                item.gameObject.SetActive(true);
        }
        else
        {
            // Show the images for draw
            foreach (RectTransform item in itemsForDraw)
                item.gameObject.SetActive(true);
        }
    }

    void Show1234Images()
    {
        int i = 0;
        int index = 0;
        // Walks the whole ordered list and keeps the position of the local player's
        // CharacterScore. For example, four entries with the local one third give index 2 and the
        // 3rd-place images. If no entry matches, index stays 0 and the 1st-place images show, and
        // positions 3 and above all use the 4th-place images.
        foreach (var scoreItem in ScoreBoardController.GetCurrentScoreList())
        {
            bool isMe = (scoreItem == ((GameObject)PhotonNetwork.player.TagObject).GetComponent<CharacterScore>());
            if (isMe)
                index = i;

            i++;
        }

        if (index == 0)
        {
            // Show the images for 1st
            foreach (RectTransform item in itemsFor1)
                item.gameObject.SetActive(true);
        }
        else if (index == 1)
        {
            // Show the images for 2nd
            foreach (RectTransform item in itemsFor2)
                item.gameObject.SetActive(true);
        }
        else if (index == 2)
        {
            // Show the images for 3rd
            foreach (RectTransform item in itemsFor3)
                item.gameObject.SetActive(true);
        }
        else
        {
            // Show the images for 4th
            foreach (RectTransform item in itemsFor4)
                item.gameObject.SetActive(true);
        }
    }

    IEnumerator HideThisAfterCrossFade()
    {
        yield return new WaitForSeconds(2);

        // Alpha falls as 1 - passed/duration, for example 0.75 after 0.25 s, and the canvas is
        // hidden once a full second has passed.
        canvasGroup.alpha = 1;
        float passed = 0;
        float duration = 1f;

        while (passed < duration)
        {
            yield return null;
            passed += Time.deltaTime;
            canvasGroup.alpha = 1 - (passed / duration);
        }

        UIManager.Instance.HideCanvas("Win Lose Canvas");
    }

    public void QuitIngame()
    {
        if (isQuiting)
            return;
        // Set even when the condition below skips the disconnect, for example with timer mode NONE
        // or when already offline, so later calls do nothing either way.
        isQuiting = true;

        // In case the server connection has lost(return true), than don't send callback this time!
        if (timeController.timerMode != TimeController.TimerModeType.NONE && !PhotonHandler.AppQuits && PhotonNetwork.connected)
            PhotonNetwork.Disconnect();
    }
    // --- Unity functions ---
}
