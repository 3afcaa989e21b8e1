// Stand-in for the Appodeal ads SDK: no network and no real ads. initialize starts with nothing
// loaded, cache marks ad types loaded (and they stay loaded, as with the SDK's automatic caching),
// show logs the ad that it shows and, for a rewarded video, calls the listener as the SDK would.
using System.Linq;
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Common
{
    public interface IRewardedVideoAdListener
    {
        void onRewardedVideoLoaded();
        void onRewardedVideoFailedToLoad();
        void onRewardedVideoShown();
        void onRewardedVideoFinished(int amount, string name);
        void onRewardedVideoClosed();
    }
}

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int SKIPPABLE_VIDEO = 2;
        public const int REWARDED_VIDEO = 4;
        public const int NON_SKIPPABLE_VIDEO = 8;

        private const int REWARD_AMOUNT = 1;
        private static int _loaded;
        private static IRewardedVideoAdListener _listener;

        public static void setTesting(bool test) { }
        public static void setLogging(bool logging) { }
        public static void confirm(int adTypes) { }
        public static void initialize(string appKey, int adTypes) { _loaded = 0; }
        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) { _listener = listener; }

        public static void cache(int adTypes)
        {
            _loaded |= adTypes;
            if ((adTypes & REWARDED_VIDEO) != 0 && _listener != null)
                _listener.onRewardedVideoLoaded();
        }

        public static bool isLoaded(int adTypes) { return (_loaded & adTypes) != 0; }

        public static bool show(int adTypes)
        {
            int type = new[] { INTERSTITIAL, SKIPPABLE_VIDEO, REWARDED_VIDEO, NON_SKIPPABLE_VIDEO }
                .FirstOrDefault(t => (adTypes & t & _loaded) != 0);
            if (type == 0)
                return false;
            Debug.Log("Appodeal: showing " + Name(type));
            if (type == REWARDED_VIDEO && _listener != null)
            {
                _listener.onRewardedVideoShown();
                _listener.onRewardedVideoFinished(REWARD_AMOUNT, "reward");
                _listener.onRewardedVideoClosed();
            }
            return true;
        }

        static string Name(int type)
        {
            return type == INTERSTITIAL ? "INTERSTITIAL" : type == SKIPPABLE_VIDEO ? "SKIPPABLE_VIDEO"
                : type == REWARDED_VIDEO ? "REWARDED_VIDEO" : "NON_SKIPPABLE_VIDEO";
        }
    }
}
