/*
 * Wraps the loading and showing of one full-screen video ad behind plain C# events. Load asks the
 * SDK's ad manager for an ad. LoadCallback attaches an InteractionCallback to the returned ad and
 * hands it to Loaded. Interaction events come back through private methods that raise OnOpen and
 * OnClosed. Kill disposes the ad and marks the wrapper dead, so each wrapper serves a single load
 * and is then replaced.
 */
using System;
using ByteDance.Union;

public class InterstitialWrapper
{
    private LGFullScreenVideoAd _ad;
    /// <summary>
    /// Set by Kill and never cleared. Once it is set, IsLoaded stays false and an ad that arrives
    /// late is disposed.
    /// </summary>
    private bool _killed;

    public event Action OnLoaded;
    public event Action<int, string> OnLoadError;
    public event Action OnClosed;
    public event Action OnOpen;

    public bool IsLoaded => _ad != null && !_killed;

    public void Kill()
    {
        _ad?.Dispose();
        _killed = true;
    }

    public void Load(LightGameSDK lgSdk)
    {
        var adManager = lgSdk.GetADManager();
        // Without an ad manager, Load returns without raising OnLoaded or OnLoadError.
        if (adManager == null) return;

        var config = new LGFullScreenVideoAdDTO();
        config.SetCodeID(Ads.InterstitialId);
        config.SetExpectedImageSize(new LGBaseConfigAdDTO.ExpectedImageSize(1080, 1920));
        config.SetVideoPlayOrientation(1);

        var callback = new LoadCallback(this);
        adManager.LoadFullScreenVideoAd(config, callback);
    }

    public void Show()
    {
        // When no ad is held or the wrapper is killed, Show does nothing and no event follows.
        if (IsLoaded)
        {
            _ad.ShowFullScreenVideoAd();
        }
    }

    private void Loaded(LGFullScreenVideoAd ad)
    {
        _ad = ad;
        // An ad that arrives after Kill is stored only so that it can be disposed, and OnLoaded is
        // not raised.
        if (_killed)
        {
            Kill();
            return;
        }

        OnLoaded?.Invoke();
    }

    private void LoadError(int code, string message)
    {
        OnLoadError?.Invoke(code, message);
    }

    private void Closed()
    {
        OnClosed?.Invoke();
    }

    private void Open()
    {
        OnOpen?.Invoke();
    }

    /// <summary>
    /// Receives the load result from the SDK and routes it to the wrapper that created it.
    /// </summary>
    private class LoadCallback : ILGFullScreenVideoAdCallback
    {
        private readonly InterstitialWrapper _wrapper;

        public LoadCallback(InterstitialWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        public void OnError(int code, string message)
        {
            _wrapper.LoadError(code, message);
            UnityEngine.Debug.LogError("OnFullScreenError: " + message);
        }

        public void OnFullScreenVideoAdLoad(object ad)
        {
            UnityEngine.Debug.Log("ON FULL SCREEN VIDEO AD");
            var fullScreenVideoAd = (LGFullScreenVideoAd) ad;
            // The interaction callback is attached before Loaded so that show and close events
            // reach this wrapper.
            fullScreenVideoAd.SetInteractionCallback(new InteractionCallback(_wrapper));
            _wrapper.Loaded(fullScreenVideoAd);
        }
    }

    /// <summary>
    /// Forwards only show and close to the wrapper. Render and video errors, clicks, completion and
    /// skips are logged or ignored and raise no event.
    /// </summary>
    private class InteractionCallback : ILGFullScreenVideoAdInteractionCallback
    {
        private readonly InterstitialWrapper _wrapper;

        public InteractionCallback(InterstitialWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        public void OnViewRenderSucc()
        {
        }

        public void OnViewRenderFail(int code, string message)
        {
        }

        public void OnAdShow()
        {
            _wrapper.Open();
            UnityEngine.Debug.Log("fullScreenVideoAd show");
        }

        public void OnAdVideoBarClick()
        {
            UnityEngine.Debug.Log("fullScreenVideoAd bar click");
        }

        public void OnAdClose()
        {
            _wrapper.Closed();
            UnityEngine.Debug.Log("fullScreenVideoAd close");
        }

        public void OnVideoComplete()
        {
            UnityEngine.Debug.Log("fullScreenVideoAd complete");
        }

        public void OnVideoError()
        {
            UnityEngine.Debug.Log("fullScreenVideoAd OnVideoError");
        }

        public void OnSkippedVideo()
        {
            UnityEngine.Debug.Log("fullScreenVideoAd OnSkippedVideo");
        }
    }
}
