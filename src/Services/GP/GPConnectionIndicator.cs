/*
 * Shows the signed-in Google Play player's avatar on an Image while connected and clears it
 * otherwise, checking the connection state every frame.
 */
using SA.Common.Pattern;
using UnityEngine;
using UnityEngine.UI;

namespace Services.GP
{
    public class GPConnectionIndicator : MonoBehaviour
    {
        public Image icon;

        private int i;

        private void Update()
        {
            if (!icon)
            {
                return;
            }

            if (GooglePlayConnection.State != GPConnectionState.STATE_CONNECTED)
            {
                icon.sprite = null;
            }

            // The sprite is only built while the image is empty, so ToSprite runs once per
            // connection rather than every frame.
            if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED && icon.sprite == null &&
                Singleton<GooglePlayManager>.Instance.player.icon)
            {
                icon.sprite = Singleton<GooglePlayManager>.Instance.player.icon.ToSprite();
            }
        }
    }
}
