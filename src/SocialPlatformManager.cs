using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public partial class SocialPlatformManager : MonoBehaviour
{
    private static SocialPlatformManager instance = null;
    public SocialPlatformManager()
    {
    }

    public static SocialPlatformManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<SocialPlatformManager>();
            return instance;
        }
    }

	private void Awake()
	{

	}

    public void LoginSocialService(Action onSuccess, Action onFailure)
    {
        if (Social.localUser.authenticated)
        {
            onSuccess();
        }
        else
        {
            Social.localUser.Authenticate((bool success) =>
            {
                Debug.Log("SocialPlatformManager.LoginSocialService");
                Debug.Log("   >>>>>> Sucesss: " + success);
                Debug.Log("   >>>>>> authenticated: " + Social.localUser.authenticated);
                Debug.Log("   >>>>>> id: " + Social.localUser.id);
                if (success)
                {
                    onSuccess();
                }
                else
                {
                    onFailure();
                }
            });
        }
    }

    public void CompleteAchievement(AchievemenType achievementType)
    {
        switch (achievementType)
        {
            case AchievemenType.LOG_IN:
                Social.ReportProgress("ACHIEVEMENT_ID_LOG_IN", 100.0, (bool success) =>
                {

                });
                break;
            case AchievemenType.RESULT_1:
                Social.ReportProgress("ACHIEVEMENT_ID_RESULT_1", 100.0, (bool success) =>
                {

                });
                break;
            case AchievemenType.RESULT_2:
                Social.ReportProgress("ACHIEVEMENT_ID_RESULT_2", 100.0, (bool success) =>
                {

                });
                break;
            case AchievemenType.RESULT_3:
                Social.ReportProgress("ACHIEVEMENT_ID_RESULT_3", 100.0, (bool success) =>
                {

                });
                break;
            case AchievemenType.BOX_OPEN:
                Social.ReportProgress("ACHIEVEMENT_ID_BOX_OPEN", 100.0, (bool success) =>
                {

                });
                break;
        }

    }
}
