using UnityEngine;

public class ColoredMesh : MonoBehaviour {

    public Color cubeColor;

    // The player's drop that placed this piece; 0 for the starting stack.
    public int index;

    public void UpdateColor() {
        GetComponent<MeshRenderer>().material.color = cubeColor;
    }
}
