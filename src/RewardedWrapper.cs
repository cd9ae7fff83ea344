/*
 * Wraps the loading and showing of one rewarded video ad behind C# events. Load requests an ad
 * with fixed reward settings. LoadCallback attaches an InteractionCallback and passes the ad to
 * Loaded. Interaction events return through private methods that raise OnOpen, OnClosed, OnEarned
 * and OnShowFailed. Kill disposes the ad and sets a flag, so each wrapper serves a single load.
 */
using System;
using ByteDance.Union;
using UnityEngine;

public class RewardedWrapper
{
    private LGRewardVideoAd _ad;
    /// <summary>
    /// Never reset after Kill. It keeps IsLoaded false and makes Loaded dispose an ad that arrives
    /// late.
    /// </summary>
    private bool _killed;

    public event Action OnLoaded;
    public event Action<int, string> OnLoadError;
    public event Action OnClosed;
    public event Action OnShowFailed;
    public event Action OnEarned;
    public event Action OnOpen;

    public bool IsLoaded => _ad != null && !_killed;

    public void Kill()
    {
        _ad?.Dispose();
        _killed = true;
    }

    public void Show()
    {
        // Does nothing when no ad is held or the wrapper is killed, so no event is raised in that
        // case.
        if (IsLoaded)
        {
            _ad.ShowRewardVideoAd();
        }
    }

    public void Load(LightGameSDK lgSdk)
    {
        var adManager = lgSdk.GetADManager();
        // Without an ad manager, Load returns and raises no event at all.
        if (adManager == null) return;

        var config = new LGRewardVideoAdDTO();
        config.SetCodeID(Ads.RewardedId);
        // The reward request parameters are fixed: the user id, the reward name, an amount of 1
        // and the extra string.
        config.SetUserID("1");
        config.SetRewardName("reward");
        config.SetRewardAmount(1);
        config.SetExtra("media_extra");
        config.SetExpectedImageSize(new LGBaseConfigAdDTO.ExpectedImageSize(1080, 1920));
        config.SetVideoPlayOrientation(1);
        adManager.LoadRewardVideoAd(config, new LoadCallback(this));
    }

    private void LoadError(int code, string message)
    {
        OnLoadError?.Invoke(code, message);
    }

    private void Loaded(LGRewardVideoAd ad)
    {
        _ad = ad;
        // An ad that arrives after Kill is disposed, and OnLoaded is skipped.
        if (_killed)
        {
            Kill();
            return;
        }

        OnLoaded?.Invoke();
    }

    private void Closed()
    {
        OnClosed?.Invoke();
    }

    private void ShowFailed()
    {
        OnShowFailed?.Invoke();
    }

    private void Earned()
    {
        OnEarned?.Invoke();
    }

    private void Open()
    {
        OnOpen?.Invoke();
    }

    private sealed class LoadCallback : ILGRewardVideoAdCallback
    {
        private readonly RewardedWrapper _wrapper;

        public LoadCallback(RewardedWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        public void OnError(int code, string message)
        {
            Debug.LogError("OnRewardError: " + message);
            _wrapper.LoadError(code, message);
        }

        public void OnRewardVideoAdLoad(object ad)
        {
            Debug.Log("OnRewardVideoAdLoad");
            var rewardedVideoAd = (LGRewardVideoAd) ad;
            // Attached before Loaded so that interaction events reach this wrapper.
            rewardedVideoAd.SetInteractionCallback(new InteractionCallback(_wrapper));
            _wrapper.Loaded(rewardedVideoAd);
        }
    }

    private sealed class InteractionCallback : ILGRewardAdInteractionCallback
    {
        private readonly RewardedWrapper _wrapper;

        public InteractionCallback(RewardedWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        public void OnViewRenderSucc()
        {
        }

        /// <summary>
        /// A render failure is reported as a show failure, as OnVideoError is below.
        /// </summary>
        public void OnViewRenderFail(int code, string message)
        {
            _wrapper.ShowFailed();
        }

        public void OnRewardVerifyFail()
        {
        }

        public void OnAdShow()
        {
            _wrapper.Open();
            Debug.Log("rewardVideoAd show");
        }

        public void OnAdVideoBarClick()
        {
            Debug.Log("rewardVideoAd bar click");
        }

        public void OnAdClose()
        {
            Debug.Log("rewardVideoAd close");
            _wrapper.Closed();
        }

        public void OnVideoComplete()
        {
            Debug.Log("rewardVideoAd complete");
        }

        public void OnVideoError()
        {
            Debug.LogError("rewardVideoAd error");
            _wrapper.ShowFailed();
        }

        /// <summary>
        /// OnEarned is raised whatever value rewardVerify holds; the flag is only logged.
        /// </summary>
        public void OnRewardVerify(bool rewardVerify, int rewardAmount, string rewardName)
        {
            _wrapper.Earned();
            Debug.Log("verify:" + rewardVerify + " amount:" + rewardAmount + " name:" + rewardName);
        }

        public void OnSkippedVideo()
        {
            Debug.Log("rewardVideoAd OnSkippedVideo");
        }
    }
}
