/*
 * Turns packed integer colour codes into Unity colours for the colour tables.
 */
using UnityEngine;

public static class ColorUtils {

    // 0xRRGGBB to an opaque colour.
    public static Color ToColor(int hex) {
        float r = ((hex >> 16) & 0xFF) / 255f;
        float g = ((hex >> 8) & 0xFF) / 255f;
        float b = (hex & 0xFF) / 255f;
        return new Color(r, g, b, 1f);
    }
}
