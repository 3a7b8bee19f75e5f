using UnityEngine;
using System.Collections.Generic;

public class FallingLineSets {

	/// <summary>
	/// Lines are kept in the order AddLine got them. The property has no setter, so this list
	/// object stays the same for the set's whole life.
	/// </summary>
	public List<GameLine> FallingLines { get; } = new List<GameLine> ();

	public bool IsFalling { get; set; }

	public bool IsPlayerSet { get; set; }

	// One a column: the stack piece that the set falls onto, and the set's lowest piece above it.
	public GameObject[] BelowLineToStartCheck { get; } = new GameObject[SpawnController.NO_PIECES];

	public GameObject[] AboveLineToStartCheck { get; } = new GameObject[SpawnController.NO_PIECES];

	// Where the set lands: the stack line that its line FallingLineStopIndex joins.
	public int LineStopIndex { get; set; }

	public int FallingLineStopIndex { get; set; }

	// The column that meets the stack first; below 0 until the stack tops are computed.
	public int IndexToCheck { get; set; } = -1;

	public void AddLine (GameLine line) {
		FallingLines.Add (line);
	}
}
