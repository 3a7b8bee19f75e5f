/*
 * Shares a screenshot with a score line. ShareCoroutine raises screenShotStartEvent, waits for the
 * end of the frame and captures the screen to a file. It then raises screenShotEndEvent and hands
 * the file and text to ShareSheet. Subscribers run just before and just after the capture, and
 * Reset drops them all.
 */
using UnityEngine;
using System.Collections;

public class ShareUtils : MonoBehaviour {

    public event System.Action screenShotStartEvent;
    public event System.Action screenShotEndEvent;

    private string screenshotName = "jengris_share.png";

    public void Reset() {
        screenShotStartEvent = null;
        screenShotEndEvent = null;
    }

    // A score below 0 shares the game alone.
    public void ScreenshotEncodeAndShare(int score) {
        // Starting the coroutine by name passes score as its one argument.
        StartCoroutine("ShareCoroutine", score);
    }

    IEnumerator ShareCoroutine(int score) {
        if (screenShotStartEvent != null) {
            screenShotStartEvent();
        }
        yield return new WaitForEndOfFrame();

        ScreenCapture.CaptureScreenshot(screenshotName);
        if (screenShotEndEvent != null) {
            screenShotEndEvent();
        }

        string text = score >= 0 ? "I just scored " + score + " points at #Jengris" : "#Jengris";
        ShareSheet.Share(screenshotName, text);
    }
}
