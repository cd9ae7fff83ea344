// Stand-in for the ByteDance LightGame ad SDK (ByteDance.Union): no real ad is shown. Loads answer at once
// through the load callback; shows report their events at once. Each SDK call writes one line to the log.
namespace ByteDance.Union
{
    public sealed class LightGameConfig
    {
        public enum LoginMode
        {
            NO_USE_LOGIN,
            USE_LOGIN
        }

        internal string appId;
        internal string appName;

        public sealed class Builder
        {
            private readonly LightGameConfig _config = new LightGameConfig();

            public Builder AppID(string appId)
            {
                _config.appId = appId;
                return this;
            }

            public Builder AppName(string appName)
            {
                _config.appName = appName;
                return this;
            }

            public Builder Channel(string channel)
            {
                return this;
            }

            public Builder LoginMode(LightGameConfig.LoginMode mode)
            {
                return this;
            }

            public Builder Debug(bool debug)
            {
                return this;
            }

            public LightGameConfig Build()
            {
                return _config;
            }
        }
    }

    public sealed class LightGameSDK
    {
        /// <summary>Error code every ad load fails with while it is not 0 (for tests), e.g. 20001 (no fill)
        /// or 40026 (outside the region).</summary>
        public static int testLoadError;

        private static readonly LGAdManager Manager = new LGAdManager();

        public static void Init(LightGameConfig config)
        {
            UnityEngine.Debug.Log("[LightGame] Init " + config.appId + " " + config.appName);
        }

        public static void RequestPermissionIfNecessary()
        {
            UnityEngine.Debug.Log("[LightGame] RequestPermissionIfNecessary");
        }

        public LGAdManager GetADManager()
        {
            return Manager;
        }

        internal static string ErrorMessage(int code)
        {
            switch (code)
            {
                case 20001: return "no fill";
                case 40026: return "outside of the region";
                default: return "error " + code;
            }
        }
    }

    public sealed class LGAdManager
    {
        public void LoadRewardVideoAd(LGRewardVideoAdDTO config, ILGRewardVideoAdCallback callback)
        {
            int code = LightGameSDK.testLoadError;
            UnityEngine.Debug.Log("[LightGame] LoadRewardVideoAd " + config.codeId + (code != 0 ? " failed " + code : ""));
            if (code != 0)
            {
                callback.OnError(code, LightGameSDK.ErrorMessage(code));
                return;
            }
            callback.OnRewardVideoAdLoad(new LGRewardVideoAd(config));
        }

        public void LoadFullScreenVideoAd(LGFullScreenVideoAdDTO config, ILGFullScreenVideoAdCallback callback)
        {
            int code = LightGameSDK.testLoadError;
            UnityEngine.Debug.Log("[LightGame] LoadFullScreenVideoAd " + config.codeId + (code != 0 ? " failed " + code : ""));
            if (code != 0)
            {
                callback.OnError(code, LightGameSDK.ErrorMessage(code));
                return;
            }
            callback.OnFullScreenVideoAdLoad(new LGFullScreenVideoAd());
        }
    }

    public class LGBaseConfigAdDTO
    {
        internal string codeId;

        public sealed class ExpectedImageSize
        {
            public int width;
            public int height;

            public ExpectedImageSize(int width, int height)
            {
                this.width = width;
                this.height = height;
            }
        }

        public void SetCodeID(string codeId)
        {
            this.codeId = codeId;
        }

        public void SetExpectedImageSize(ExpectedImageSize size)
        {
        }

        public void SetVideoPlayOrientation(int orientation)
        {
        }
    }

    public sealed class LGFullScreenVideoAdDTO : LGBaseConfigAdDTO
    {
    }

    public sealed class LGRewardVideoAdDTO : LGBaseConfigAdDTO
    {
        internal string rewardName;
        internal int rewardAmount;

        public void SetUserID(string userId)
        {
        }

        public void SetRewardName(string rewardName)
        {
            this.rewardName = rewardName;
        }

        public void SetRewardAmount(int rewardAmount)
        {
            this.rewardAmount = rewardAmount;
        }

        public void SetExtra(string extra)
        {
        }
    }

    public interface ILGRewardVideoAdCallback
    {
        void OnError(int code, string message);
        void OnRewardVideoAdLoad(object ad);
    }

    public interface ILGFullScreenVideoAdCallback
    {
        void OnError(int code, string message);
        void OnFullScreenVideoAdLoad(object ad);
    }

    public interface ILGFullScreenVideoAdInteractionCallback
    {
        void OnAdShow();
        void OnAdClose();
    }

    public interface ILGRewardAdInteractionCallback
    {
        void OnAdShow();
        void OnAdClose();
        void OnVideoComplete();
        void OnRewardVerify(bool rewardVerify, int rewardAmount, string rewardName);
    }

    public sealed class LGRewardVideoAd
    {
        private readonly string _rewardName;
        private readonly int _rewardAmount;
        private ILGRewardAdInteractionCallback _callback;
        private bool _disposed;

        internal LGRewardVideoAd(LGRewardVideoAdDTO config)
        {
            _rewardName = config.rewardName;
            _rewardAmount = config.rewardAmount;
        }

        public void SetInteractionCallback(ILGRewardAdInteractionCallback callback)
        {
            _callback = callback;
        }

        /// <summary>Reports show, video complete, reward verify (verified) and close.</summary>
        public void ShowRewardVideoAd()
        {
            UnityEngine.Debug.Log("[LightGame] ShowRewardVideoAd" + (_disposed ? " ignored: disposed" : ""));
            if (_disposed || _callback == null)
            {
                return;
            }
            // Every show here verifies the reward, with the amount and name set on the request,
            // whether or not anyone watched; the SDK verifies only a watched video.
            _callback.OnAdShow();
            _callback.OnVideoComplete();
            _callback.OnRewardVerify(true, _rewardAmount, _rewardName);
            _callback.OnAdClose();
        }

        public void Dispose()
        {
            UnityEngine.Debug.Log("[LightGame] Dispose RewardVideoAd");
            _disposed = true;
        }
    }

    public sealed class LGFullScreenVideoAd
    {
        private ILGFullScreenVideoAdInteractionCallback _callback;
        private bool _disposed;

        public void SetInteractionCallback(ILGFullScreenVideoAdInteractionCallback callback)
        {
            _callback = callback;
        }

        /// <summary>Reports show and close.</summary>
        public void ShowFullScreenVideoAd()
        {
            UnityEngine.Debug.Log("[LightGame] ShowFullScreenVideoAd" + (_disposed ? " ignored: disposed" : ""));
            if (_disposed || _callback == null)
            {
                return;
            }
            _callback.OnAdShow();
            _callback.OnAdClose();
        }

        public void Dispose()
        {
            UnityEngine.Debug.Log("[LightGame] Dispose FullScreenVideoAd");
            _disposed = true;
        }
    }
}
