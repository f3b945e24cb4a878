/*
 * Lets the local player pick one of four emotions and shows it on their character, then blocks the
 * picker for a short cooldown. OnEmoticonButton flips the HUD between a closed state, which shows
 * emoticonImage, and an open state, which shows closeImage and the four choice buttons. Each
 * choice handler resolves characterEmoticon from the GameObject in PhotonNetwork.player.TagObject
 * if it is unset. It then sends the emotion, closes the picker through OnEmoticonButton and starts
 * BlockEmoticonButtonFor.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIViewEmoticonHUD : MonoBehaviour
{
    [SerializeField] private Button emoticonButton;
    [SerializeField] private Image emoticonImage;
    [SerializeField] private Image closeImage;
    [SerializeField] private Button happyButton;
    [SerializeField] private Button angryButton;
    [SerializeField] private Button sadButton;
    [SerializeField] private Button surpriseButton;
    [SerializeField] private CharacterEmoticon characterEmoticon;

    /// <summary>
    /// 이모티콘 버튼 잠시 비활성화 하기(4.5초 후 풀림)
    /// </summary>
    System.Collections.IEnumerator BlockEmoticonButtonFor()
    {
        // A duration of 0 dims the icon to 15% alpha at once; disabling only the Button component
        // keeps the icon visible but unclickable.
        emoticonImage.CrossFadeAlpha(0.15f, 0f, true);
        emoticonButton.enabled = false;
        yield return new WaitForSeconds(4.5f);
        // After the 4.5 s wait the icon fades back over 0.5 s, so it is fully opaque about 5 s
        // after the press.
        emoticonImage.CrossFadeAlpha(1f, 0.5f, true);
        emoticonButton.enabled = true;
    }

    public void OnEmoticonButton()
    {
        // Whether emoticonImage is active is the only record of the picker's state, so each branch
        // must set all six objects to the opposite of the other branch.
        if (emoticonImage.gameObject.activeSelf ==true)
        {
            emoticonImage.gameObject.SetActive(false);
            closeImage.gameObject.SetActive(true);
            happyButton.gameObject.SetActive(true);
            angryButton.gameObject.SetActive(true);
            sadButton.gameObject.SetActive(true);
            surpriseButton.gameObject.SetActive(true);
        }
        else
        {
            emoticonImage.gameObject.SetActive(true);
            closeImage.gameObject.SetActive(false);
            happyButton.gameObject.SetActive(false);
            angryButton.gameObject.SetActive(false);
            sadButton.gameObject.SetActive(false);
            surpriseButton.gameObject.SetActive(false);
        }
    }
    
    public void OnHappyButton()
    {
        if (characterEmoticon == null)
        {
            // The cast needs TagObject to hold the player's GameObject by the first press; the
            // found component is kept for later presses.
            characterEmoticon =
                ((GameObject) PhotonNetwork.player.TagObject).GetComponent<CharacterEmoticon>();
        }
        characterEmoticon.SetEmoticon(CharacterEmoticon.EmoticonType.HAPPY);
        // Choice buttons are visible only while the picker is open, so this toggle call closes it.
        OnEmoticonButton();
        StartCoroutine(BlockEmoticonButtonFor());
    }

    public void OnAngryButton()
    {
        if (characterEmoticon == null)
        {
            characterEmoticon =
                ((GameObject) PhotonNetwork.player.TagObject).GetComponent<CharacterEmoticon>();
        }
        characterEmoticon.SetEmoticon(CharacterEmoticon.EmoticonType.ANGRY);
        OnEmoticonButton();
        StartCoroutine(BlockEmoticonButtonFor());
    }

    public void OnSadButton()
    {
        if (characterEmoticon == null)
        {
            characterEmoticon =
                ((GameObject) PhotonNetwork.player.TagObject).GetComponent<CharacterEmoticon>();
        }
        characterEmoticon.SetEmoticon(CharacterEmoticon.EmoticonType.SAD);
        OnEmoticonButton();
        StartCoroutine(BlockEmoticonButtonFor());
    }

    public void OnSurprisedButton()
    {
        if (characterEmoticon == null)
        {
            characterEmoticon =
                ((GameObject) PhotonNetwork.player.TagObject).GetComponent<CharacterEmoticon>();
        }
        characterEmoticon.SetEmoticon(CharacterEmoticon.EmoticonType.SURPRISED);
        OnEmoticonButton();
        StartCoroutine(BlockEmoticonButtonFor());
    }
}
