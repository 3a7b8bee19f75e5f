/*
 * Produces a slowly shifting theme by blending four themes in pairs, each theme giving the
 * background top, the background bottom and the star colour. Each GetNextColor call returns new
 * colours and moves one step; after 200 calls it reaches the next theme, and after the fourth
 * theme it wraps to the first.
 */
using UnityEngine;

public class ThemeColorHandler {

    // Background top, background bottom, stars.
    private Color[][] themes = new Color[][] {
        new Color[] { ColorUtils.ToColor(0x0D47A1), ColorUtils.ToColor(0x000A1F), ColorUtils.ToColor(0xFFFFFF) },
        new Color[] { ColorUtils.ToColor(0x4A148C), ColorUtils.ToColor(0x12001F), ColorUtils.ToColor(0xFFE0F7) },
        new Color[] { ColorUtils.ToColor(0xB71C1C), ColorUtils.ToColor(0x1F0300), ColorUtils.ToColor(0xFFF3E0) },
        new Color[] { ColorUtils.ToColor(0x004D40), ColorUtils.ToColor(0x001A14), ColorUtils.ToColor(0xE0FFF8) }
    };
    private int stepsPerTheme = 200;
    private int themeIndex = 0;
    private int step = 0;

    // Each call moves a small step from one theme towards the next, and loops.
    public Color[] GetNextColor() {
        Color[] from = themes[themeIndex];
        Color[] to = themes[(themeIndex + 1) % themes.Length];
        Color[] colors = new Color[from.Length];
        for (int i = 0; i < colors.Length; i++) {
            // The blend factor is step / 200: step 50 gives a quarter of the way to the next
            // theme. It never reaches 1, because step resets at 200.
            colors[i] = Color.Lerp(from[i], to[i], (float)step / stepsPerTheme);
        }

        step++;
        if (step >= stepsPerTheme) {
            step = 0;
            themeIndex = (themeIndex + 1) % themes.Length;
        }
        return colors;
    }
}
