/*
 * Wraps the Appodeal SDK as a singleton that initializes ad types and shows interstitial,
 * skippable, non-skippable and rewarded ads. On awake, the current instance searches one fixed
 * folder, then the subfolders of another, for a file whose name contains a marker string; if it
 * finds one, it requests a skippable ad and sets AdsFileExist. Rewarded callbacks only raise a
 * flag, and Update consumes that flag, runs the matching reward action and raises
 * OnRewardRecieved. Resuming after more than 15 seconds paused shows an interstitial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;
using Object = UnityEngine.Object;
using System.IO;

namespace Advertise
{
    public class AdvertiseService : SingletonMonoBehaviour<AdvertiseService>, IRewardedVideoAdListener
    {
        private const string APP_KEY = "YOUR_APPODEAL_APP_KEY";
        private const bool IsTest = false;

		public const string EXTRA_ADS_FILE_NAME = "test123";
		public const string ADV_FILE_FOLDER = "/sdcard";
		public const string STORAGE_FOLDER = "/storage";

        private const int AD_REWARD = 100;

        [SerializeField] private bool ShowOnStart;

        [SerializeField] private bool precache;
        public enum RewardType
        {
            NONE,
            CoinsByAD,
            Upgrade
        }

        private bool _getReward;
        private bool _rewardGranted;
        private RewardType _rewardId;

        public float adsCooldown = 10f;

        public float timer;
        public bool AdsFileExist;

        /// <summary>
        /// Indexed by (int)RewardType, so its order must match the enum: index 0 is NONE, 1 adds
        /// AD_REWARD (100) gold for CoinsByAD, and 2 is Upgrade. An enum member without an entry
        /// here would throw in Update.
        /// </summary>
        List<Action> rewardsList = new List<Action>
        {
            () => { Debug.Log("No reward!"); },
            () =>
            {
                Debug.Log("Coins by reward");
                Wallet.AddGold(AD_REWARD);
            },
            () => { Debug.Log("Called upgrade event"); }
        };

        public event Action<RewardType> OnRewardRecieved;

	    public bool IsRewardVideoLoaded
	    {
		    get { return Appodeal.isLoaded(Appodeal.REWARDED_VIDEO); }
	    }

        /// <summary>
        /// Set on each pause and compared on resume in OnApplicationPause.
        /// </summary>
        private DateTime _pauseDateTime = DateTime.Now;

        protected override void OnAwake()
        {
            // An object that is not the current Instance skips the file search.
            if (Instance != this)
                return;

            Debug.Log("Directory.Exists(ADV_FILE_FOLDER) ? " + Directory.Exists(ADV_FILE_FOLDER));
            if ( Directory.Exists( ADV_FILE_FOLDER ) )
            {
                // An unreadable folder is logged, and /storage is still searched.
                try
                {
			        // The first match shows a skippable ad and returns, so the /storage search is
			        // skipped.
			        foreach( string fileName in Directory.GetFiles( ADV_FILE_FOLDER ) ) {
                        if(fileName.Contains(EXTRA_ADS_FILE_NAME))
                        {
					        Debug.LogWarning( "fileName.Contains " + fileName );
                            Instance.ShowSkipableAds();
                            AdsFileExist = true;
                            return;
                        }
                    }
                }
                catch(UnauthorizedAccessException e)
                {
                    Debug.LogError(e.Message);
                }
            }
            
            Debug.Log("Directory.Exists(STORAGE_FOLDER) ? " + Directory.Exists(STORAGE_FOLDER));
            if ( Directory.Exists(STORAGE_FOLDER ) )
            {
                // Each subfolder has its own try, so an unreadable subfolder is logged and the
                // next one is still searched; the first match ends the whole method.
                foreach ( string path in Directory.GetDirectories( STORAGE_FOLDER ) )
                {
                    try
                    {
                        foreach( string fileName in Directory.GetFiles( path ) )
                        {
                            if(fileName.Contains(EXTRA_ADS_FILE_NAME))
                            {
                                Debug.LogWarning( "fileName.Contains " + fileName );
                                Instance.ShowSkipableAds();
                                AdsFileExist = true;
                                return;
                            }
                        }
                    }
                    catch(UnauthorizedAccessException e)
                    {
                        Debug.LogError(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Initialization runs here, after OnAwake may already have requested a skippable ad, which
        /// then waits in WaitForLoad until ads load.
        /// </summary>
        void Start()
        {
            Initialize();
            if (ShowOnStart)
                ShowSkipableAds();

        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }

        /// <summary>
        /// Pausing stores the time, and resuming shows an interstitial only when the pause lasted
        /// over 15 seconds: a 20 s pause shows one, a 10 s pause does not.
        /// </summary>
        void OnApplicationPause(bool state)
        {
            if (state)
	            _pauseDateTime = DateTime.Now;
            else if ((DateTime.Now - _pauseDateTime).TotalSeconds > 15)
                Appodeal.show( Appodeal.INTERSTITIAL );
        }
        private void Initialize()
        {
            Appodeal.setTesting(IsTest); 
            Appodeal.setLogging(false);
            Appodeal.confirm(Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO | Appodeal.REWARDED_VIDEO);

            Appodeal.initialize(APP_KEY, Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO | Appodeal.REWARDED_VIDEO | Appodeal.NON_SKIPPABLE_VIDEO);
			// Registers this object for the rewarded callbacks below.
			Appodeal.setRewardedVideoCallbacks(this);
            // Only the current Instance starts caching the initialized ad types.
            if(Instance == this)
                Appodeal.cache(Appodeal.REWARDED_VIDEO | Appodeal.INTERSTITIAL | Appodeal.NON_SKIPPABLE_VIDEO | Appodeal.SKIPPABLE_VIDEO);
        }

        public void ShowNonSkipableAds()
        {
            Appodeal.show(Appodeal.NON_SKIPPABLE_VIDEO);
        }

	    public bool ShowSkipableByFile()
	    {
		    Debug.LogWarning("Show SkipableAds");
			// Works as ShowSkipableAds does, but without the interstitial-only retry when the
			// combined show fails.
			if (!Appodeal.isLoaded(Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO))
		    {
			    Debug.LogWarning("ADS NOT READY! WaitForLoad Show SkipableAds");
			    StartCoroutine(WaitForLoad());
			    return false;
		    }
		    bool success = Appodeal.show(Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO);

		    return success;
	    }

        public bool ShowSkipableAds()
        {
            Debug.LogWarning("Show SkipableAds");
            // When nothing is loaded, the method returns false at once and leaves the later show
            // to WaitForLoad.
            if (!Appodeal.isLoaded(Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO))
            {
                Debug.LogWarning("ADS NOT READY! WaitForLoad Show SkipableAds");
                StartCoroutine(WaitForLoad());
                return false;
            }
            bool success = Appodeal.show(Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO);
            // The interstitial alone is tried only when the first show failed.
            success = success || Appodeal.show(Appodeal.INTERSTITIAL);
            
            return success;
        }

        private bool _waitingForLoad;

        /// <summary>
        /// Polls once per frame with no time limit; an unready show request made while one already
        /// waits adds nothing, so one ad shows once loaded.
        /// </summary>
        private IEnumerator WaitForLoad()
        {
            if (_waitingForLoad)
                yield break;
            _waitingForLoad = true;
            while (!Appodeal.isLoaded(Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO))
                yield return null;

            _waitingForLoad = false;
            // The flag is cleared before showing, so a request made after this point starts a new
            // wait.
            Appodeal.show(Appodeal.INTERSTITIAL | Appodeal.SKIPPABLE_VIDEO);
        }

        public void ShowRewardedVideo(RewardType id)
        {
            // When no video is loaded, the request is only logged; it is not queued the way
            // skippable ads are.
            if(IsRewardVideoLoaded)
            {
                Debug.Log("call show reward");
                // Each show grants its reward once, on the first rewarded callback in Update.
                _rewardId = id;
                _rewardGranted = false;
                Appodeal.show(Appodeal.REWARDED_VIDEO);
            }
            else
            {
                Debug.LogFormat("reward {0} not loaded", id.ToString());
            }
        }

        #region Callbacks

        public void onRewardedVideoLoaded()
	    {
	    }

        public void onRewardedVideoFailedToLoad()
        {
        }

        /// <summary>
        /// Shown, finished and closed all set the same flag; the first of them for a show grants
        /// once in Update, and the rest grant nothing, in the same frame or a later one.
        /// </summary>
        public void onRewardedVideoShown()
        {
            Debug.Log("onRewardedVideoShown");
            _getReward = true;
        }

        void Update()
        {
            if(_getReward)
            {
                _getReward = false;
                if (_rewardGranted)
                    return;
                _rewardGranted = true;

                Debug.Log("onRewardedInvoke rewardsList " + _rewardId);
                // The reward action runs before subscribers are notified, so for CoinsByAD
                // listeners see the gold already added.
                rewardsList[(int) _rewardId]();
                if (OnRewardRecieved != null)
                    OnRewardRecieved(_rewardId);
            }
        }

	    /// <summary>
	    /// amount and name are only logged; the granted reward comes from _rewardId, not from these
	    /// arguments.
	    /// </summary>
	    public void onRewardedVideoFinished(int amount, string name)
	    {
			Debug.Log("onRewardedVideoFinished: " + amount + name);
			_getReward = true;
		}

        public void onRewardedVideoClosed()
        {
            Debug.Log("onRewardedVideoClosed");
            _getReward = true;
        }

        #endregion
    }
}
