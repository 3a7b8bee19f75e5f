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

    GameObject[] linePieces = new GameObject[4];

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
