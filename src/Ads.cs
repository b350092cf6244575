/*
 * Paces interstitial ads through one lazily created instance: it counts started games and the time
 * since the last shown ad, and routes show, hide and failure events to a single stored delegate.
 */
using UnityEngine;

public class Ads {
    /// <summary>
    /// Read only when the instance is first created, so changing it later does not alter adsReady.
    /// </summary>
    public static bool adsEnabled = true;

    private float lastInterstitialTime = 0f;
    private float minInterstitialTime = 30f;

    /// <summary>
    /// trackGameStart returns true once this exceeds gamesUntilInterstitial: with 3, on the fourth
    /// call and every later one until an ad is shown.
    /// </summary>
    private int gamesStarted = 0;
    private int gamesUntilInterstitial = 3;

    private static Ads instance;
    public static Ads Instance {
        get {
            return instance ?? (instance = new Ads());
        }
    }

    public bool adsReady = false;
    public bool adVisible = false;
    public IAdDisplayDelegate adDelegate = null;

    Ads() {
        init();
    }

    private void init() {
        if (!Ads.adsEnabled) {
            return;
        }

        this.adsReady = true;
    }

    public void reset() {
        this.lastInterstitialTime = 0f;
    }

    public bool trackGameStart() {
        this.gamesStarted++;
        if (this.gamesStarted > this.gamesUntilInterstitial) {
            return true;
        }
        else {
            return false;
        }
    }

    // -----

    private void listenerEventShown() {
        // Showing an ad restarts both the time gap and the game count.
        this.lastInterstitialTime = Time.timeSinceLevelLoad;
        this.gamesStarted = 0;

        this.adVisible = true;
        if (this.adDelegate != null) {
            this.adDelegate.adShown();
        }
    }

    private void listenerEventHide() {
        this.adVisible = false;
        if (this.adDelegate != null) {
            this.adDelegate.adHidden();
        }
    }

    private void listenerEventClick() {
    }

    private void listenerEventFailed() {
        this.adVisible = false;
        if (this.adDelegate != null) {
            this.adDelegate.adFailed();
        }
    }

    private void listenerEventAvailable() {
    }

    private void listenerEventFetchFailed() {
    }

    private void listenerEventAudioStarting() {
    }

    private void listenerEventAudioFinished() {
    }

    public void showInterstitial(IAdDisplayDelegate del) {
        // The delegate is stored and the failure listener runs at once, so its adFailed callback
        // fires before this call returns.
        this.adDelegate = del;

        this.listenerEventFailed();
    }

    public bool shouldShowInterstitial() {
        if (AppModel.SkillzEnabled) {
            return false;
        }

        // timeSinceLevelLoad restarts with each scene load, so a stored time ahead of it is reset
        // to zero. Example: an ad shown at 10 s allows another after 40 s.
        if (this.lastInterstitialTime > Time.timeSinceLevelLoad) {
            this.lastInterstitialTime = 0f;
        }

        if (Time.timeSinceLevelLoad > (this.lastInterstitialTime + this.minInterstitialTime)) {
            return true;
        }

        return false;
    }

    public void showTest() {
        this.showInterstitial(null);
    }
}
