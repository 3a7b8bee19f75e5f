/*
 * Runs a stacking game on a board of four-column lines that rises a little every frame inside a
 * world container that spins continuously. The player holds a pattern of lines above the board,
 * rotates it with sideways swipes and drops it with a downward swipe. Dropped sets fall until one
 * column meets the board, then merge into the board lines. Full lines flash white and are removed,
 * and the leftover pieces above them are regrouped into new falling sets. Scoring past a threshold
 * raises the level and rise speed and clears the whole board. spawnedClones, fallingLines,
 * rotatingPlayerClones, movedSteps and lastBottomPositionStart are the shared state that ties
 * these steps together.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using Lean;

public class SpawnController : MonoBehaviour {

	/// <summary>
	/// Number of column slots per line. LinePieces arrays, colIndexes, the four-entry distance
	/// array in CalculateStackTops and the rotation shift all assume this width.
	/// </summary>
	public const int NO_PIECES = 4;

	[SerializeField] private bool DebugStop = false;

	[SerializeField] private ScoreController scoreController = null;

	[SerializeField] private float spawnNewElementsTime = 0f;

	/// <summary>
	/// Y of the lowest start line. FastSpawnClones copies it into lastBottomPositionStart.
	/// lastBottomPositionStart + movedSteps - pieceHeight then serves as a floor: the Y of an
	/// imaginary line below the stack, used for columns that have no piece under a falling set.
	/// </summary>
	[SerializeField] private float bottomPositionStart;
	private float lastBottomPositionStart = 0f;

	[SerializeField] private GameObject nextStepContainer = null;

	[SerializeField] private GameObject currentPlayerStepContainer = null;

	[SerializeField] private float rotationSpeed;

	[SerializeField] private Vector3[] gameStepSpownPositions;

	[SerializeField] private GameObject gameWorldContainer = null;

	[SerializeField] private int startStepsCount;

	[SerializeField] private float playerPiecesPosition;

	[SerializeField] private float playerPiecesSpawnPosition;

	[SerializeField] private float pieceHeight;

	[SerializeField] private float bottomLimit;

	/// <summary>
	/// Preview pieces in nextStepContainer, rebuilt by every SpawnNextPlayerStep call.
	/// </summary>
	public List<GameObject> spawnedNextClones = new List<GameObject>();

	/// <summary>
	/// Board lines ordered bottom to top, so index 0 is the lowest and the last entry is the top.
	/// CalculateStackTops, the landing merge in Update and CheckGameOver all depend on this order.
	/// </summary>
	public List<GameObject> spawnedClones = new List<GameObject>();
	/// <summary>
	/// Every piece CreateLine takes from PoolGamePiece. Entries are removed as pieces are
	/// despawned, so ClearLevel can return whatever is still registered.
	/// </summary>
	private List<GameObject> spawnedPiecesClones = new List<GameObject>();

	/// <summary>
	/// Lines of the current player pattern, parented to currentPlayerStepContainer and created
	/// bottom row first.
	/// </summary>
	private List<GameObject> rotatingPlayerClones = new List<GameObject>();

	/// <summary>
	/// Sets of lines in flight. Update moves them down and lands them, and RemoveLines adds or
	/// splits them.
	/// </summary>
	private List<FallingLineSets> fallingLines = new List<FallingLineSets>();

	private float dropSpeed = 18f;

	private float lastSpawnedPieceYPosition;

	/// <summary>
	/// riseSpeed starts at 0.07 and each level-up adds speedRiseDeltas[(Level-1)%5]. Level 1 to 2
	/// adds 0.03, giving 0.10, and level 2 to 3 adds 0.02, giving 0.12. After the fifth delta the
	/// cycle wraps back to 0.03.
	/// </summary>
	private float startRiseSpeed = 0.07f;
	private float[] speedRiseDeltas = new float[] { 0.03f, 0.02f, 0.02f, 0.02f, 0.01f };
	private float riseSpeed;

	private float currentRotation = 0f;

	/// <summary>
	/// Column pool that CreateLine copies for each line, so each line picks three distinct columns.
	/// </summary>
	private int[] colIndexes = new int[] { 0, 1, 2, 3 };

	private StackColorHandler colorHandler;

	private float topSpawnedPiecesYPosition;

	public LeanPool Pool = null;

	public LeanPool PoolGamePiece = null;
	public LeanPool NextPoolGamePiece = null;

	public LeanPool DestroyEffectPool = null;

	private int pieceScore = 1;

	private bool gameOver = false;

	private bool canRotate = false;
	private int currentSpawnIndex = 0;

	/// <summary>
	/// Score that must be exceeded to level up. After a full board clear, ClearAllElements sets it
	/// to Score + lastIncreaseDelta[(Level-1)%6]. For example, a score of 260 at level 1 raises the
	/// level to 2, and the new threshold becomes 260 + 300 = 560.
	/// </summary>
	private int lastIncreaseScore = 250;
	private int[] lastIncreaseDelta = new int[]{250, 300, 350, 400, 450, 500};

	/// <summary>
	/// Set by IncreaseSpeed while the whole board flashes and is rebuilt. Update skips falling and
	/// rising while it is set, and drop swipes are ignored. removeLinesCoroutine and RestartLevel
	/// clear it.
	/// </summary>
	private bool removingAllStack = false;

	/// <summary>
	/// Used both as the fade-to-white tween length and as the coroutine wait, so lines disappear
	/// when the fade ends.
	/// </summary>
	private float lineDestroyTime = 0.5f;
	/// <summary>
	/// Set by pause and by game over. UpdateKeys still runs while it is set, so Escape keeps
	/// working and the world container keeps spinning.
	/// </summary>
	private bool isStopped = false;

	/// <summary>
	/// Describes one player pattern: a row index into FallingPatterns.fallingPatterns, whether rows
	/// are taken in reverse, a column offset added modulo NO_PIECES, and the color taken from
	/// colorPatterns[index] at slot 1 when reversed, else slot 0.
	/// </summary>
	public class PlayerPatternConfig {
		public int index;
		public bool reverse;
		public int lineIndexesOffset;
		public Color color;
	}

	/// <summary>
	/// Holds the pattern for the upcoming step. SpawnPlayerSteps builds from it, then rerolls it
	/// for the preview.
	/// </summary>
	private PlayerPatternConfig playerPatternConfig = null;
		
	/// <summary>
	/// Total rise since the last reset. Adding it to lastBottomPositionStart keeps the floor moving
	/// with the stack.
	/// </summary>
	private float movedSteps = 0;

	// Use this for initialization
	void Start () {

		Singleton<AudioManager>.Instance.PlayGameMusic();

		// colorHandler must exist before FastSpawnClones, because CreateLine asks it for each
		// start line's color.
		topSpawnedPiecesYPosition = bottomPositionStart + (startStepsCount - 1) * pieceHeight;

		riseSpeed = startRiseSpeed;

		colorHandler = new StackColorHandler();

		FastSpawnClones();

		SpawnPlayerSteps ();

		scoreController.Level = 1;
		scoreController.Score = 0;
	}


	/// <summary>
	/// Escape goes to the menu after game over; otherwise it toggles pause, calling checkQuit in
	/// both directions. The container rotation below runs every frame, since Update calls this
	/// before its pause check.
	/// </summary>
	void UpdateKeys() {
		if (Input.GetKeyDown(KeyCode.Escape)) { 

			if(gameOver) {
				scoreController.LoadMainMenu();
			} else {
			
				if (!isStopped) {
					scoreController.checkQuit();
					pauseApp();
				} else {
					scoreController.checkQuit();
					unpauseApp();
				}
			}
		}

		float angleContainerRotationSpeed = Time.deltaTime * rotationSpeed;
		gameWorldContainer.transform.Rotate(Vector3.up, angleContainerRotationSpeed);
	}

	/// <summary>
	/// Each frame, every falling set moves down dropSpeed * deltaTime, clamped so its checked piece
	/// stops exactly one pieceHeight above the piece below it. On landing, rows that overlap board
	/// lines give their pieces to those lines. Rows above the stack top become new board lines.
	/// Other sets then recompute their stops, and full lines are queued for removal. The board
	/// rises afterwards in every unpaused frame.
	/// </summary>
	void Update () {

		UpdateKeys();

		if (isStopped) {
			return;
		}

		if (removingAllStack) {
			return;
		}
			
		List<GameLine> linesToRemove = new List<GameLine>();

		if (fallingLines.Count > 0) {
			for (int i = 0; i < fallingLines.Count; i++) {
				FallingLineSets fallingSet = fallingLines [i];

				// At 60 fps this is 18 / 60 = 0.3 units per frame.
				float movingDelta = dropSpeed * Time.deltaTime;
				float belowPositionY = 0;
				// A negative IndexToCheck means no stop column is known yet, so the support pieces
				// are looked up again before use.
				if (fallingSet.IndexToCheck < 0) {
					CalculateStackTops(fallingSet);
				}
					
				// Above is the set's lowest piece in the column with the smallest gap. Below is
				// the highest board piece under it, or the floor Y when that column of the board
				// is empty.
				float aboveStartLineY = fallingSet.AboveLineToStartCheck [fallingSet.IndexToCheck].transform.position.y;
				if (fallingSet.BelowLineToStartCheck [fallingSet.IndexToCheck] != null) {
					belowPositionY = fallingSet.BelowLineToStartCheck [fallingSet.IndexToCheck].transform.position.y;
				} else {
					belowPositionY = lastBottomPositionStart + movedSteps - pieceHeight;
				}


				// Example with pieceHeight 1 and delta 0.3: above at 4.2 and below at 3.0 gives
				// 3.9 < 4.0, so the delta shrinks to 4.2 - 3.0 - 1 = 0.2. The piece lands exactly
				// at 4.0 and the set stops.
				if (aboveStartLineY - movingDelta < belowPositionY + pieceHeight) {					
					movingDelta = (aboveStartLineY - belowPositionY - pieceHeight);
					fallingSet.IsFalling = false;
				}

				foreach (GameLine fallingLine in fallingSet.FallingLines) {
					fallingLine.transform.position = new Vector3 (fallingLine.transform.position.x, fallingLine.transform.position.y - movingDelta, fallingLine.transform.position.z);
				}

				if (!fallingSet.IsFalling) {

					Singleton<AudioManager>.Instance.PlayLineLand();

					int linesToSet = fallingSet.LineStopIndex - fallingSet.FallingLineStopIndex;


					// Covers only rows that overlap existing board lines. Each piece is reparented
					// into the board line's slot and the emptied falling line object goes back to
					// Pool. A board line that reaches four pieces is queued once.
					for (int j = linesToSet; j >= 0 && j < spawnedClones.Count && j < linesToSet + fallingSet.FallingLines.Count; j++) {

						int lineSetIndex = j - linesToSet;
						GameLine fallingLine = fallingSet.FallingLines[lineSetIndex];

						GameLine cloneLine = spawnedClones [j].GetComponent<GameLine> ();
						int piecesSetLine = 0;

						for (int k = 0; k < NO_PIECES; k++) {

							if (fallingLine.LinePieces [k] != null) {
								fallingLine.LinePieces[k].name = "===" + fallingLine.LinePieces[k].name;
								fallingLine.LinePieces [k].transform.SetParent (cloneLine.transform);
								cloneLine.LinePieces [k] = fallingLine.LinePieces [k];
								fallingLine.LinePieces [k] = null;
							}

							if (cloneLine.LinePieces [k] != null) {
								piecesSetLine++;
							}
						}									

						// IsRemoving keeps a line from being queued again while its flash delay
						// runs.
						if (piecesSetLine == NO_PIECES && !cloneLine.IsRemoving) {
							linesToRemove.Add (cloneLine);
							cloneLine.IsRemoving = true;
						}

						Pool.FastDespawn (fallingLine.gameObject);
					}

					// Rows beyond the stack top keep their own line objects. Each is snapped one
					// pieceHeight above the previous one, starting from the top line or from the
					// floor when the board is empty. With the top at y=6 and pieceHeight 1, they
					// go to 7, 8, and so on, and are appended in order to keep bottom-to-top
					// ordering.
					List <GameObject> newLinesList = new List<GameObject> ();
					int linesTailCount = 0;
					for (int j = spawnedClones.Count; j < linesToSet + fallingSet.FallingLines.Count; j ++) {

						int lineSetIndex = j - linesToSet;
						Vector3 spawnPosition = Vector3.zero;
						if (spawnedClones.Count > 0) {
							spawnPosition = new Vector3 (0, spawnedClones[spawnedClones.Count - 1].transform.position.y + pieceHeight * (linesTailCount + 1), 0);
						} else {
							spawnPosition = new Vector3 (0, lastBottomPositionStart + movedSteps - pieceHeight + pieceHeight * (linesTailCount + 1), 0);
						}

						GameLine setLine = fallingSet.FallingLines[lineSetIndex];
						setLine.gameObject.transform.SetParent(gameWorldContainer.transform);
						setLine.gameObject.transform.position = spawnPosition;
						newLinesList.Add (setLine.gameObject);

						setLine.gameObject.name = "~~~~" + (spawnedClones.Count + linesTailCount);
						linesTailCount++;
					}

					foreach (GameObject gameObject in newLinesList) {
						spawnedClones.Add (gameObject);
					}

					// The board just changed shape, so every other set's support pieces and stop
					// indexes, both after and before i, are recomputed.
					for (int j = i + 1; j < fallingLines.Count; j ++) {
						FallingLineSets fallingSetNext = fallingLines [j];
						CalculateStackTops (fallingSetNext);
					}

					for (int j = i - 1; j >= 0; j --) {
						FallingLineSets fallingSetPrev = fallingLines [j];
						CalculateStackTops (fallingSetPrev);
					}
				}
			}

			// Landed sets are removed only after the loop, so index i stays valid while iterating.
			fallingLines.RemoveAll (fallingSet => !fallingSet.IsFalling);

			if (linesToRemove.Count > 0) {
				// Full lines from every landing this frame are removed together.
				StartLinesRemoval (linesToRemove, true);
			}
		}

		MoveStepsUp ();
	}

	public void ReplayClicked () {
		scoreController.ResetShare ();

		Singleton<AudioManager>.Instance.RePlayGameMusic();

		// Reloads the scene at build index 1.
		SceneManager.LoadScene (1);
	}

	/// <summary>
	/// Despawns everything, resets counters and flags, then rebuilds the start stack and a player
	/// step, in that order.
	/// </summary>
	public void RestartLevel() {

		ClearLevel();

		removingAllStack = false;

		movedSteps = 0;

		FastSpawnClones();

		SpawnPlayerSteps();

		scoreController.HideGameOver();

		gameOver = false;
		isStopped = false;
	}

	/// <summary>
	/// Returns every line and piece to its pool: preview pieces to NextPoolGamePiece, board and
	/// falling lines to Pool with their pieces to PoolGamePiece, then any registered leftovers and
	/// the player lines.
	/// </summary>
	public void ClearLevel() {

		scoreController.Level = 1;
		scoreController.Score = 0;

		riseSpeed = startRiseSpeed;

		lastIncreaseScore = 250;

		//Clear Next steps
		foreach (GameObject gamePieceClone in spawnedNextClones) {
			NextPoolGamePiece.FastDespawn (gamePieceClone);
		}
		spawnedNextClones.Clear ();

		//Clear game lines
		foreach (GameObject gamePieceClone in spawnedClones) {
			GameLine gameLine = gamePieceClone.GetComponent<GameLine> ();
			for (int i = 0; i < gameLine.LinePieces.Length; i++) {
				if (gameLine.LinePieces [i] != null) {
					PoolGamePiece.FastDespawn (gameLine.LinePieces [i].gameObject);
					spawnedPiecesClones.Remove (gameLine.LinePieces [i].gameObject);
					gameLine.LinePieces [i].transform.SetParent (null);
					gameLine.LinePieces [i] = null;
				}
			}
			Pool.FastDespawn (gameLine.gameObject);
		}
		spawnedClones.Clear ();

		//Clear other bouncing and falling pieces
		foreach (FallingLineSets fallingSet in fallingLines) {
			foreach (GameLine fallingLine in fallingSet.FallingLines) {
				Pool.FastDespawn (fallingLine.gameObject);
				foreach (GameObject gamePieceClone in fallingLine.LinePieces) {
					if (gamePieceClone != null) {
						spawnedPiecesClones.Remove (gamePieceClone);
						gamePieceClone.transform.SetParent (null);
						PoolGamePiece.FastDespawn (gamePieceClone);
					}
				}
			}
			fallingSet.FallingLines.Clear ();
		}
		fallingLines.Clear ();

		// Reaches pieces not handled through a line above, such as those of the player lines,
		// which CreateLine also registered.
		foreach (GameObject gameObject in spawnedPiecesClones) {
			gameObject.transform.SetParent (null);
			PoolGamePiece.FastDespawn (gameObject);
		}
		spawnedPiecesClones.Clear ();

		foreach (GameObject playerGameLines in rotatingPlayerClones) {
			Pool.FastDespawn (playerGameLines);
		}
		rotatingPlayerClones.Clear ();

	}

	/// <summary>
	/// Fades each piece to white over lineDestroyTime, then starts the removal coroutine. The
	/// arguments are packed into an object array because the string form of StartCoroutine takes a
	/// single parameter. boardLines true means ordinary full-line removal; false means the whole
	/// board is being reset.
	/// </summary>
	public void StartLinesRemoval (List<GameLine> linesToRemove, bool boardLines) {

		foreach (GameLine gameLineToRemove in linesToRemove) {
			for (int i = 0; i < gameLineToRemove.LinePieces.Length; i ++) {
				if (gameLineToRemove.LinePieces [i] != null) {
					
					var coloredMesh = gameLineToRemove.LinePieces[i].gameObject.GetComponent<ColoredMesh> ();
					Color cubeColor = coloredMesh.cubeColor;

					LeanTween.value (gameObject, col => {
						coloredMesh.cubeColor = col;
						coloredMesh.UpdateColor();
					}, cubeColor, Color.white, lineDestroyTime);
				}
			}
		}

		StartCoroutine ("removeLinesCoroutine", new object[]{linesToRemove, boardLines});
	}

	/// <summary>
	/// After the fade, spawns one particle per line at its position, tilted 270 degrees on X, plays
	/// a sound, and schedules the particle's return after one second.
	/// </summary>
	IEnumerator removeLinesCoroutine (object[] args) {

		List<GameLine> linesToRemove = (List<GameLine>)args [0];
		bool isBoardLines = (bool)args [1];

		yield return new WaitForSeconds (lineDestroyTime);

		foreach (GameLine gameLineToRemove in linesToRemove) {
			GameObject particle = DestroyEffectPool.FastSpawn(gameLineToRemove.transform.position, Quaternion.Euler(270, 0, 0));
			particle.SetActive(true);

			Singleton<AudioManager>.Instance.PlayLineRemove();

			StartCoroutine ("removeParticleCoroutine", particle);
		}


		// If a full clear started during the wait, board removal is skipped, because
		// ClearAllElements will despawn those lines.
		if (isBoardLines) {
			if (!removingAllStack) {
				RemoveLines (linesToRemove);
			}
		} else {

			// Full reset path: everything is cleared, movedSteps goes back to 0 and
			// FastSpawnClones resets lastBottomPositionStart, so the floor formula lines up with
			// the new start stack before rising resumes.
			ClearAllElements ();
			movedSteps = 0;
			FastSpawnClones ();

			removingAllStack = false;
		}
	}

	/// <summary>
	/// Despawns falling and board lines with their pieces, then sets the next level threshold from
	/// the current score and level. Player lines and the preview are left in place, so the current
	/// player step survives a level-up.
	/// </summary>
	public void ClearAllElements () {
		//Clear other bouncing and falling pieces
		foreach (FallingLineSets fallingSet in fallingLines) {
			foreach (GameLine fallingLine in fallingSet.FallingLines) {
				Pool.FastDespawn (fallingLine.gameObject);
				for (int i = 0; i < fallingLine.LinePieces.Length; i ++) {
					if (fallingLine.LinePieces [i] != null) {
						//Recycle
						PoolGamePiece.FastDespawn (fallingLine.LinePieces [i].gameObject);
						spawnedPiecesClones.Remove (fallingLine.LinePieces [i].gameObject);
						fallingLine.LinePieces [i].transform.SetParent (null);
						fallingLine.LinePieces [i] = null;
					}
				}
			}
			fallingSet.FallingLines.Clear ();
		}
		fallingLines.Clear ();

		foreach (GameObject gamePieceClone in spawnedClones) {
			GameLine gameLine = gamePieceClone.GetComponent<GameLine> ();
			for (int i = 0; i < gameLine.LinePieces.Length; i++) {
				if (gameLine.LinePieces [i] != null) {
					PoolGamePiece.FastDespawn (gameLine.LinePieces [i].gameObject);
					spawnedPiecesClones.Remove (gameLine.LinePieces [i].gameObject);
					gameLine.LinePieces [i].gameObject.transform.SetParent (null);
					gameLine.LinePieces [i] = null;
				}
			}
			Pool.FastDespawn (gameLine.gameObject);
		}
		spawnedClones.Clear ();

		lastIncreaseScore = scoreController.Score + lastIncreaseDelta [(scoreController.Level - 1) % lastIncreaseDelta.Length];
	}

	IEnumerator removeParticleCoroutine (GameObject particleToRemove) {
		yield return new WaitForSeconds (1);

		DestroyEffectPool.FastDespawn (particleToRemove);
	}

	/// <summary>
	/// Only board lines rise; falling sets keep their own motion. At riseSpeed 0.07 and 60 fps each
	/// frame adds about 0.00117 to every line and to movedSteps.
	/// </summary>
	private void MoveStepsUp () {
		float movedDistance = riseSpeed * Time.deltaTime;
		movedSteps += movedDistance;
		foreach (GameObject gamePieceClone in spawnedClones) {
			gamePieceClone.transform.position = new Vector3(gamePieceClone.transform.position.x, gamePieceClone.transform.position.y + movedDistance, gamePieceClone.transform.position.z);
		}

		CheckGameOver ();
	}

	/// <summary>
	/// The game ends once the top board line reaches within one pieceHeight below the player's
	/// bottom row.
	/// </summary>
	private void CheckGameOver () {
		if (spawnedClones.Count > 0) {
			if(spawnedClones [spawnedClones.Count - 1].transform.position.y >= currentPlayerStepContainer.transform.position.y + playerPiecesPosition - pieceHeight) {
				gameOver = true;
				isStopped = true;
				scoreController.ShowGameOver();
			}
		}
	}

	/// <summary>
	/// Runs at most once per clear because of the removingAllStack guard. Level is incremented
	/// before ClearStack, so ClearAllElements later computes the new threshold from the new level.
	/// </summary>
	private void IncreaseSpeed () {

		if (scoreController.Score > lastIncreaseScore && !removingAllStack) {
			riseSpeed += speedRiseDeltas [(scoreController.Level - 1) % speedRiseDeltas.Length];
			scoreController.Level++;
			removingAllStack = true;
			ClearStack ();
		}
	}

	/// <summary>
	/// Despawns pieces of the given lines and scores pieceScore each; the running count is added to
	/// the score only in the board-line branch, then reset. A removed falling line splits its set
	/// into the rows below and above it. For each run of removed board indexes, the board lines up
	/// to the next run or the top are detached into falling sets. Then lists are updated, the
	/// bottom is refilled and stops are recomputed before checking for a level-up.
	/// </summary>
	public void RemoveLines (List<GameLine> boardLines) {

		for (int i = 0; i < fallingLines.Count; i ++) {
			CalculateStackTops (fallingLines [i]);
		}

		// Sorted board indexes of removed lines. spawnedClones is not modified until later, so
		// these indexes stay valid for the run scan below.
		SortedList<int, int> indexesTailToRemove = new SortedList<int, int> ();

		List <GameObject> linesToRemove = new List<GameObject> ();
		List <GameLine> spawnedLinesToRemove = new List <GameLine> ();

		int pieceCountScore = 0;

		foreach (GameLine lineToRemove in boardLines) {
			bool removeLine = true;
			if (removeLine) {
				if (removeLine) {
					for (int i = 0; i < lineToRemove.LinePieces.Length; i++) {
						if (lineToRemove.LinePieces [i] != null) {
							PoolGamePiece.FastDespawn (lineToRemove.LinePieces [i].gameObject);
							spawnedPiecesClones.Remove (lineToRemove.LinePieces [i].gameObject);

							pieceCountScore = pieceCountScore + pieceScore;

							lineToRemove.LinePieces [i].gameObject.transform.SetParent (null);
							lineToRemove.LinePieces [i] = null;
						}
					}

					int index = spawnedClones.IndexOf(lineToRemove.gameObject);
					if (index >= 0) {
						if (!indexesTailToRemove.ContainsKey (index)) {
							indexesTailToRemove.Add (index, index);

							//Destroy Line object && mark line to remove
							Pool.FastDespawn (lineToRemove.gameObject);
							scoreController.Score = scoreController.Score + pieceCountScore;
							pieceCountScore = 0;
						}
					} else {
						Pool.FastDespawn (lineToRemove.gameObject);
						FallingLineSets lastBouncingLine = null;
						int indexLine = -1;
						for (int k = 0; k < fallingLines.Count; k++) {
							indexLine = fallingLines [k].FallingLines.IndexOf (lineToRemove);
							if (indexLine >= 0) {
								lastBouncingLine = fallingLines [k];
								break;
							}
						}
						if (lastBouncingLine != null) {
							fallingLines.Remove (lastBouncingLine);
							FallingLineSets newSet = new FallingLineSets ();
							for (int i = 0; i < indexLine; i++) {
								newSet.AddLine (lastBouncingLine.FallingLines [i]);
							}
							if (newSet.FallingLines.Count > 0) {
								newSet.IsFalling = true;
								newSet.IsPlayerSet = false;
								fallingLines.Add (newSet);
							}
							newSet = new FallingLineSets ();
							for (int i = indexLine + 1; i < lastBouncingLine.FallingLines.Count; i++) {
								newSet.AddLine (lastBouncingLine.FallingLines [i]);
							}
							if (newSet.FallingLines.Count > 0) {
								newSet.IsFalling = true;
								newSet.IsPlayerSet = false;
								fallingLines.Add (newSet);
							}
						}
					}
				} 
			}
		}

		int k1 = 0;
		var indexesTailToRemoveValues = indexesTailToRemove.Values;
		while (k1 < indexesTailToRemoveValues.Count) {
			int k1Index = indexesTailToRemoveValues [k1];

			while (k1 < indexesTailToRemoveValues.Count && indexesTailToRemoveValues [k1] == k1Index){
				k1++;
				k1Index++;
			}
			int k1EndIndex = (k1 < indexesTailToRemoveValues.Count) ? indexesTailToRemoveValues [k1] : spawnedClones.Count;

			//clear 2 consecutives lines
			if (k1Index < k1EndIndex) {

				// clone the lines to be removed
				Dictionary <int, Dictionary<int, GameObject[]>> piecesToAddForBouncing = new Dictionary<int, Dictionary<int, GameObject[]>> ();

				List<GameLine> currentSpawnedLinesToRemove = new List<GameLine> ();
				List<int> currentSpawnedLinesRemoveIndexes = new List<int> ();

				for (int k = k1Index; k < k1EndIndex; k ++) {
					GameLine lineToRemove = spawnedClones [k].GetComponent<GameLine> ();
					// Full lines still waiting for their own flash fall as whole lines and leave
					// the board list.
					if (lineToRemove.IsRemoving) {
						currentSpawnedLinesToRemove.Add (lineToRemove);
						currentSpawnedLinesRemoveIndexes.Add (k);
						spawnedLinesToRemove.Add (lineToRemove);
					} else {
						// Pieces are grouped by ColoredMesh.index, the spawn number of the player
						// step they came from (start lines use 0), then by board index. This keeps
						// pieces dropped together moving together.
						for (int i = 0; i < lineToRemove.LinePieces.Length; i ++) {
							if (lineToRemove.LinePieces [i] != null) {
								ColoredMesh lineMesh = lineToRemove.LinePieces [i].GetComponent<ColoredMesh> ();
								if (!piecesToAddForBouncing.ContainsKey (lineMesh.index)) {
									piecesToAddForBouncing[lineMesh.index] = new Dictionary<int, GameObject[]>();
								}
								if (!piecesToAddForBouncing[lineMesh.index].ContainsKey (k)) {
									piecesToAddForBouncing[lineMesh.index][k] = new GameObject[NO_PIECES];
								}
								piecesToAddForBouncing[lineMesh.index][k][i] = lineToRemove.LinePieces[i];
								lineToRemove.LinePieces [i] = null;
							}
						}
						linesToRemove.Add (lineToRemove.gameObject);
					}
				}

				FallingLineSets lastFallingLine = null;
				// Each such line ends up in its own one-line falling set, whichever branch adds
				// it.
				for (int k = 0; k < currentSpawnedLinesToRemove.Count; k ++) {
					lastFallingLine = new FallingLineSets ();
					lastFallingLine.IsFalling = true;
					lastFallingLine.IsPlayerSet = false;
					GameLine gl = currentSpawnedLinesToRemove [k];
					lastFallingLine.AddLine (gl);
					if (k < currentSpawnedLinesToRemove.Count - 1) {
						if (currentSpawnedLinesRemoveIndexes [k] + 1 != currentSpawnedLinesRemoveIndexes [k + 1]) {
							fallingLines.Add (lastFallingLine);
							lastFallingLine = null;
						}
					}
					if (lastFallingLine != null) {
						fallingLines.Add (lastFallingLine);
					}
				}

				foreach (KeyValuePair<int, Dictionary<int, GameObject[]>> kvp in piecesToAddForBouncing) {
					Dictionary<int, GameObject[]> listToMark = kvp.Value;
					if (listToMark.Count > 0) {

						FallingLineSets lastRemovedSubLine = null;
						FallingLineSets lastFallingFragmentLine = null;
						int lastMarkIndex = -1;

						foreach (KeyValuePair<int, GameObject[]> jvp in listToMark) {

							bool newFallingLine = false;
							GameLine lineToBounceBack = spawnedClones [jvp.Key].GetComponent<GameLine> ();
							lastFallingFragmentLine = lastRemovedSubLine;
							// A gap in board index within a group starts a new set, and the
							// previous one is sent falling. Each piece moves into a fresh Pool
							// line at the old line's position; the last set is added after the
							// loop.
							if (lastMarkIndex == -1 || lastMarkIndex + 1 != jvp.Key) {
								newFallingLine = true;
								lastRemovedSubLine = new FallingLineSets ();
								lastRemovedSubLine.IsPlayerSet = true;
								lastRemovedSubLine.IsFalling = false;
							}
							lastMarkIndex = jvp.Key;

							Vector3 gamelinePosition = lineToBounceBack.gameObject.transform.position;
							GameObject gameObject = Pool.FastSpawn (gamelinePosition, Quaternion.identity);
							gameObject.transform.SetParent (gameWorldContainer.transform, false);

							GameLine gameLine = gameObject.GetComponent<GameLine> ();
							ClearGameLine (gameLine);
							for (int i = 0; i < gameLine.LinePieces.Length; i ++) {
								gameLine.LinePieces [i] = jvp.Value [i];
								if (jvp.Value [i] != null) {
									jvp.Value [i].transform.SetParent (gameObject.transform);
								}
							}
							lastRemovedSubLine.AddLine (gameLine);

							if (newFallingLine && lastFallingFragmentLine != null) {
								lastFallingFragmentLine.IsFalling = true;
								fallingLines.Add (lastFallingFragmentLine);
							}
						}

						if ((lastRemovedSubLine != null) && !lastRemovedSubLine.IsFalling) {
							lastRemovedSubLine.IsFalling = true;
							fallingLines.Add (lastRemovedSubLine);
						}

					}
				}
			}
		}

		// Removes the cleared lines, the emptied lines (also despawned here), and the full lines
		// now falling from the board list.
		foreach (GameLine lineToRemove in boardLines) {
			spawnedClones.Remove (lineToRemove.gameObject);
		}

		foreach (GameObject lineToRemove in linesToRemove) {
			spawnedClones.Remove (lineToRemove);
			Pool.FastDespawn (lineToRemove.gameObject);
		}

		foreach (GameLine lineToRemove in spawnedLinesToRemove) {
			spawnedClones.Remove (lineToRemove.gameObject);
		}

		CheckAddLines (boardLines);

		for (int i = 0; i < fallingLines.Count; i ++) {
			CalculateStackTops (fallingLines [i]);
		}

		IncreaseSpeed ();
	}
		
	/// <summary>
	/// Swipe handling is active only while the component is enabled.
	/// </summary>
	protected virtual void OnEnable()
	{
		LeanTouch.OnFingerSwipe += OnFingerSwipe;
	}

	protected virtual void OnDisable()
	{
		LeanTouch.OnFingerSwipe -= OnFingerSwipe;
	}

	/// <summary>
	/// Picks a random pattern, a 50% chance of reversed rows, a column offset from 0 to 3, and the
	/// color matching the pattern and direction.
	/// </summary>
	private void createPlayerPattern () {
		playerPatternConfig.index = Random.Range(0, FallingPatterns.fallingPatterns.Count);
		playerPatternConfig.reverse = Random.Range(0, 2) == 1;
		playerPatternConfig.lineIndexesOffset = Random.Range(0, NO_PIECES);
		playerPatternConfig.color = ((Color[])FallingPatterns.colorPatterns[playerPatternConfig.index])[playerPatternConfig.reverse ? 1 : 0];
	}

	/// <summary>
	/// Locks rotation, tags the step with a new currentSpawnIndex and builds its rows starting
	/// playerPiecesSpawnPosition above playerPiecesPosition, each row pieceHeight higher. Every row
	/// then slides down by that offset in 0.25 s, and the last tween to finish unlocks rotation.
	/// The next pattern is then rolled and previewed, and slots are shifted to match the
	/// container's current rotation.
	/// </summary>
	private void SpawnPlayerSteps() {
		
		canRotate = false;

		if (playerPatternConfig == null) {
			playerPatternConfig = new PlayerPatternConfig ();
			createPlayerPattern ();
		}

		currentSpawnIndex ++;

		ArrayList drawPattern = (ArrayList)FallingPatterns.fallingPatterns [playerPatternConfig.index];

		float lineYPosition = playerPiecesPosition + playerPiecesSpawnPosition;
		for (int i = 0; i < drawPattern.Count; i ++) {

			int[] lineIndexes = (int[])drawPattern [playerPatternConfig.reverse ? drawPattern.Count - 1 - i : i];

			GameObject clone = CreateLine (lineYPosition, currentPlayerStepContainer.transform, lineIndexes, playerPatternConfig.lineIndexesOffset, playerPatternConfig.color);

			rotatingPlayerClones.Add (clone);

			lineYPosition += pieceHeight;
		}

		int linesCount = rotatingPlayerClones.Count;
		foreach (GameObject rotatingPlayerClone in rotatingPlayerClones) {
			LeanTween.moveY (rotatingPlayerClone, rotatingPlayerClone.transform.position.y - playerPiecesSpawnPosition, 0.25f).setOnComplete (() => {
				// Counts down finished tweens so rotation unlocks only after every row has
				// arrived.
				if ((--linesCount) <= 0) {
					StartCoroutine ("ResetRotationCoroutine");
				}
			});
		}

		createPlayerPattern ();
		SpawnNextPlayerStep (playerPatternConfig.index, playerPatternConfig.reverse, playerPatternConfig.lineIndexesOffset, playerPatternConfig.color);

		ShiftIndexes (currentRotation);
	}

	/// <summary>
	/// Draws the preview at quarter scale: column positions divided by 4 on x and z, and rows
	/// spaced pieceHeight / 4 apart. Previous preview pieces are returned first.
	/// </summary>
	private void SpawnNextPlayerStep (int index, bool reverse, int lineIndexesOffset, Color color) {

		ArrayList drawPattern = (ArrayList)FallingPatterns.fallingPatterns [index];

		float stepHeight = pieceHeight / 4;
		float nextStepYPosition = 0f;

		foreach (GameObject gamePieceClone in spawnedNextClones) {
			NextPoolGamePiece.FastDespawn (gamePieceClone);
		}
		spawnedNextClones.Clear ();

		for (int i = 0; i < drawPattern.Count; i ++) {
			int[] drawLinePattern = (int[])drawPattern[reverse ? drawPattern.Count - 1 - i : i];
			for (int j = 0; j < drawLinePattern.Length; j ++) {

				GameObject clone = NextPoolGamePiece.FastSpawn(Vector3.zero, Quaternion.identity);
				clone.transform.SetParent (nextStepContainer.transform, false);

				// Same column mapping as CreateLine, so the preview matches the spawned step.
				int cloneColIndex = (drawLinePattern [j] + lineIndexesOffset) % NO_PIECES;
				clone.transform.position = nextStepContainer.transform.position;
				clone.transform.localPosition = new Vector3 (gameStepSpownPositions[cloneColIndex].x / 4, nextStepYPosition, gameStepSpownPositions[cloneColIndex].z / 4);

				var coloredMesh = clone.GetComponent<ColoredMesh> ();

				coloredMesh.cubeColor = color;
				coloredMesh.UpdateColor ();

				clone.name = "::" + cloneColIndex;

				spawnedNextClones.Add (clone);
			}
			nextStepYPosition = nextStepYPosition + stepHeight;
		}
	}

	/// <summary>
	/// Builds startStepsCount random lines from the top down, inserting each at index 0, so the
	/// list ends bottom first. With bottomPositionStart 0, four lines and pieceHeight 1, the lines
	/// sit at 3, 2, 1, 0. movedSteps is reset by the callers, not here.
	/// </summary>
	public void FastSpawnClones () {
		lastSpawnedPieceYPosition = bottomPositionStart;
		lastBottomPositionStart = bottomPositionStart;
		lastSpawnedPieceYPosition += ((startStepsCount - 1) * pieceHeight);
		for (int index = 0; index < startStepsCount; index ++) {

			GameObject clone = CreateLine (lastSpawnedPieceYPosition, gameWorldContainer.transform);
			clone.name = "_____" + index;
			spawnedClones.Insert (0, clone);

			lastSpawnedPieceYPosition = lastSpawnedPieceYPosition - pieceHeight;
		}
	}

	/// <summary>
	/// Builds a board line with three distinct random columns in one color from colorHandler, so a
	/// start line is never full. Active children left on a reused pooled line are despawned before
	/// ClearGameLine empties its slots. ColoredMesh.index is 0 for these pieces.
	/// </summary>
	public GameObject CreateLine (float yPosition, Transform lineParent) {
		Color cubeColor = colorHandler.GetNextColor ();

		Vector3 linePosition = new Vector3 (0, yPosition, 0);
		GameObject clone = Pool.FastSpawn (linePosition, Quaternion.identity);
		foreach (Transform t in clone.transform){
			if (t != null && t.gameObject.activeInHierarchy) {
				PoolGamePiece.FastDespawn (t.gameObject);
				spawnedPiecesClones.Remove (t.gameObject);
			}
		}
		clone.transform.SetParent (lineParent, false);

		int cubesCount = 3;
		GameLine gameLine = clone.GetComponent<GameLine> ();
		ClearGameLine (gameLine);
		List<int> positionIndexes = new List<int> (colIndexes);

		for (int j = 0; j < cubesCount; j++) {
			GameObject clonePiece = PoolGamePiece.FastSpawn (Vector3.zero, Quaternion.identity);
			clonePiece.transform.SetParent (clone.transform, false);

			// Picking and removing from the copied pool prevents two pieces from taking the same
			// column.
			int positionIndexIndex =  UnityEngine.Random.Range (0, positionIndexes.Count);
			int cloneIndex = positionIndexes [positionIndexIndex];

			clonePiece.transform.position = clone.transform.position;
			clonePiece.transform.localPosition = gameStepSpownPositions[cloneIndex];
			positionIndexes.RemoveAt (positionIndexIndex);

			var coloredMesh = clonePiece.GetComponent<ColoredMesh> ();

			coloredMesh.cubeColor = cubeColor;
			coloredMesh.UpdateColor ();
			coloredMesh.index = 0;

			spawnedPiecesClones.Add (clonePiece);

			gameLine.LinePieces [cloneIndex] = clonePiece;
			clonePiece.name = "GAMELINE::" + cloneIndex;
		}
		return clone;
	}

	/// <summary>
	/// Builds a player line from pattern columns mapped as (index + offset) % 4; index 3 with
	/// offset 2 goes to column 1. Each piece is tagged with currentSpawnIndex for regrouping in
	/// RemoveLines.
	/// </summary>
	public GameObject CreateLine (float yPosition, Transform lineParent, int[] lineIndexes, int indexesOffset, Color color) {

		Vector3 linePosition = new Vector3 (0, yPosition, 0);
		GameObject clone = Pool.FastSpawn (linePosition, Quaternion.identity);
		foreach (Transform t in clone.transform){
			if (t != null && t.gameObject.activeInHierarchy) {
				PoolGamePiece.FastDespawn (t.gameObject);
				spawnedPiecesClones.Remove (t.gameObject);
			}
		}
		clone.transform.SetParent (lineParent, false);

		int cubesCount = lineIndexes.Length;
		GameLine gameLine = clone.GetComponent<GameLine> ();
		ClearGameLine (gameLine);

		for (int j = 0; j < cubesCount; j++) {
			GameObject clonePiece = PoolGamePiece.FastSpawn (Vector3.zero, Quaternion.identity);
			clonePiece.transform.SetParent (clone.transform, false);

			int cloneIndex = (lineIndexes[j] + indexesOffset) % NO_PIECES;

			clonePiece.transform.position = clone.transform.position;
			clonePiece.transform.localPosition = gameStepSpownPositions[cloneIndex];

			var coloredMesh = clonePiece.GetComponent<ColoredMesh> ();

			coloredMesh.cubeColor = color;
			coloredMesh.UpdateColor ();
			coloredMesh.index = currentSpawnIndex;

			spawnedPiecesClones.Add (clonePiece);

			gameLine.LinePieces [cloneIndex] = clonePiece;
			clonePiece.name = "GAMELINE::" + cloneIndex;
		}
		return clone;
	}

	/// <summary>
	/// Ignored while paused or while rotation is locked. A swipe counts only when one axis strictly
	/// dominates: mostly down drops the step, mostly left rotates +1 and mostly right rotates -1.
	/// Exact diagonals match no branch.
	/// </summary>
	public void OnFingerSwipe(LeanFinger finger)
	{
		if (isStopped || !canRotate) {
			return;
		}

		Vector2 swipeDelta = finger.SwipeDelta;
		if (swipeDelta.y < -Mathf.Abs (swipeDelta.x)) {
			if (!removingAllStack) {
				DropPlayerPiece ();
			}
		} else if (swipeDelta.x < -Mathf.Abs (swipeDelta.y)) {
			RotatePlayerObjects (1f);
		} else if (swipeDelta.x > Mathf.Abs(swipeDelta.y)) {
			RotatePlayerObjects (-1f);
		}
	}

	/// <summary>
	/// Locks rotation, updates the angle, shifts slots at once so LinePieces keeps the new column
	/// mapping, and unlocks one frame after the 0.14 s turn ends. Turning from 270 by +1 gives 360
	/// % 360 = 0; the angle can also be negative, as in -90.
	/// </summary>
	private void RotatePlayerObjects (float direction) {
		if (canRotate) {

			canRotate = false;

			Singleton<AudioManager>.Instance.PlayLineSwipe();

			currentRotation = currentRotation + direction * 90f;
			currentRotation = currentRotation % 360f;

			ShiftIndexesBy (direction);

			LeanTween.rotateAroundLocal (
				currentPlayerStepContainer, 
				Vector3.up, 
				direction * 90f, 
				0.14f
			).setOnComplete (() => {
				StartCoroutine ("ResetRotationCoroutine");
			});
		}
	}

	/// <summary>
	/// Converts the angle to quarter turns with truncation, so -180 gives -2, and shifts each
	/// player line by that many slots.
	/// </summary>
	private void ShiftIndexes (float angle) {
		int m = (int)(angle / 90f);
		foreach (GameObject playerLine in rotatingPlayerClones) {
			GameLine gLine = playerLine.GetComponent<GameLine> ();

			ShiftArray (gLine.LinePieces, m);
		}
	}

	/// <summary>
	/// Empties the slots, then despawns any pieces still parented to the line.
	/// </summary>
	public void ClearGameLine (GameLine gameLine) {
		for (int i = 0; i < gameLine.LinePieces.Length; i ++) {
			if (gameLine.LinePieces [i] != null) {
				spawnedPiecesClones.Remove (gameLine.LinePieces [i]);
				PoolGamePiece.FastDespawn (gameLine.LinePieces [i]);

				gameLine.LinePieces [i] = null;
			}
		}

		foreach (Transform gameObjectPiece in gameLine.gameObject.transform) {
			gameObjectPiece.SetParent(null);
			spawnedPiecesClones.Remove (gameObjectPiece.gameObject);
			PoolGamePiece.FastDespawn (gameObjectPiece.gameObject);
		}
	}

	private void ShiftIndexesBy (float angle) {
		foreach (GameObject playerLine in rotatingPlayerClones) {
			GameLine gLine = playerLine.GetComponent<GameLine> ();

			ShiftArray (gLine.LinePieces, (int)angle);
		}
	}

	private IEnumerator ResetRotationCoroutine () {
		yield return new WaitForEndOfFrame ();
		canRotate = true;
	}

	/// <summary>
	/// Rotates the array right by m using three reversals. For [a,b,c,d] with m=1: reversing all
	/// gives d,c,b,a, then reversing index 1..3 gives d,a,b,c. A negative m becomes length + m, so
	/// -1 acts as 3 and moves every element down one slot.
	/// </summary>
	static void ShiftArray (GameObject[] array, int m) {
		m = m % array.Length;

		if (m < 0)
			m = array.Length + m;

		ReverseArray (array, 0, array.Length-1);
		ReverseArray (array, 0, m-1);
		ReverseArray (array, m, array.Length-1);
	}

	/// <summary>
	/// Reverses the range i..j in place; an empty range (i &gt; j) is left alone.
	/// </summary>
	static void ReverseArray (GameObject[] array, int i, int j) {
		if (i > j)
			return;

		while (i<j) {
			GameObject t = array [i];
			array [i] = array [j];
			array [j] = t;
			j--; i++;
		}       
	}

	/// <summary>
	/// Moves the player lines into a new falling set, keeping their world positions while
	/// reparenting them to the world container. It computes their stops and immediately spawns the
	/// next player step. Bottom-first order carries over from rotatingPlayerClones.
	/// </summary>
	private void DropPlayerPiece () {
		FallingLineSets fallingLinesSet = new FallingLineSets ();

		foreach (GameObject playerLines in rotatingPlayerClones) {
			GameLine newLine = playerLines.GetComponent<GameLine>();
			fallingLinesSet.AddLine (newLine);

			newLine.gameObject.transform.SetParent (gameWorldContainer.transform);
		}
		fallingLinesSet.IsFalling = true;
		fallingLinesSet.IsPlayerSet = true;
		fallingLines.Add (fallingLinesSet);

		CalculateStackTops (fallingLinesSet);

		rotatingPlayerClones.Clear ();
		SpawnPlayerSteps();
	}

	/// <summary>
	/// Step one finds the highest board line below the set's top line, defaulting to index 0. Step
	/// two scans down from it and records the first board piece in each column, with bottomIndexes
	/// holding the slot just above it. Step three records the lowest set piece in each column and
	/// keeps the column with the smallest gap. For example, a gap of 3 in column 2 (support at
	/// board index 3) beats a gap of 6 in column 0, giving IndexToCheck 2 and LineStopIndex 4.
	/// </summary>
	private void CalculateStackTops (FallingLineSets fallingSet) {

		//clear tops 
		for (int i = 0; i < NO_PIECES; i++) {
			fallingSet.BelowLineToStartCheck [i] = null;
			fallingSet.AboveLineToStartCheck [i] = null;
		}

		int fallingFromIndex = 0;
		int[] bottomIndexes = new int[NO_PIECES];
		int clearedCol = 0;
		for (int i = spawnedClones.Count - 1; i >= 0 ; i--) {
			GameObject currentCloneTop = spawnedClones [i];
			if (currentCloneTop.transform.position.y < fallingSet.FallingLines[fallingSet.FallingLines.Count - 1].gameObject.transform.position.y) {
				fallingFromIndex = i;
				break;
			}
		}

		if (spawnedClones.Count > 0) {
			for (int i = fallingFromIndex; i >= 0; i--) {
				GameLine bottomLine = spawnedClones [i].GetComponent<GameLine> ();
				for (int j = 0; j < NO_PIECES; j ++) {
					if (bottomLine.LinePieces [j] != null && fallingSet.BelowLineToStartCheck [j] == null) {
						bottomIndexes [j] = i + 1;
						fallingSet.BelowLineToStartCheck [j] = bottomLine.LinePieces [j];
						clearedCol ++;
					}
				}
				if (clearedCol == NO_PIECES) {
					break;
				}
			}
		}

		int filledCol = 0;
		float minDistance = float.NaN;
		int minDistanceIndex = -1;
		float[] currentMinColDistance = new float[] {-1f, -1f, -1f, -1f};

		for (int i = 0; i < fallingSet.FallingLines.Count; i ++) {
			GameLine fListLine = fallingSet.FallingLines [i];
			GameObject[] farLines = fallingSet.BelowLineToStartCheck;
			for (int j = 0; j < NO_PIECES; j ++) {
				if (fListLine.LinePieces [j] != null && currentMinColDistance[j] < 0f) {
					float distance = 0f;
					if (farLines [j] != null) {
						distance = (fListLine.LinePieces [j].transform.position.y - farLines [j].transform.position.y);
					} else {
						// An empty board column measures against the floor, and its bottomIndexes
						// entry stays 0.
						distance = (fListLine.LinePieces [j].transform.position.y - (lastBottomPositionStart + movedSteps - pieceHeight));
					}

					currentMinColDistance [j] = distance;

					fallingSet.AboveLineToStartCheck [j] = fListLine.LinePieces [j];
					if (float.IsNaN (minDistance) || minDistance > distance) {
						minDistance = distance;
						minDistanceIndex = j;

						fallingSet.LineStopIndex = bottomIndexes[j];
						fallingSet.FallingLineStopIndex = i;
					}
					filledCol ++;
				}
			}
			if (filledCol == NO_PIECES) {
				break;
			}
		}

		// Stays -1 when no set row holds any piece.
		fallingSet.IndexToCheck = minDistanceIndex;
	}

	private void CalculateStackTops1 (FallingLineSets fallingSet) {

		//clear tops 
		for (int i = 0; i < NO_PIECES; i++) {
			fallingSet.BelowLineToStartCheck [i] = null;
			fallingSet.AboveLineToStartCheck [i] = null;
		}

		int fallingFromIndex = 0;
		int[] bottomIndexes = new int[NO_PIECES];
		int clearedCol = 0;
		for (int i = spawnedClones.Count - 1; i >= 0 ; i--) {
			GameObject currentCloneTop = spawnedClones [i];
			if (currentCloneTop.transform.position.y < fallingSet.FallingLines[fallingSet.FallingLines.Count - 1].gameObject.transform.position.y) {
				fallingFromIndex = i;
				break;
			}
		}

		if (spawnedClones.Count > 0) {
			for (int i = fallingFromIndex; i >= 0; i--) {
				GameLine bottomLine = spawnedClones [i].GetComponent<GameLine> ();
				for (int j = 0; j < NO_PIECES; j ++) {
					if (bottomLine.LinePieces [j] != null && fallingSet.BelowLineToStartCheck [j] == null) {
						bottomIndexes [j] = i + 1;
						fallingSet.BelowLineToStartCheck [j] = bottomLine.LinePieces [j];
						clearedCol ++;
					}
				}
				if (clearedCol == NO_PIECES) {
					break;
				}
			}
		}

		int filledCol = 0;
		float minDistance = -1f;
		int minDistanceIndex = -1;
		float[] currentMinColDistance = new float[] {-1f, -1f, -1f, -1f};

		for (int i = 0; i < fallingSet.FallingLines.Count; i ++) {
			GameLine fListLine = fallingSet.FallingLines [i];
			GameObject[] farLines = fallingSet.BelowLineToStartCheck;
			for (int j = 0; j < NO_PIECES; j ++) {
				if (fListLine.LinePieces [j] != null && currentMinColDistance[j] < 0f) {
					float distance = 0f;
					if (farLines [j] != null) {
						distance = (fListLine.LinePieces [j].transform.position.y - farLines [j].transform.position.y);
					} else {
						distance = (fListLine.LinePieces [j].transform.position.y - (lastBottomPositionStart + movedSteps - pieceHeight));
					}

					if (distance > 0) {
						currentMinColDistance [j] = distance;

						fallingSet.AboveLineToStartCheck [j] = fListLine.LinePieces [j];
						if (minDistance < 0 || minDistance > distance) {
							minDistance = distance;
							minDistanceIndex = j;

							fallingSet.LineStopIndex = bottomIndexes[j];
							fallingSet.FallingLineStopIndex = i;
						}
						filledCol ++;
					}
				}
			}
			if (filledCol == NO_PIECES) {
				break;
			}
		}

		minDistanceIndex = -1; //DISABLE STOPPING !!!!
		fallingSet.IndexToCheck = minDistanceIndex;
	}
		

	/// <summary>
	/// Marks every board line IsRemoving so landings cannot queue it again. Lines are listed bottom
	/// first, followed by falling lines, and handed over with boardLines false so the flash ends in
	/// the full reset path.
	/// </summary>
	public void ClearStack () {

		List<GameLine> gameBoardLines = new List<GameLine> ();
		for (int i = spawnedClones.Count - 1; i >= 0 ; i --) {
			GameLine gameLine = spawnedClones [i].GetComponent<GameLine> ();
			gameLine.IsRemoving = true;
			gameBoardLines.Add (gameLine);
		}

		gameBoardLines.Reverse ();
		foreach (FallingLineSets fallingSet in fallingLines) {
			foreach (GameLine fallingLine in fallingSet.FallingLines) {
				gameBoardLines.Add (fallingLine);
			}
		}

		if (gameBoardLines.Count > 0) {
			StartLinesRemoval (gameBoardLines, false);
		}
	}

	/// <summary>
	/// When the board is short but not empty, new random lines are added one pieceHeight below the
	/// current bottom, each becoming index 0. With startStepsCount 5 and 3 lines left, two lines
	/// are added. When the board is empty, one line per removed line goes below the floor, and the
	/// floor is then lowered to sit one line under the lowest new line.
	/// </summary>
	private void CheckAddLines (List<GameLine> boardLinesToRemove) {
		if (spawnedClones.Count < startStepsCount && spawnedClones.Count > 0) {
			int linesToAdd = startStepsCount - spawnedClones.Count;
			for (int i = 0; i < linesToAdd; i ++) {
				float lineYPosition = spawnedClones [0].transform.position.y - pieceHeight;
				GameObject lineObj = CreateLine (lineYPosition, gameWorldContainer.transform);
				spawnedClones.Insert (0, lineObj);
			}
		} else if (spawnedClones.Count <= 0 && boardLinesToRemove != null) {
			int linesToAdd = boardLinesToRemove.Count;
			float lineYPosition = lastBottomPositionStart + movedSteps - pieceHeight - pieceHeight;
			for (int i = 0; i < linesToAdd; i ++) {
				GameObject lineObj = CreateLine (lineYPosition, gameWorldContainer.transform);
				lineYPosition = lineYPosition - pieceHeight;
				spawnedClones.Insert (0, lineObj);
			}

			// New lines sit at floor - h down to floor - n*h, so lowering by (n + 1) * h puts the
			// floor one line below the lowest of them.
			lastBottomPositionStart -= (linesToAdd + 1) * pieceHeight;
		}
	}


	public void pauseApp()
	{
		isStopped = true;
		scoreController.pauseApp ();
	}

	public void unpauseApp()
	{
		isStopped = false;
		scoreController.unPauseApp ();
	}

	/// <summary>
	/// Pauses whenever Unity reports a pause change, whatever pauseStatus it carries, unless the
	/// game is over, so resuming the app leaves the game paused.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		if (!gameOver) {
			pauseApp();
		}
	}
}
