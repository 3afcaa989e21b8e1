/*
 * Bridges Unity code to the Android Mint Java SDK through JNI wrappers. SplunkActivity holds the
 * Unity player class and the current activity in static fields and builds the Java objects the
 * calls need. SplunkBinderAndroid implements ISplunkBehavior by calling static methods on the Mint
 * class with those objects. Every binder call goes through GetSplunkClass, which makes a fresh
 * AndroidJavaClass each time.
 */
using GALMEZA.Plugins.Splunk.Dummy;

using UnityEngine;
namespace GALMEZA.Plugins.Splunk.Android
{
    public class SplunkActivity
    {
        /// <summary>
        /// Both static fields are set when the type is first used, and activityObj's initializer
        /// reads unityActivityClass, so the two declarations must stay in this order.
        /// </summary>
        static AndroidJavaClass unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        static AndroidJavaObject activityObj = unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");

        public static AndroidJavaClass GetUnityActivity()
        {
            // Rebuilds the class handle only when it is null and the app runs on Android;
            // otherwise the stored value is returned, which may be null.
            if(unityActivityClass == null)
            {
                if(Application.platform == RuntimePlatform.Android)
                {
                    unityActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                }
            }

            return unityActivityClass;
        }

        public static AndroidJavaObject GetCurrentActivity()
        {
            if(activityObj == null)
            {
                if(Application.platform == RuntimePlatform.Android)
                {
                    activityObj = unityActivityClass.GetStatic<AndroidJavaObject>("currentActivity");
                }
            }
            return activityObj;
        }

        public static AndroidJavaObject GetAppContext()
        {
            // Asks the current activity for its application context, the object the Mint session
            // calls take.
            return GetCurrentActivity().Call<AndroidJavaObject>("getApplicationContext");
        }

        public static AndroidJavaClass GetSplunkClass()
        {
            return new AndroidJavaClass("com.splunk.mint.Mint");
        }

        public static AndroidJavaObject GetJavaExceptionObj(string msg)
        {
            return new AndroidJavaObject("java.lang.Exception", msg);
        }

        public static AndroidJavaObject GetJavaExceptionObj(string msg, AndroidJavaObject throwable)
        {
            // Uses the two-argument Java Exception constructor, so the throwable built by
            // GetJavaThrowableObj becomes the exception's cause.
            return new AndroidJavaObject("java.lang.Exception", msg, throwable);
        }

        public static AndroidJavaObject GetJavaThrowableObj(string cause)
        {
            return new AndroidJavaObject("java.lang.Throwable", cause);
        }
    }

    public class SplunkBinderAndroid : ISplunkBehavior
    {
        public void CreateCrash()
        {
            // Only logs a handled exception with a fixed message and cause; nothing is thrown.
            LogException("test crash", "because we can");
        }

        public void InitAndStartSession(string apiKey, bool enableDebug)
        {
            // Starts the session with the application context and the key, then flushes straight
            // after.
            SplunkActivity.GetSplunkClass().CallStatic("initAndStartSession", SplunkActivity.GetAppContext(), apiKey);
            SplunkActivity.GetSplunkClass().CallStatic("flush");
        }

        public void LogException(string stackTrace)
        {
            SplunkActivity.GetSplunkClass().CallStatic("logException", SplunkActivity.GetJavaExceptionObj(stackTrace));
        }

        public void LogException(string msg, string cause)
        {
            SplunkActivity.GetSplunkClass().CallStatic("logException", SplunkActivity.GetJavaExceptionObj(msg, SplunkActivity.GetJavaThrowableObj(cause)));
        }

        public void SetUserID(string info)
        {
            SplunkActivity.GetSplunkClass().CallStatic("setUserIdentifier", info);
        }

        public void StartSession()
        {
            SplunkActivity.GetSplunkClass().CallStatic("startSession", SplunkActivity.GetAppContext());
        }

        public void StopSession()
        {
            SplunkActivity.GetSplunkClass().CallStatic("closeSession", SplunkActivity.GetAppContext());
        }
    }
}
