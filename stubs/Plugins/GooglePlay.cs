// Stand-in for Stan's Assets' Google Play sign-in (Android Native): no sign-in service here. Connect
// makes the state connected at once and raises the result; the player's icon is a blank texture
// while connected.
using System;
using SA.Common.Pattern;
using UnityEngine;

namespace SA.Common.Pattern
{
    public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        /// <summary>Created on first use on a new object that outlives scene loads.</summary>
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<T>();
                }
                return _instance;
            }
        }
    }
}

public enum GPConnectionState { STATE_UNCONFIGURED, STATE_DISCONNECTED, STATE_CONNECTING, STATE_CONNECTED }

public class GooglePlayConnectionResult
{
    public bool IsSuccess = true;
}

public class GooglePlayConnection : Singleton<GooglePlayConnection>
{
    public static GPConnectionState State { get; set; } = GPConnectionState.STATE_DISCONNECTED;

    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public void Connect()
    {
        State = GPConnectionState.STATE_CONNECTED;
        ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult());
    }
}

public class GooglePlayerTemplate
{
    private readonly Texture2D _icon = new Texture2D { name = "PlayerIcon" };

    public Texture2D icon
    {
        get { return GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED ? _icon : null; }
    }
}

public class GooglePlayManager : Singleton<GooglePlayManager>
{
    public GooglePlayerTemplate player = new GooglePlayerTemplate();
}

public static class TextureExtensions
{
    public static Sprite ToSprite(this Texture2D texture)
    {
        return new Sprite { name = texture.name };
    }
}
