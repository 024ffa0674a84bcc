using UnityEngine;
using UnityEngine.Events;
using ChefWars;
using Wellador;
using RSG;
using System;
using GoogleMobileAds;
using GoogleMobileAds.Api;

namespace ChefWars
{
public class AdsManager : MonoBehaviour {

#if UNITY_ANDROID
  private string _appId = "YOUR_ADMOB_ANDROID_APP_ID";
#elif UNITY_IOS
  private string _appId = "YOUR_ADMOB_IOS_APP_ID";
#else
  private string _appId = null;
#endif

  private const string idAppAndroid = "YOUR_ADMOB_ANDROID_APP_ID";
  private const string idAppIos = "YOUR_ADMOB_IOS_APP_ID";

  private const string idInterstitialAndroidDebug = "ca-app-pub-3940256099942544/1033173712";
  private const string idRewardedAndroidDebug = "ca-app-pub-3940256099942544/5224354917";
  private const string idInterstitialIosDebug = "ca-app-pub-3940256099942544/4411468910";
  private const string idRewardedIosDebug = "ca-app-pub-3940256099942544/1712485313";

  private const string idInterstitialAndroid = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";
  private const string idRewardedAndroid = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
  private const string idInterstitialIos = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
  private const string idRewardedIos = "YOUR_IOS_REWARDED_AD_UNIT_ID";

  private const string idTestDevice = "YOUR_TEST_DEVICE_ID";

  private InterstitialAd _interstitial;
  private RewardBasedVideoAd _rewardBasedVideo;

  private float _currentTimer;

#if UNITY_IOS
  private string _rewardedAdUnitId = idRewardedIos;
  private string _interstitialAdUnitId = idInterstitialIos;
#else
  private string _rewardedAdUnitId = idRewardedAndroid;
  private string _interstitialAdUnitId = idInterstitialAndroid;
#endif

  private UnityAction _toCallOnRewarded;
  private UnityAction _toCallOnVideoLoaded;
  private UnityAction _toCallOnVideoLoadFailed;
  private UnityAction _toCallOnInterstitialLoaded;
  private UnityAction _toCallOnInterstitialLoadFailed;

  private bool _rewardBasedVideoLoaded;
  private bool _interstitialLoaded;

  PromiseTimer _promiseTimer;

  public bool HasLoadedVideo()
  {
    return _rewardBasedVideoLoaded;
  }

  public bool HasLoadedInterstitial()
  {
    return _interstitialLoaded;
  }

  public bool CanShowVideoAd(bool overrideTimer = false, bool forceEvenIfDisabled = false)
  {
    if (!this.enabled)
    {
      DebugOverlay.Log("enabled set to false!");
      return false;
    }

    if (!forceEvenIfDisabled && Game.GetComponent<Player>().gameOptions.areAdsDisabled)
    {
      DebugOverlay.Log("Ads are disabled. Purchased gems before.");
      return false;
    }

    if (!overrideTimer && _currentTimer > 0)
    {
      DebugOverlay.Log("AdsManager: Timer is not done. Cannot show ad.");
      return false;
    }

    return true;
  }

  public bool CanShowInterstitial(bool overrideTimer = false)
  {
    if (!this.enabled || Game.GetComponent<Player>().gameOptions.areAdsDisabled)
    {
      return false;
    }

    if (!overrideTimer && _currentTimer > 0)
    {
      DebugOverlay.Log("AdsManager: Timer is not done. Cannot show ad.");
      return false;
    }

    return true;
  }

  public void PromptVideoAd(bool overrideTimer = false)
  {
    if (!CanShowVideoAd(overrideTimer))
    {
      return;
    }

    if (!HasLoadedVideo())
    {
      if (CanShowInterstitial(overrideTimer))
      {
        ShowInterstitial();
        SceneManager.UnloadScene("NotificationScene");
      }

      return;
    }

    int rewardAmount = Game.instance.globalConfig.adRewardGems;
    UnityAction toCallOnRewarded = () =>
    {
      Player player = Game.GetComponent<Player>();
      player.currentGemCount += (uint)rewardAmount;
      Player.Save(player);
    };

    string[] ids = new string[] { "UI_WATCH_AD_HEADER", "UI_WATCH_AD_MESSAGE", "UI_YES", "UI_NO" };
    LocalizationVariables[] variables = new LocalizationVariables[] { null, new LocalizationVariables(rewardAmount.ToString()), null, null };
    NotificationScene.LocalizeThenCreateAndShow(ids, variables,
      () =>
      {
        ShowVideoAd(
        () =>
        {
          SfxManager sfx = Game.GetComponent<SfxManager>();
          AudioClip medalSfxClip = sfx.GetPreloadedSfx(SfxList.TREASURE_MEDIUM);

          ids = new string[] { 
          "UI_WATCH_SUCCESS_HEADER", 
          "UI_WATCH_SUCCESS_MESSAGE", 
          "UI_OK"
          };
          variables = new LocalizationVariables[] { null, new LocalizationVariables(rewardAmount.ToString()), null };
          NotificationScene.LocalizeThenCreateAndShow(ids, variables,
          () =>
          {
            SceneManager.UnloadScene("NotificationScene");
            toCallOnRewarded();
          },
            audioClipToPlay: medalSfxClip);

        }, null,
        overrideTimer: overrideTimer);
        SceneManager.UnloadScene("NotificationScene");
      },
      () => {
        SceneManager.UnloadScene("NotificationScene");
      });
  }

  private void RequestThenShowVideo(UnityAction toCallOnRewarded = null, UnityAction toCallOnFailed = null, bool overrideTimer = false, bool forceEvenIfDisabled = false)
  {
    Game.instance.loadingOverlay.Show(showWithBackground: false);
    _toCallOnVideoLoaded = () =>
    {
      Game.instance.loadingOverlay.Hide();
      ShowVideoAd(toCallOnRewarded, null, overrideTimer: overrideTimer, forceEvenIfDisabled: forceEvenIfDisabled);
      _toCallOnVideoLoadFailed = null;
      _toCallOnVideoLoaded = null;
    };

    _toCallOnVideoLoadFailed = () =>
    {
      Game.instance.loadingOverlay.Hide();
      if (toCallOnFailed != null) toCallOnFailed();
      _toCallOnVideoLoadFailed = null;
      _toCallOnVideoLoaded = null;
    };

    RequestRewardBasedVideo();
    if (_rewardBasedVideoLoaded) _toCallOnVideoLoaded();

    _promiseTimer.WaitFor(10f).Then(() =>
    {
      if (_toCallOnVideoLoaded == null && _toCallOnVideoLoadFailed == null) return;
      Game.instance.loadingOverlay.Hide();
      if (toCallOnFailed != null) toCallOnFailed();
      _toCallOnVideoLoadFailed = null;
      _toCallOnVideoLoaded = null;
    });
  }

  public void RequestThenShowInterstitial(UnityAction toCallOnSuccess, UnityAction toCallOnFailed)
  {
    Game.instance.loadingOverlay.Show(showWithBackground: false);
    _toCallOnInterstitialLoaded = () =>
    {
      Game.instance.loadingOverlay.Hide();
      ShowInterstitial();
      if (toCallOnSuccess != null) toCallOnSuccess();
      _toCallOnInterstitialLoadFailed = null;
      _toCallOnInterstitialLoaded = null;
    };

    _toCallOnInterstitialLoadFailed = () =>
    {
      Game.instance.loadingOverlay.Hide();
      if (toCallOnFailed != null) toCallOnFailed();
      _toCallOnInterstitialLoadFailed = null;
      _toCallOnInterstitialLoaded = null;
    };

    RequestInterstitial();
    if (_interstitialLoaded) _toCallOnInterstitialLoaded();

    _promiseTimer.WaitFor(5f).Then(() =>
    {
      if (_toCallOnInterstitialLoaded == null && _toCallOnInterstitialLoadFailed == null) return;
      Game.instance.loadingOverlay.Hide();
      if (toCallOnFailed != null) toCallOnFailed();
      _toCallOnInterstitialLoadFailed = null;
      _toCallOnInterstitialLoaded = null;
    });
  }

  void Start()
  {
    DebugOverlay.Log("Attempting to start Ads Manager");

    string appId = _appId;
    if (appId == null)
    {
      DebugOverlay.Log("AdsManager: Not a supported platform for ads.");
      return;
    }

    DebugOverlay.Log("AdsManager: Initializing with appId " + appId);

    // Initialize the Google Mobile Ads SDK.
    GoogleMobileAds.Api.MobileAds.Initialize(appId);

    _promiseTimer = new PromiseTimer();

    // Get singleton reward based video ad reference.
    this._rewardBasedVideo = RewardBasedVideoAd.Instance;

    // RewardBasedVideoAd is a singleton, so handlers should only be registered once.
    this._rewardBasedVideo.OnAdLoaded += this.HandleRewardBasedVideoLoaded;
    this._rewardBasedVideo.OnAdFailedToLoad += this.HandleRewardBasedVideoFailedToLoad;
    this._rewardBasedVideo.OnAdOpening += this.HandleRewardBasedVideoOpened;
    this._rewardBasedVideo.OnAdStarted += this.HandleRewardBasedVideoStarted;
    this._rewardBasedVideo.OnAdRewarded += this.HandleRewardBasedVideoRewarded;
    this._rewardBasedVideo.OnAdClosed += this.HandleRewardBasedVideoClosed;
    this._rewardBasedVideo.OnAdLeavingApplication += this.HandleRewardBasedVideoLeftApplication;
  }

  // Update is called once per frame
  void Update()
  {
    if (_promiseTimer != null) _promiseTimer.Update(Time.deltaTime);

    if (_currentTimer <= 0) return;
    _currentTimer -= Time.deltaTime;
    if (_currentTimer <= 0)
    {
      _currentTimer = 0;
      DebugOverlay.Log("AdsManager: Timer reached 0.");
    }
  }

  public void RequestRewardBasedVideo()
  {
    if (!this.enabled || _rewardBasedVideoLoaded)
      return;

    string adUnitId = _rewardedAdUnitId;

    AdRequest request = new AdRequest.Builder().Build();
    DebugOverlay.Log("AdsManager: Rewarded: Starting as a NON-test Device.");

    DebugOverlay.Log("AdsManager: adUnitId is " + adUnitId);

    // Load the rewarded video ad with the request.
    this._rewardBasedVideo.LoadAd(request, adUnitId);
  }

  public void ShowVideoAd(UnityAction toCallOnRewarded, UnityAction toCallOnLoaded, bool overrideTimer = false, bool forceEvenIfDisabled = false)
  {
    if (!CanShowVideoAd(overrideTimer, forceEvenIfDisabled))
    {
      return;
    }

    if (this._rewardBasedVideo.IsLoaded())
    {
      _rewardBasedVideoLoaded = false;
      this._rewardBasedVideo.Show();
      _currentTimer = Game.instance.globalConfig.adGapMinutes * 60;
      _toCallOnRewarded = toCallOnRewarded;
    }

    _toCallOnVideoLoaded = toCallOnLoaded;
  }

  public void ShowInterstitial()
  {
    if (!CanShowInterstitial()) return;
    if (_interstitial != null && _interstitial.IsLoaded())
    {
      _interstitial.Show();
      _currentTimer = Game.instance.globalConfig.adGapMinutes * 60;
    }
  }

  public void RequestInterstitial()
  {
    if (!this.enabled || _interstitialLoaded) return;
    string adUnitId = _interstitialAdUnitId;

    _interstitial = new InterstitialAd(adUnitId);
    _interstitial.OnAdLoaded += HandleOnAdLoaded;
    _interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
    _interstitial.OnAdOpening += HandleOnAdOpened;
    _interstitial.OnAdClosed += HandleOnAdClosed;
    _interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

    AdRequest request = new AdRequest.Builder().Build();
    DebugOverlay.Log("AdsManager: Interstitial: Starting as a NON-test Device.");

    DebugOverlay.Log("AdsManager: adUnitId is " + adUnitId);

    _interstitial.LoadAd(request);
  }

  #region Interstitial callback handlers

  private void HandleOnAdLoaded(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Interstitial loaded.");
    _interstitialLoaded = true;

    if (_toCallOnInterstitialLoaded != null)
    {
      _toCallOnInterstitialLoaded();
      _toCallOnInterstitialLoaded = null;
    }
  }

  private void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
  {
    DebugOverlay.Log("AdsManager: Interstitial failed: " + args.Message);
    _interstitial.Destroy();
    _interstitial = null;
    _interstitialLoaded = false;

    if (_toCallOnInterstitialLoadFailed != null)
    {
      _toCallOnInterstitialLoadFailed();
      _toCallOnInterstitialLoadFailed = null;
    }

    RequestInterstitial();
  }

  private void HandleOnAdOpened(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Interstitial opened.");
  }

  private void HandleOnAdClosed(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Interstitial closed.");

    _interstitial.Destroy();
    _interstitial = null;
    _interstitialLoaded = false;

    RequestInterstitial();
  }

  private void HandleOnAdLeavingApplication(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Interstitial leaving application.");
  }

  #endregion


  #region RewardBasedVideo callback handlers

  private void HandleRewardBasedVideoLoaded(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Video ad loaded.");

    _rewardBasedVideoLoaded = true;

    if (_toCallOnVideoLoaded != null)
    {
      _toCallOnVideoLoaded();
      _toCallOnVideoLoaded = null;
    }
  }

  private void HandleRewardBasedVideoFailedToLoad(object sender, AdFailedToLoadEventArgs args)
  {
    DebugOverlay.Log("AdsManager: Video ad failed: " + args.Message);

    if (_promiseTimer != null)
    {
      // Retry
      _promiseTimer.WaitFor(60f).Then(() =>
      {
        RequestRewardBasedVideo();
      });
    }

    if (_toCallOnVideoLoadFailed != null)
    {
      _toCallOnVideoLoadFailed();
      _toCallOnVideoLoadFailed = null;
    }
  }

  private void HandleRewardBasedVideoOpened(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Video ad opened.");
  }

  private void HandleRewardBasedVideoStarted(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Video Ad started.");
  }

  private void HandleRewardBasedVideoClosed(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Video Ad closed.");

    if (_promiseTimer != null)
    {
      // Retry
      _promiseTimer.WaitFor(3f).Then(() =>
      {
        RequestRewardBasedVideo();
      });
    }
  }

  private void HandleRewardBasedVideoRewarded(object sender, Reward args)
  {
    string type = args.Type;
    double amount = args.Amount;

    if (_toCallOnRewarded != null)
    {
      _toCallOnRewarded();
      _toCallOnRewarded = null;
    }

    DebugOverlay.Log("AdsManager: Video ad reward rewarded.");
  }

  private void HandleRewardBasedVideoLeftApplication(object sender, EventArgs args)
  {
    DebugOverlay.Log("AdsManager: Video ad left application.");
  }
  #endregion

  public void LogStatus()
  {
    DebugOverlay.Log("AdsManager: Ad Timer left " + _currentTimer);
    DebugOverlay.Log("AdsManager: Has loaded interstitial?" + HasLoadedInterstitial());
    DebugOverlay.Log("AdsManager: Has loaded video? " + HasLoadedVideo());
    DebugOverlay.Log("AdsManager: Solved quizzes count: " + QuizScene.solvedQuizzesCount);
    DebugOverlay.Log("AdsManager: Are ads disabled? " + Game.GetComponent<Player>().gameOptions.areAdsDisabled);
  }
}
}
