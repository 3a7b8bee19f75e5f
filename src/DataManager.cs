/*
 * Holds the current and best score on one shared object, and saves the best score and the tutorial
 * count in PlayerPrefs. Initialize must run first to load TopScore. CompleteLevel saves whatever
 * TopScore holds, without comparing it to the saved value.
 */
using UnityEngine;

public class DataManager : Singleton<DataManager> {

    private const string TopScoreKey = "TopScore";
    private const string TutorialKey = "SeenTutorial";

    public bool Initialized { get; private set; }

    public int CurrentScore { get; set; }

    public int TopScore { get; set; }

    public void Initialize() {
        TopScore = PlayerPrefs.GetInt(TopScoreKey, 0);
        Initialized = true;
    }

    public void CompleteLevel() {
        PlayerPrefs.SetInt(TopScoreKey, TopScore);
        PlayerPrefs.Save();
    }

    // How many times the tutorial was shown.
    public static int HasSeenTutorialFlag() {
        return PlayerPrefs.GetInt(TutorialKey, 0);
    }

    public static void SetSeenTutorialFlag(int count) {
        PlayerPrefs.SetInt(TutorialKey, count);
        PlayerPrefs.Save();
    }
}
