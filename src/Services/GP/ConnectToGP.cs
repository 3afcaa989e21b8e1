/*
 * Starts a Google Play connection when the object starts. The result event is subscribed before
 * Connect is called and unsubscribed on destroy, and the handler itself takes no action.
 */
using SA.Common.Pattern;
using UnityEngine;

namespace Services.GP
{
    public class ConnectToGP : MonoBehaviour
    {
        private void Start()
        {
            GooglePlayConnection.ActionConnectionResultReceived += GooglePlayConnection_ActionConnectionResultReceived;
            Singleton<GooglePlayConnection>.Instance.Connect();
        }

        private void OnDestroy()
        {
            GooglePlayConnection.ActionConnectionResultReceived -= GooglePlayConnection_ActionConnectionResultReceived;
        }

        private void GooglePlayConnection_ActionConnectionResultReceived(GooglePlayConnectionResult result)
        {
            
        }

    }
}
