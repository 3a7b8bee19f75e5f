/*
 * Drives the main menu scene. On Start it makes sure the data and audio singletons are
 * initialized, stops game music, loads ads, syncs the sound icon and hooks the ShareUtils
 * screenshot events. It then decorates the menu by giving each spawn point a coin-flip chance of
 * receiving a random shape from FallingPatterns. createPlayerPattern fills the shared
 * playerPatternConfig and SpawnNextPlayerStep reads it back, so the two must run in that order.
 * Buttons route to sharing, the leaderboard, scene 1 and sound toggling.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class MainMenuHandler : MonoBehaviour {

    [SerializeField] private GoogleAnalyticsV4 analytics;
    [SerializeField] private ExitPopUpUtils exitPopUtils;
    [SerializeField] private Image toggleSoundImage;
    [SerializeField] private Sprite[] soundImages;
    [SerializeField] private GameObject[] gameOverItems;
    [SerializeField] private GameObject[] gameShareOverItems;
    public Lean.LeanPool PoolGamePiece;

    [SerializeField] private Vector3[] gameStepSpownPositions;
    [SerializeField] private GameObject[] objSpawnPoints;
    [SerializeField] private float pieceHeight;

    private ShareUtils shareUtils;
    private List<GameObject> spawnedClones = new List<GameObject>();
	/// <summary>
	/// Column count used to wrap pattern offsets, so gameStepSpownPositions needs at least this
	/// many entries.
	/// </summary>
	private int NO_PIECES =  4;
    /// <summary>
    /// Scratch settings for the next shape, overwritten by each createPlayerPattern call.
    /// </summary>
    private SpawnController.PlayerPatternConfig playerPatternConfig = new SpawnController.PlayerPatternConfig();
    private float dropSpeed = 5.0f;

    void Awake() {

    }

    // Use this for initialization
    void Start() {
        if (!DataManager.Instance.Initialized) {
            DataManager.Instance.Initialize();
        }

        if (!AudioManager.Instance.Initialized) {
            AudioManager.Instance.loadResources();
        }
        AudioManager.Instance.StopGameMusic();

        AdManager.Instance.LoadAds();

        CheckSetSoundIcon();

        shareUtils = GetComponent<ShareUtils>();
        shareUtils.Reset();
        // The screenshot events swap the normal UI items for the share-only ones and back again,
        // so the captured image shows the share layout.
        shareUtils.screenShotStartEvent += () => { PrepareForScreenShot(); };
        shareUtils.screenShotEndEvent += () => { DoneScreenShot(); };

        for (int i = 0; i < objSpawnPoints.Length; i++) {
            // Random.Range(0,2) returns 0 or 1, which gives each spawn point about an even chance.
            // New shapes stop only once more than 86 pieces exist, so the last shape spawned can
            // push the count past that.
            bool spawn = Random.Range(0,2) > 0;
            if (spawn && spawnedClones.Count <= 86) {
                createPlayerPattern();
                SpawnNextPlayerStep(playerPatternConfig.index, playerPatternConfig.reverse, playerPatternConfig.lineIndexesOffset, playerPatternConfig.color, i);
            }
        }
        analytics.LogScreen("MainMenu");

    }

    private void PrepareForScreenShot() {
        foreach (GameObject item in gameOverItems) {
            item.SetActive(false);
        }
        foreach (GameObject item in gameShareOverItems) {
            item.SetActive(true);
        }
    }

    private void DoneScreenShot() {
        foreach (GameObject item in gameOverItems) {
            item.SetActive(true);
        }
        foreach (GameObject item in gameShareOverItems) {
            item.SetActive(false);
        }
    }

    public void ShareClicked() {
        shareUtils.ScreenshotEncodeAndShare(-1);
    }

    public void ShowLeaderboard() {
        LeaderBoardHandler.Instance.TryShowLeaderboard();
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            exitPopUtils.ShowExitPopUps();
        }
    }

    void createPlayerPattern() {
        playerPatternConfig.index = Random.Range(0, FallingPatterns.fallingPatterns.Count);
        playerPatternConfig.reverse = (Random.Range(0, 2) == 1);
        playerPatternConfig.lineIndexesOffset = Random.Range(0, NO_PIECES);
        // The colour pair shares the shape's index, and reversed shapes take the second colour.
        playerPatternConfig.color = ((Color[])FallingPatterns.colorPatterns[playerPatternConfig.index])[playerPatternConfig.reverse ? 1 : 0];
    }

    void SpawnNextPlayerStep(int index, bool reverse, int lineIndexesOffset, Color color, int spawnPositionIndex) {
        ArrayList pieces = (ArrayList)FallingPatterns.fallingPatterns[index];
        float nextStepYPosition = 0;

        for (int j = 0; j < pieces.Count; j++) {
            // When reversed, rows are walked from last to first, so the last stored row is placed
            // first at y 0.
            int[] piece = (int[])pieces[reverse ? pieces.Count - 1 - j : j];
            for (int k = 0; k < piece.Length; k++) {
                GameObject gamePiece = PoolGamePiece.FastSpawn(Vector3.zero, Quaternion.identity);
                gamePiece.transform.SetParent(objSpawnPoints[spawnPositionIndex].transform, false);
                // Offsets wrap into the column range: offset 2 with shift 3 gives (2+3)%4 = 1.
                int realIndex = (piece[k] + lineIndexesOffset) % NO_PIECES;
                gamePiece.transform.position = objSpawnPoints[spawnPositionIndex].transform.position;
                 
                // Only x and z come from the column's spawn position. y grows by pieceHeight per
                // row, relative to the spawn point the piece is parented to.
                gamePiece.transform.localPosition = new Vector3(
                    gameStepSpownPositions[realIndex].x,
                    nextStepYPosition,
                    gameStepSpownPositions[realIndex].z);

                ColoredMesh coloredMesh = gamePiece.GetComponent<ColoredMesh>();
                coloredMesh.cubeColor = color;
                coloredMesh.UpdateColor();
                
                spawnedClones.Add(gamePiece);
            }
            nextStepYPosition += pieceHeight;
        }
    }

    public void PlayGame() {
        SceneManager.LoadScene(1);
    }

    public void ToogleSound() {
        // Sound and music are both set from the flipped sound setting, so they stay in step after
        // the toggle.
        bool nSound = !AudioManager.HasSound();
        AudioManager.SetSound(nSound);
        AudioManager.SetMusic(nSound);
        CheckSetSoundIcon();
    }

    public void CheckSetSoundIcon() {
        if (AudioManager.HasSound()) {
            // soundImages[0] is shown while sound is on and soundImages[1] while it is off.
            toggleSoundImage.sprite = soundImages[0];
        } else {
            toggleSoundImage.sprite = soundImages[1];
        }
    }
}
