namespace GALMEZA.Plugins.Splunk
{
    public interface ISplunkBehavior
    {
        void InitAndStartSession(string apiKey, bool enableDebug);
        void CreateCrash();
        void LogException(string stackTrace);
        void LogException(string msg, string cause);
        void SetUserID(string info);
        void StartSession();
        void StopSession();
    }
}
