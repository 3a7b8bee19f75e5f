/*
 * Holds one line's piece objects in an array sized by SpawnController.NO_PIECES, plus an
 * IsRemoving flag that resets to false whenever the component is enabled.
 */
using UnityEngine;

public class GameLine : MonoBehaviour {

    bool isRemoving;

	public bool IsRemoving {
		get {
			return isRemoving;
		}
		set {
			isRemoving = value;
		}
	}

    GameObject[] linePieces = new GameObject[SpawnController.NO_PIECES];

    void OnEnable()
    {
        isRemoving = false;
    }

	public GameObject[] LinePieces {
		get {
			return linePieces;
		}
		set {
			linePieces = value;
		}
	}
}
