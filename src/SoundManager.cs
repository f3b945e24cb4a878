/*
 * Plays one background track at a time (menu, timed mode or per-map) and maps the music and
 * sound-effect switches onto two mixer volume parameters. Each Play method first stops every child
 * audio source and the menu repeat loop, then starts its track only when music is on. Update polls
 * OptionManager each frame and changes a mixer volume only when a switch flips.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour
{
    private static SoundManager instance = null;
    public SoundManager()
    {
    }

    public static SoundManager Instance
    {
        get
        {
            // Found lazily by a scene search and then cached; stays null if no SoundManager
            // exists.
            if (instance == null)
                instance = FindObjectOfType<SoundManager>();
            return instance;
        }
    }

    [SerializeField]
    private AudioMixer mixer;
    [SerializeField]
    private AudioSource bgmMain;
    [SerializeField]
    private AudioSource bgm30;
    [SerializeField]
    private List<AudioSource> bgmForMaps;

    private IEnumerator bgmMainCoroutine;
    private WaitForSeconds waitFOrSeconds;

    private bool previousBGM = true;
    private bool previousSound = true;

    private void Awake()
    {
        // The menu track replays after its full length plus 20 seconds, so a 60-second clip waits
        // 80 seconds; every loop pass reuses this one wait object.
        waitFOrSeconds = new WaitForSeconds(bgmMain.clip.length + 20.0f);
        bgmMainCoroutine = BGMMainCoroutine();
    }

    private void Update()
    {
        // Acts only when a switch changes; both flags start true, so music already off at startup
        // is muted on the first frame.
        if (previousBGM == false && OptionManager.Instance.IsBGMOn == true)
        {
            SetBGMVolume(1.0f);
        }
        else if (previousBGM == true && OptionManager.Instance.IsBGMOn == false)
        {
            SetBGMVolume(0.0f);
        }
        previousBGM = OptionManager.Instance.IsBGMOn;

        if (previousSound == false && OptionManager.Instance.IsSoundOn == true)
        {
            SetEffectVolume(1.0f);
        }
        else if (previousSound == true && OptionManager.Instance.IsSoundOn == false)
        {
            SetEffectVolume(0.0f);
        }
        previousSound = OptionManager.Instance.IsSoundOn;
    }

    public void SetEffectVolume(float volume)
    {
        // Maps 0..1 onto -80..0 dB, so 1 gives full level, 0 gives -80 and 0.5 gives -40.
        float mixerVol = Mathf.Lerp(-80.0f, 0.0f, volume);
        mixer.SetFloat("volume_effect", mixerVol);
    }

    public void SetBGMVolume(float volume)
    {
        float mixerVol = Mathf.Lerp(-80.0f, 0.0f, volume);
        mixer.SetFloat("volume_bgm", mixerVol);
    }

    public void PlayBGMforMain()
    {
        StopBGM();

        if (OptionManager.Instance.IsBGMOn)
        {
            bgmMain.Play();
            StartCoroutine(bgmMainCoroutine);
        }
    }

    public void PlayBGMfor30()
    {
        StopBGM();

        if (OptionManager.Instance.IsBGMOn)
        {
            bgm30.Play();
        }
    }

    public void PlayBGMforMaps(int id)
    {
        StopBGM();

        if (OptionManager.Instance.IsBGMOn)
        {
            // id must be a valid index into bgmForMaps, or the list indexer throws.
            bgmForMaps[id].Play();
        }
    }

    public void StopBGM()
    {
        StopCoroutine(bgmMainCoroutine);
        foreach( var audioSource  in gameObject.GetComponentsInChildren<AudioSource>())
        {
            audioSource.Stop();
        }
    }

    public void RecoverFromPause()
    {
        if (OptionManager.Instance.IsBGMOn)
        {
            PlayBGMforMain();
        }
        // Syncing the flag here keeps Update from treating the current setting as a change.
        previousBGM = OptionManager.Instance.IsBGMOn;
    }

    private IEnumerator BGMMainCoroutine()
    {
        while (true)
        {
            yield return waitFOrSeconds;
            if (OptionManager.Instance.IsBGMOn)
            {
                bgmMain.Play();
            }
        }
    }
}
