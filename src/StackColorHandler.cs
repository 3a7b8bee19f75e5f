using UnityEngine;

public class StackColorHandler {

	private Color[] colors = new Color[] {
		ColorUtils.ToColor (0x3D5AFE),
		ColorUtils.ToColor (0x651FFF),
		ColorUtils.ToColor (0xD500F9),
		ColorUtils.ToColor (0x2979FF),
		ColorUtils.ToColor (0x00B0FF)
	};

	private int colorIndex = 0;

	// The colour of each new stack line, in turn, round and round.
	public Color GetNextColor () {
		Color color = colors [colorIndex];
		colorIndex = (colorIndex + 1) % colors.Length;
		return color;
	}
}
