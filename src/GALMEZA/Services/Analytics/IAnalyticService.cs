using System.Collections.Generic;

namespace GALMEZA.Services.Analytics
{
    public interface IAnalyticService
    {
        void LogEvent(string title, Dictionary<string, string> parameters);
        void LogEvent(string title);
        void LogTiming(string title, int time, Dictionary<string, string> parameters);
        void LogTransaction(Dictionary<string, string> parameters);
    }
}
