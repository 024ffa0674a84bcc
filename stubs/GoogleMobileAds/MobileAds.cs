// Stand-in for the Google Mobile Ads Unity plug-in (GoogleMobileAds.Api): no network; an ad loads
// at the next frame, and showing it opens it, rewards (for a rewarded video) and closes it.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class MobileAds
    {
        public static void Initialize(string appId)
        {
            Debug.Log("MobileAds: initialized with app id " + appId);
        }
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class RewardBasedVideoAd
    {
        private static RewardBasedVideoAd _instance;

        private bool _isLoaded;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
        /// <summary>
        /// Never raised in this stub; the plug-in raises it when a tap on the ad leaves the app.
        /// </summary>
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        private RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RewardBasedVideoAd();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Always succeeds and ignores the request here, unlike the plug-in, whose loads can fail
        /// and raise OnAdFailedToLoad; this stub never raises it.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            World.RunNextFrame(delegate ()
            {
                _isLoaded = true;
                Debug.Log("RewardBasedVideoAd: loaded " + adUnitId);
                if (OnAdLoaded != null)
                {
                    OnAdLoaded(this, EventArgs.Empty);
                }
            });
        }

        public bool IsLoaded()
        {
            return _isLoaded;
        }

        /// <summary>
        /// Plays the loaded video through at the next frame, as the device would after the call
        /// returns: opening, started, rewarded (one "reward"), closed.
        /// </summary>
        public void Show()
        {
            if (!_isLoaded)
            {
                return;
            }

            _isLoaded = false;
            World.RunNextFrame(delegate ()
            {
                Debug.Log("RewardBasedVideoAd: shown");
                if (OnAdOpening != null)
                {
                    OnAdOpening(this, EventArgs.Empty);
                }
                if (OnAdStarted != null)
                {
                    OnAdStarted(this, EventArgs.Empty);
                }
                // Raised on every show here, unlike the plug-in, which rewards only when the video
                // is watched through.
                if (OnAdRewarded != null)
                {
                    OnAdRewarded(this, new Reward { Type = "reward", Amount = 1 });
                }
                if (OnAdClosed != null)
                {
                    OnAdClosed(this, EventArgs.Empty);
                }
            });
        }
    }

    public class InterstitialAd
    {
        private readonly string _adUnitId;
        private bool _isLoaded;
        private bool _isDestroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
            _adUnitId = adUnitId;
        }

        /// <summary>
        /// As with the rewarded ad, loading here ignores the request and never fails, so
        /// OnAdFailedToLoad is never raised.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            if (_isDestroyed)
            {
                return;
            }

            World.RunNextFrame(delegate ()
            {
                if (_isDestroyed)
                {
                    return;
                }

                _isLoaded = true;
                Debug.Log("InterstitialAd: loaded " + _adUnitId);
                if (OnAdLoaded != null)
                {
                    OnAdLoaded(this, EventArgs.Empty);
                }
            });
        }

        public bool IsLoaded()
        {
            return _isLoaded && !_isDestroyed;
        }

        /// <summary>
        /// Opens the loaded ad and closes it again, at the next frame.
        /// </summary>
        public void Show()
        {
            if (!IsLoaded())
            {
                return;
            }

            _isLoaded = false;
            World.RunNextFrame(delegate ()
            {
                Debug.Log("InterstitialAd: shown");
                if (OnAdOpening != null)
                {
                    OnAdOpening(this, EventArgs.Empty);
                }
                if (OnAdClosed != null)
                {
                    OnAdClosed(this, EventArgs.Empty);
                }
            });
        }

        public void Destroy()
        {
            _isDestroyed = true;
            _isLoaded = false;
        }
    }
}
