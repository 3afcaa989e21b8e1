using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an unloaded scene, empty settings, a fixed seed and its own log.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly List<string> Logs = new List<string>();

    protected EngineTest()
    {
        EngineLoop.Reset();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(7);
        Application.logMessageReceived += OnLog;
    }

    private void OnLog(string condition, string stackTrace, LogType type)
    {
        lock (Logs)
            Logs.Add(condition);
    }

    protected bool Logged(string text)
    {
        return Times(text) > 0;
    }

    protected int Times(string text)
    {
        lock (Logs)
            return Logs.Count(l => l.Contains(text));
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineLoop.Reset();
    }

    protected static RaceScene Race(int tankType = 0, int port = 8090)
    {
        return RaceScene.Build(tankType, "127.0.0.1", port);
    }

    /// <summary>The race scene with the offline race started, run past the 5 s countdown.</summary>
    protected static RaceScene StartedRace()
    {
        RaceScene scene = Race();
        scene.Socket.StartGameOffline();
        EngineLoop.Run(5.1f);
        return scene;
    }

    protected static Tank_Scr Tank(byte id)
    {
        return SocketConnect_Scr._tanksDict[id].GetComponent<Tank_Scr>();
    }

    /// <summary>Stops a bot so that it only stands where it is put.</summary>
    protected static Tank_Scr Parked(byte id, Vector3 position)
    {
        Tank_Scr tank = Tank(id);
        tank.GetComponent<Bot_Scr>().enabled = false;
        tank.SetMoveVector(0, 0);
        tank.transform.position = position;
        tank.GetRigidbody().velocity = Vector3.zero;
        return tank;
    }

    protected static T Field<T>(object target, string name)
    {
        for (Type type = target.GetType(); type != null; type = type.BaseType)
        {
            FieldInfo f = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null)
                return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }

    protected static object Call(object target, string method, params object[] args)
    {
        return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }

    protected static int Count(string name)
    {
        return GameObject.FindGameObjectsWithTag(name).Length;
    }

    /// <summary>Runs frames in real time until the condition holds (for work on the socket's thread).</summary>
    protected static bool Until(Func<bool> condition, float seconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end)
                return false;
            EngineLoop.Step();
            Thread.Sleep(5);
        }
        return true;
    }
}
