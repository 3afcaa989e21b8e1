/*
 * Gives a component type one shared instance that persists across scene loads. Instance returns
 * the stored one or creates it on a new GameObject named "~" plus the type name, and Awake
 * destroys any second copy.
 */
using UnityEngine;

public class SingletonMonoBehaviour <T> : MonoBehaviour where T : Component
{
	private static T _instance;
    /// <summary>
    /// After any instance of this type is destroyed, duplicates included, Instance stops creating
    /// new ones and may return null.
    /// </summary>
    private static bool _isDestroyed = false;

    public static T Instance
	{
		get
		{
			if(_instance == null && !_isDestroyed)
			{
				GameObject obj = new GameObject("~"+typeof(T).Name);
				_instance = obj.AddComponent<T>();
			}

			return _instance;
		}
	}

	public static bool HasInstance
	{
		get
		{
			return (_instance != null);
		}
	}

	void Awake()
	{
		if(_instance!=null && _instance!=this)
        {
			DestroyImmediate(this);
			return;
		}

        _instance = this as T;
        DontDestroyOnLoad(gameObject);
		OnAwake ();
	}

    protected void OnDestroy()
    {
        _isDestroyed = true;
        OnReleaseResource();
    }

    protected virtual void OnAwake ()
	{

	}

    protected virtual void OnReleaseResource()
    {
        
    }
}
