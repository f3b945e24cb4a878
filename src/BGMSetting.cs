/*
 * Starts the map background music for musicID through SoundManager when the scene starts.
 */
using UnityEngine;

public class BGMSetting : MonoBehaviour
{
    [SerializeField]
    int musicID = 0;

    void Start ()
    {
        SoundManager.Instance.PlayBGMforMaps(musicID);
    }
}
