using UnityEngine;

/// <summary>
/// Reports the high score and the achievements to the game service, and opens its pages.
/// Other scripts fill countVisual (visual effects seen) and boolArray (one entry a ball kind eaten).
/// </summary>
public class PlayGame : MonoBehaviour
{
    public static PlayGame instance;
    public int countVisual;
    public bool[] boolArray = new bool[9];

    private const string highScoreBoard = "highScore";

    void Awake()
    {
        instance = this;
    }

    public void SubmitScore(int score)
    {
        Social.ReportScore(score, highScoreBoard, success => { });
    }

    public void Unlock50Pts()
    {
        Unlock("eat50");
    }

    public void Unlock120Pts()
    {
        Unlock("eat120");
    }

    public void Unlock500Pts()
    {
        Unlock("eat500");
    }

    public void Unlock20Visual()
    {
        Unlock("visual20");
    }

    public void UnlockEatAllBall()
    {
        Unlock("eatAllBalls");
    }

    public void UnlockFiveGames()
    {
        Step("games5", 5);
    }

    public void UnlockRevive5()
    {
        Step("revive5", 5);
    }

    public void UnlockRevive20()
    {
        Step("revive20", 20);
    }

    public void ShowScore()
    {
        Social.ShowLeaderboardUI();
    }

    public void ShowAchievement()
    {
        Social.ShowAchievementsUI();
    }

    private void Unlock(string achievement)
    {
        Social.ReportProgress(achievement, 100, success => { });
    }

    /// <summary>
    /// Adds one step to a step achievement, keeps the count in PlayerPrefs and reports its share.
    /// </summary>
    private void Step(string achievement, int steps)
    {
        float done = PlayerPrefs.GetFloat(achievement) + 1;
        PlayerPrefs.SetFloat(achievement, done);
        Social.ReportProgress(achievement, Mathf.Min(100, 100 * done / steps), success => { });
    }
}
