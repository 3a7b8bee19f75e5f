// Stand-ins for the outside services that the game calls: the ad service (AdManager), the
// leaderboard and sign-in service (LeaderBoardHandler), the Google Analytics plug-in
// (GoogleAnalyticsV4) and the phone's share sheet (ShareSheet). None reaches a network: each
// keeps what it was asked and prints it through Debug.Log.
using UnityEngine;

public class AdManager {
    public static AdManager Instance { get; } = new AdManager();

    public bool AdsLoaded { get; private set; }
    public bool BannerShown { get; private set; }
    public int InterstitialsShown { get; private set; }

    public void LoadAds() {
        AdsLoaded = true;
        Debug.Log("ads: loaded");
    }

    public void ShowBanner() {
        BannerShown = true;
        Debug.Log("ads: banner shown");
    }

    public void HideBanner() {
        BannerShown = false;
        Debug.Log("ads: banner hidden");
    }

    public void ShowInterstitial() {
        InterstitialsShown++;
        Debug.Log("ads: interstitial shown");
    }
}

// No player can sign in here: the board is never shown.
public class LeaderBoardHandler {
    public static LeaderBoardHandler Instance { get; } = new LeaderBoardHandler();

    public int Attempts { get; private set; }

    public void TryShowLeaderboard() {
        Attempts++;
        Debug.Log("leaderboard: not signed in, no board shown");
    }
}

public class GoogleAnalyticsV4 : MonoBehaviour {
    public void LogScreen(string title) {
        Debug.Log("analytics: screen " + title);
    }
}

public static class ShareSheet {
    public static void Share(string picture, string text) {
        Debug.Log("share: " + picture + " \"" + text + "\"");
    }
}
