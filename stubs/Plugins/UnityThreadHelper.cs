// Stand-in for the UnityThreadHelper plug-in: actions dispatched from any thread run in order on the
// main thread, during the next frame's Update of a behaviour that the helper creates on first use.
using System;
using System.Collections.Concurrent;
using UnityEngine;

public static class UnityThreadHelper
{
    private static readonly UnityThreadHelperDispatcher Instance = new UnityThreadHelperDispatcher();
    private static UnityThreadHelperRunner _runner;

    public static UnityThreadHelperDispatcher Dispatcher
    {
        get
        {
            if (!_runner)
            {
                GameObject go = new GameObject("[UnityThreadHelper]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _runner = go.AddComponent<UnityThreadHelperRunner>();
            }
            return Instance;
        }
    }

    public class UnityThreadHelperRunner : MonoBehaviour
    {
        private void Update()
        {
            Instance.RunPending();
        }
    }
}

public class UnityThreadHelperDispatcher
{
    private readonly ConcurrentQueue<Action> _actions = new ConcurrentQueue<Action>();

    public void Dispatch(Action action)
    {
        _actions.Enqueue(action);
    }

    internal void RunPending()
    {
        while (_actions.TryDequeue(out Action action))
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
