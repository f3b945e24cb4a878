/*
 * Lists the five achievements that SocialPlatformManager can report as complete.
 */
using UnityEngine;
public partial class SocialPlatformManager : MonoBehaviour
{
    public enum AchievemenType
    {
        LOG_IN,
        RESULT_1,
        RESULT_2,
        RESULT_3,
        BOX_OPEN
    }
}
