/*
 * Reports an achievement as 100 percent done through Unity's Social API, using the enum member's
 * name as its id, and logs whether it was unlocked. Instance finds the manager on first use.
 */
using UnityEngine;

public class GPManager : MonoBehaviour
{
    public static GPManager instance;

    public enum AchievementType
    {
        TenKM,
        FiftyKM,
        TwoFiftyKM,
        Survivor,
        Trailblazer
    }

    public static GPManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<GPManager>();

            return instance;
        }
    }

    public void UnlockAchievement(AchievementType achievement)
    {
        Social.ReportProgress(achievement.ToString(), 100.0, (bool success) =>
        {
            Debug.Log("Achievement " + achievement.ToString() + (success ? " unlocked" : " not unlocked"));
        });
    }
}
