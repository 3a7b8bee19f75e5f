/*
 * Runs the in-game HUD and overlays. It shows score and level text, announces new levels, fills
 * the game-over panel and records scores through DataManager, and toggles pause, sound and ads.
 * Awake wires the ShareUtils screenshot events and shows the tutorial image on first play. Start
 * creates the ThemeColorHandler and launches an endless coroutine that recolours the background
 * and stars. Other code pushes values through Score and Level, whose setters refresh the UI text
 * on every assignment.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;

public class ScoreController : MonoBehaviour {
    [SerializeField] private GameObject tutorialImage;
    [SerializeField] private MeshRenderer bgRenderer;
    [SerializeField] private MeshRenderer[] starsRenderers;

    [SerializeField] private Text newLevelText;

    [SerializeField] private Image toggleSoundImage;
    [SerializeField] private Sprite[] soundImages;

    [SerializeField] private GameObject[] gameOverItems;
    [SerializeField] private GameObject[] gameShareOverItems;
    [SerializeField] private Text shareScoreText;

    [SerializeField] private Text gameOverScoreText;
    [SerializeField] private Text gameOverLevelText;
    [SerializeField] private Text gameOverBestText;
    [SerializeField] private GameObject pauseContainer;
    [SerializeField] private GameObject gameOverContainer;
    [SerializeField] private Text scoreText;
    [SerializeField] private Text levelText;
    private int score = 0; // The player's score.
    private int level;

    private ShareUtils shareUtils;
    private ThemeColorHandler themeColorHandler;

    // Use this for initialization
    void Awake() {

        shareUtils = GetComponent<ShareUtils>();
        shareUtils.Reset();
        shareUtils.screenShotStartEvent += () => { PrepareForScreenShot(); };
        shareUtils.screenShotEndEvent += () => { DoneScreenShot(); };
        AdManager.Instance.HideBanner();

        // The tutorial flag works as a counter: at 0 or below the image is shown and the counter
        // is raised by one, so later loads skip it.
        if (DataManager.HasSeenTutorialFlag() <= 0) {
            tutorialImage.SetActive(true);
            DataManager.SetSeenTutorialFlag(DataManager.HasSeenTutorialFlag() + 1);
        }
    }

    public void hideTutorialImage() {
        // Deactivates the image only when it is currently active in the hierarchy, and otherwise
        // does nothing.
        if (tutorialImage.activeInHierarchy) {
            tutorialImage.SetActive(false);
        }
    }

    // Use this for initialization
    void Start() {
        // The handler must exist before SetTheme starts the coroutine, because the coroutine calls
        // GetNextColor on its first step.
        themeColorHandler = new ThemeColorHandler();
        SetTheme();
        CheckSetSoundIcon();
    }

    public int Level {
        get {
            return level;
        }
        set {
            // Only a rise calls OnNewLevel, and setting the same or a lower value just updates the
            // text. Going from 1 to 2 shows "LEVEL 2", while reaching 1 shows nothing because
            // OnNewLevel ignores levels of 1 or less.
            if (value > level) {
                OnNewLevel(value);
            }
            level = value;
            levelText.text = string.Empty + level;
        }
    }

    public int Score {
        get {
            return score;
        }
        set {
            score = value;
            scoreText.text = string.Empty + score;
        }
    }

    public void OnNewLevel(int newLevel) {
        if (newLevel > 1) {
            newLevelText.text = "LEVEL " + newLevel;
            newLevelText.gameObject.SetActive(true);
        }
    }

    public void ResetShare() {
        shareUtils.Reset();
    }

    private void PrepareForScreenShot() {
        foreach (GameObject item in gameOverItems) {
            item.SetActive(false);
        }

        foreach (GameObject item in gameShareOverItems) {
            item.SetActive(true);
        }

        // The share caption uses the score held at the moment of capture.
        shareScoreText.text = "I just scored " + score + " points at #Jengris";
    }

    private void DoneScreenShot() {
        foreach (GameObject item in gameOverItems) {
            item.SetActive(true);
        }

        foreach (GameObject item in gameShareOverItems) {
            item.SetActive(false);
        }
    }

    public void ShowGameOver() {
        // The top score is updated before the texts are filled, so a new record shows as its own
        // best: a score of 120 over a best of 100 displays "SCORE (BEST 120)".
        DataManager.Instance.CurrentScore = score;
        if (score > DataManager.Instance.TopScore) {
            DataManager.Instance.TopScore = score;
        }

        gameOverScoreText.text = string.Empty + score;
        gameOverLevelText.text = string.Empty + level;
        gameOverBestText.text = "SCORE (BEST " + DataManager.Instance.TopScore + ")";

        gameOverContainer.SetActive(true);

        DataManager.Instance.CompleteLevel();

        AdManager.Instance.ShowBanner();
        AdManager.Instance.ShowInterstitial();
        AudioManager.Instance.StopGameMusic();
    }

    public void HideGameOver() {
        gameOverContainer.SetActive(false);
        AdManager.Instance.HideBanner();
    }

    public void ShareClicked() {
        shareUtils.ScreenshotEncodeAndShare(score);
    }

    public void LeaderBoardsClicked() {
        LeaderBoardHandler.Instance.TryShowLeaderboard();
    }

    public void LikeClicked() {
    }

    public void pauseApp() {
        AudioManager.Instance.PauseGameMusic();
        pauseContainer.SetActive(true);
        AdManager.Instance.ShowBanner();
    }

    public void unPauseApp() {
        pauseContainer.SetActive(false);
        AdManager.Instance.HideBanner();
        AudioManager.Instance.PlayGameMusic();
    }

    public void checkQuit() {
        // Acts as a back-button toggle, keyed on whether the pause panel is visible.
        if (!pauseContainer.activeInHierarchy) {
            pauseApp();
        } else {
            unPauseApp();
        }
    }

    public void LoadMainMenu() {
        AudioManager.Instance.StopGameMusic();
        SceneManager.LoadScene(0);
    }

    public void ToogleSound() {
        bool nSound = !AudioManager.HasSound();
        AudioManager.SetSound(nSound);
        AudioManager.SetMusic(nSound);
        CheckSetSoundIcon();
        // After the setting is flipped, game music is stopped or restarted at once to match the
        // new state.
        if (!AudioManager.HasSound()) {
            AudioManager.Instance.StopGameMusic();
        }
        else {
            AudioManager.Instance.PlayGameMusic();
        }
    }

    public void CheckSetSoundIcon() {
        if (AudioManager.HasSound()) {
            toggleSoundImage.sprite = soundImages[0];
        } else {
            toggleSoundImage.sprite = soundImages[1];
        }
    }

    public void SetTheme() {
        StartCoroutine("ThemeChangeCoroutine");
    }

    IEnumerator ThemeChangeCoroutine() {
        // Loops for the component's lifetime, recolouring every 0.03 seconds, and each call to
        // SetTheme starts another such loop. GetNextColor must return at least three colours, used
        // for top, bottom and stars.
        while (true) {
            Color[] c = themeColorHandler.GetNextColor();
            // sharedMaterial changes the material asset itself, so every renderer using it changes
            // too, and in the editor the change persists on the asset.
            bgRenderer.sharedMaterial.SetColor("_TopColor", c[0]);
            bgRenderer.sharedMaterial.SetColor("_BottomColor", c[1]);
            starsRenderers[0].sharedMaterial.SetColor("_Color", c[2]);
            yield return new WaitForSeconds(0.03f);
        }
    }
}
