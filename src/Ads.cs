/*
 * Keeps one interstitial and one rewarded ad preloaded through wrapper objects and reloads each
 * one after it closes or fails. Every load builds a fresh wrapper, connects its events to
 * analytics coroutines, and retries with Invoke if Load throws. Callers check IsRewardedReady or
 * IsInterstitialReady, then call Rewarded or Interstitial. Their callbacks run at the end of the
 * frame in which the SDK reports the outcome. A failed load waits longer or shorter depending on
 * its error code, and its analytics event is sent at most once per game level.
 */
using System;
using System.Collections;
using ByteDance.Union;
using UnityEngine;
using UnityEngine.UI;

public class Ads : MonoBehaviour
{
    /// <summary>
    /// Level whose interstitial load failure was last reported, so each level logs that failure
    /// once and not on every retry.
    /// </summary>
    private int _interstitialFailLevel;
    private int _rewardedFailLevel;
    private LightGameSDK _lgSdk;
    private InterstitialWrapper _interstitial;
    private RewardedWrapper _rewarded;
    /// <summary>
    /// Retry delay in seconds after a failed load: 60 for ErrorOutsideOfChina, 10 for ErrorNoFill,
    /// and 2 for any other code, including the -1 passed for show failures.
    /// </summary>
    private static int GetSleepTimeByErrorCode(int errorCode)
    {
        switch (errorCode)
        {
            case ErrorOutsideOfChina: return 60;
            case ErrorNoFill: return 10;
            default: return 2;
        }
    }

    public bool showInterstitial = true;
    public bool IsRewardedReady => _rewarded != null && _rewarded.IsLoaded;
    /// <summary>
    /// All of these must hold: no-ads not bought, showInterstitial on, level at least 6 and even, a
    /// loaded wrapper, and 30 seconds since _interstitialTime. For example, level 8 with the last
    /// rewarded close 40 s ago passes, while level 7 never does.
    /// </summary>
    public bool IsInterstitialReady => !Data.noAds && showInterstitial && Game.level >= 6 && Game.level % 2 == 0 &&
                                       _interstitial != null && _interstitial.IsLoaded &&
                                       Time.time - _interstitialTime >= 30;

    /// <summary>
    /// The SDK is configured here because Unity runs Awake before Start, which builds the
    /// LightGameSDK instance.
    /// </summary>
    private void Awake()
    {
        LightGameSDK.Init(new LightGameConfig.Builder().AppID("YOUR_LIGHTGAME_APP_ID")
            .AppName("Sharpen Blade").Channel("mz")
            .LoginMode(LightGameConfig.LoginMode.NO_USE_LOGIN).Debug(false).Build());
        LightGameSDK.RequestPermissionIfNecessary();
    }

    private void Start()
    {
        _lgSdk = new LightGameSDK();
        Initialize();
    }

    private void Initialize()
    {
        // With no-ads bought, no interstitial is ever created, so _interstitial stays null.
        if (!Data.noAds)
        {
            LoadInterstitial();
        }

        LoadRewarded();
    }

    public void NoAds()
    {
        Data.noAds = true;
        _interstitial?.Kill();
    }

    private const int ErrorOutsideOfChina = 40026;
    private const int ErrorNoFill = 20001;
    public const string InterstitialId = "YOUR_INTERSTITIAL_CODE_ID";
    public const string RewardedId = "YOUR_REWARDED_CODE_ID";


    // REWARDED

    private void LoadRewarded()
    {
        // Cancels any pending retry so that only one reload is ever queued.
        CancelInvoke(nameof(LoadRewarded));

        // Killing the old wrapper disposes any ad that still arrives for it, and the handlers that
        // Rewarded added are dropped with it.
        _rewarded?.Kill();
        _rewarded = new RewardedWrapper();
        _rewarded.OnLoaded += () => StartCoroutine(Analytics.Ad("Ad:Rewarded:Load"));
        _rewarded.OnOpen += () => StartCoroutine(Analytics.Ad("Ad:Rewarded:Open"));
        _rewarded.OnClosed += () => StartCoroutine(RewardedClosed());
        _rewarded.OnLoadError += (code, message) => StartCoroutine(RewardedLoadFailed(code, message));
        _rewarded.OnShowFailed += () => StartCoroutine(RewardedLoadFailed(-1, "Show"));

        try
        {
            _rewarded.Load(_lgSdk);
        }
        catch (Exception)
        {
            Invoke(nameof(LoadRewarded), 1);
        }
    }

    private IEnumerator RewardedClosed()
    {
        // The 30-second interstitial gap is measured from here, the only place _interstitialTime
        // is written.
        _interstitialTime = Time.time;
        yield return Analytics.Ad("Ad:Rewarded:Close");
        Invoke(nameof(LoadRewarded), 0.5f);
    }

    private IEnumerator RewardedLoadFailed(int code, string reason = null)
    {
        // reset after awaiting to have callback chain and invoke resolved before new loading
        yield return new WaitForEndOfFrame();

        // Only the first failure in a level sends the fail event, for example
        // "Ad:Rewarded:Fail20001". Later retries in that level only reschedule.
        if (_rewardedFailLevel != Game.level)
        {
            yield return Analytics.Ad("Ad:Rewarded:Fail" + code, reason);
            _rewardedFailLevel = Game.level;
        }

        Invoke(nameof(LoadRewarded), GetSleepTimeByErrorCode(code));
    }

    /// <summary>
    /// earned and closed are added to the current wrapper and run at the end of a frame; a show
    /// failure also calls closed. If anything throws, for example because _rewarded is null, both
    /// callbacks run at once and an error event is logged.
    /// </summary>
    public void Rewarded(Action earned, Action closed, string button)
    {
        Analytics.Event("Ad:Rewarded:" + button);
        try
        {
            _rewarded.OnEarned += () => StartCoroutine(HandleDelayed(earned));
            _rewarded.OnClosed += () => StartCoroutine(HandleDelayed(closed));
            _rewarded.OnShowFailed += () => StartCoroutine(HandleDelayed(closed));
            _rewarded.Show();
        }
        catch
        {
            earned();
            closed();
            StartCoroutine(Analytics.Ad("Ad:Rewarded:ErrorChina" + button));
        }
    }


    // INTERSTITIAL

    private IEnumerator HandleDelayed(Action action)
    {
        // Waiting for the end of the frame lets the SDK callback and the wrapper's own handlers
        // finish before game code runs.
        yield return new WaitForEndOfFrame();
        action();
    }

    private float _interstitialTime;

    /// <summary>
    /// closed runs at the end of the frame after the ad closes. If subscribing or Show throws,
    /// closed runs immediately and an error event is logged.
    /// </summary>
    public void Interstitial(Action closed)
    {
        try
        {
            _interstitial.OnClosed += () => StartCoroutine(HandleDelayed(closed));
            _interstitial.Show();
        }
        catch
        {
            closed();
            StartCoroutine(Analytics.Ad("Ad:Interstitial:ErrorChina"));
        }
    }


    private void LoadInterstitial()
    {
        // Uses the same reload pattern as LoadRewarded: cancel any pending retry, kill the old
        // wrapper, and wire a fresh one.
        CancelInvoke(nameof(LoadInterstitial));

        _interstitial?.Kill();
        _interstitial = new InterstitialWrapper();
        _interstitial.OnLoaded += () => StartCoroutine(Analytics.Ad("Ad:Interstitial:Load"));
        _interstitial.OnOpen += () => StartCoroutine(Analytics.Ad("Ad:Interstitial:Open"));
        _interstitial.OnClosed += () => StartCoroutine(InterstitialClosed());
        _interstitial.OnLoadError += (code, message) => StartCoroutine(InterstitialFailed(code, message));

        try
        {
            _interstitial.Load(_lgSdk);
        }
        catch (Exception)
        {
            Invoke(nameof(LoadInterstitial), 1);
        }
    }

    private IEnumerator InterstitialClosed()
    {
        yield return Analytics.Ad("Ad:Interstitial:Close");
        Invoke(nameof(LoadInterstitial), 0.5f);
    }

    /// <summary>
    /// Reports failures once per level and backs off by error code, as rewarded loads do; the event
    /// is named like "Ad:Interstitial:Fail:20001".
    /// </summary>
    private IEnumerator InterstitialFailed(int code, string message)
    {
        yield return new WaitForEndOfFrame();
        if (_interstitialFailLevel != Game.level)
        {
            yield return Analytics.Ad("Ad:Interstitial:Fail:" + code, message);
            _interstitialFailLevel = Game.level;
        }

        Invoke(nameof(LoadInterstitial), GetSleepTimeByErrorCode(code));
    }
}
