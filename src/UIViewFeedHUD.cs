/*
 * Runs two HUD areas: a feed of kill and text rows, and an announce banner that shows one kill or
 * death notice at a time. Feed rows are instantiated from prefabs, parented under feedHUD and
 * tracked in feedQueue, and each row gets its own timed removal coroutine. Announcements wait in
 * announceDataList; ShowNextAnnounce dequeues one, sets its icons and text, then schedules itself
 * again through ShowNextAnnounceAfter. Once the queue is empty, it hides the banner.
 * isAnnounceShowing and currentAfter are shared between AddAnnounce and that running chain, so a
 * new arrival joins the chain instead of starting another.
 */
using System;
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class UIViewFeedHUD : MonoBehaviour
{
    [SerializeField] private RectTransform feedHUD;
    [SerializeField] private Transform killFeedItemPrefab;
    [SerializeField] private Transform normalFeedItemPrefab;
    [SerializeField] private float feedShowTime = 5f;
    
    [SerializeField] private RectTransform announceHUD;
    [SerializeField] private RectTransform announce1KillIcon;
    [SerializeField] private RectTransform announce2KillIcon;
    [SerializeField] private RectTransform announce3KillIcon;
    [SerializeField] private RectTransform announceDeathIcon;
    [SerializeField] private Text announceText;

    /// <summary>
    /// True from ShowAnnounceHUD until HideAnnounceHUD; AddAnnounce uses it to tell whether a
    /// ShowNextAnnounce chain is already running.
    /// </summary>
    private bool isAnnounceShowing;
    private int recentKillCount;
    /// <summary>
    /// -1 means no kill has been announced yet; otherwise this holds the network time at which the
    /// current kill streak started.
    /// </summary>
    private double recentKillTime = -1d;
    /// <summary>
    /// Length of the running announce wait; ShowNextAnnounceAfter re-reads it every frame, so
    /// AddAnnounce can shorten a wait already in progress.
    /// </summary>
    private float currentAfter = 2.5f;

    private class AnnounceData { public bool isMine; public string other; }
    
    private Queue<AnnounceData> announceDataList = new Queue<AnnounceData>();

    private Queue<Transform> feedQueue = new Queue<Transform>();

    void Awake()
    {
        // Removes feed rows already present under feedHUD, so the feed starts empty and matches
        // feedQueue, which does not track them.
        var killFeedItems = feedHUD.GetComponentsInChildren<ListItemFeed>();
        foreach (var killFeedItem in killFeedItems)
        {
            Destroy(killFeedItem.gameObject);
        }    
    }
    
    void Start()
    {
        // With nothing queued yet, this just hides the banner at start.
        ShowNextAnnounce();
    }

    void PutFeed(Transform transformToAdd)
    {
        // Caps the feed at 4 rows by dropping the oldest. The timer started for the dropped row
        // finds it gone and leaves the others.
        if (feedQueue.Count >= 4)
        {
            RemoveOldestFeed();
        }
        feedQueue.Enqueue(transformToAdd);
        transformToAdd.SetParent(feedHUD, false);
        // Each timer removes its own row, and only while that row is still the oldest; with a
        // fixed show time, rows leave in order.
        StartCoroutine(RemoveOldestFeedAfter(this.feedShowTime, transformToAdd));
    }

    System.Collections.IEnumerator RemoveOldestFeedAfter(float after, Transform row)
    {
        yield return new WaitForSeconds(after);
        if (feedQueue.Count > 0 && feedQueue.Peek() == row)
        {
            RemoveOldestFeed();
        }
    }

    void RemoveOldestFeed()
    {
        // Guards against an empty feed.
        if (feedQueue.Count < 1)
        {
            return;
        }
        var item = feedQueue.Dequeue();
        Destroy(item.gameObject);
    }

    public void AddKillFeed(string killer, string victim, AttackMethod attackMethod, 
        bool isKillerMine, bool isKillerAlly, bool isVictimMine, bool isVictimAlly)
    {
        // The row is created without a parent; PutFeed attaches it with worldPositionStays false,
        // so the prefab's local layout values are kept.
        var item = Instantiate(this.killFeedItemPrefab);
        item.GetComponent<ListItemKillFeed>().SetFeed(killer, victim, attackMethod,
            isKillerMine, isKillerAlly, isVictimMine, isVictimAlly);
        PutFeed(item);
    }

    public void AddNormalFeed(string textToShow)
    {
        var item = Instantiate(this.normalFeedItemPrefab);
        item.GetComponent<ListItemNormalFeed>().SetFeed(textToShow);
        PutFeed(item);
    }
    
    public void AddAnnounce(string other, bool isMine)
    {
        AnnounceData announceData = new AnnounceData();
        announceData.isMine = isMine;
        announceData.other = other;
        
        announceDataList.Enqueue(announceData);
        if (!isAnnounceShowing)
        {
            ShowNextAnnounce();
        }
        else
        {
            // Shortens the running wait instead of starting a second chain: at 2.0 s into a 2.5 s
            // wait, passed already exceeds 1, so the next frame ends the wait and the new item
            // shows.
            currentAfter = 1f;
        }
    }

    private System.Collections.IEnumerator ShowNextAnnounceAfter (float after)
    {
        // yield return -1 waits one frame; passed sums frame times and is compared with
        // currentAfter on every frame, not with the starting argument.
        float passed = 0;
        currentAfter = after;
        while (passed < currentAfter)
        {
            passed += Time.deltaTime;
            yield return -1;
        }
        ShowNextAnnounce();
    }

    void ShowNextAnnounce()
    {
        if (announceDataList.Count == 0)
        {
            HideAnnounceHUD();
        }
        else
        {
            var data = announceDataList.Dequeue();
            if (data.isMine)
            {
                announceDeathIcon.gameObject.SetActive(true);
                announce1KillIcon.gameObject.SetActive(false);
                announce2KillIcon.gameObject.SetActive(false);
                announce3KillIcon.gameObject.SetActive(false);
                announceText.transform.parent.gameObject.SetActive(true);
                announceText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Ingame.announce_death"), data.other);
            }
            else
            {
                announceDeathIcon.gameObject.SetActive(false);
                announce1KillIcon.gameObject.SetActive(false);
                announce2KillIcon.gameObject.SetActive(false);
                announce3KillIcon.gameObject.SetActive(false);
                // An announce within 2.5 s of the streak's first kill raises the count, capped at
                // 2. recentKillTime is set only when a streak starts, and it uses the network time
                // at display rather than at the kill. Displays at 0, 1 and 2 s give counts 0, 1
                // and 2; a display at 3 s restarts the count at 0.
                if (recentKillTime != -1d && PhotonNetwork.time - recentKillTime < 2.5)
                {
                    recentKillCount = Mathf.Clamp(recentKillCount + 1, 0, 2);
                }
                else
                {
                    recentKillTime = PhotonNetwork.time;
                    recentKillCount = 0;
                }
                // Count 0 shows the single-kill icon with the victim text; counts 1 and 2 show
                // only the double or triple icon, with the text panel hidden.
                if (recentKillCount == 0)
                {
                    announce1KillIcon.gameObject.SetActive(true);
                    announceText.transform.parent.gameObject.SetActive(true);
                    announceText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Ingame.announce_kill"), data.other);
                }
                else if (recentKillCount == 1)
                {
                    announce2KillIcon.gameObject.SetActive(true);
                    announceText.transform.parent.gameObject.SetActive(false);
                }
                else if (recentKillCount == 2)
                {
                    announce3KillIcon.gameObject.SetActive(true);
                    announceText.transform.parent.gameObject.SetActive(false);
                }
            }
            // The size fitters and the layout group are run by hand so the banner's width fits the
            // new content before it is shown; the text panel's fitters run only while it is
            // active.
            if (announceText.transform.parent.gameObject.activeSelf)
            {
                announceText.transform.parent.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
                announceText.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
            }
            announceHUD.GetComponent<HorizontalLayoutGroup>().SetLayoutHorizontal();
            announceHUD.GetComponent<ContentSizeFitter>().SetLayoutHorizontal();
            ShowAnnounceHUD();
            // A waiting item cuts the current display to 1 s. The last item stays 2.5 s, after
            // which ShowNextAnnounce finds the queue empty and hides the banner.
            if (announceDataList.Count >= 1)
            {
                StartCoroutine(ShowNextAnnounceAfter(1f));
            }
            else
            {
                StartCoroutine(ShowNextAnnounceAfter(2.5f));
            }
        }
    }

    void HideAnnounceHUD()
    {
        announceHUD.gameObject.SetActive(false);
        isAnnounceShowing = false;
    }

    void ShowAnnounceHUD()
    {
        announceHUD.gameObject.SetActive(true);
        isAnnounceShowing = true;
    }
}
