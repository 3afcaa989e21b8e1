/*
 * Connects UI button clicks to the shared ad service. Its public methods forward show requests.
 * When the check flag is set, the button's interactable state follows rewarded-video readiness
 * every two seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Advertise
{
    public class AdButton : MonoBehaviour
    {
        [SerializeField] private bool _checkRewardAvailability;

        [SerializeField] private Button _button;

        void Start()
        {
            if(_checkRewardAvailability)
                InvokeRepeating("CheckState", 0.0f, 2.0f);
        }

        void CheckState()
        {
            _button.interactable = AdvertiseService.Instance.IsRewardVideoLoaded;
        }

        public void ShowRewarded(int rewardID)
        {
            // Button events pass an int, which is cast by declaration order: 1 becomes CoinsByAD,
            // which picks the second reward action.
            AdvertiseService.RewardType reward = (AdvertiseService.RewardType)rewardID;

            AdvertiseService.Instance.ShowRewardedVideo(reward);
        }

        public void ShowSkipable()
        {
            AdvertiseService.Instance.ShowSkipableAds();
        }

        public void ShowNonSkipable()
        {
            AdvertiseService.Instance.ShowNonSkipableAds();
        }
    }
}
