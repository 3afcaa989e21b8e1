/*
 * Sends analytics calls from one scene-wide singleton out to a list of IAnalyticService back ends.
 * OnAwake fills the list with a Google Analytics behavior, whose constructor opens its session.
 * Each logging method then forwards its arguments unchanged to every service, in list order.
 */
using GALMEZA.Services.Analytics.Behaviors;

using System.Collections.Generic;

using UnityEngine;

namespace GALMEZA.Services.Analytics
{
    public class AnalyticsController : SingletonMonoBehaviour<AnalyticsController>, IAnalyticService
    {
        /// <summary>
        /// Services receive calls in the order they were added; an empty list makes every logging
        /// call do nothing.
        /// </summary>
        private List<IAnalyticService> _activeServices = new List<IAnalyticService>();

        protected override void OnAwake()
        {
            // Keeps the base class's OnAwake work ahead of adding services.
            base.OnAwake();

            // creating anaytic behaviors
            // active by default
            _activeServices.Add(new GoogleAnalyticBehavior());
        }

        //*************** IAnalyticService implementation ***********

        public void LogEvent(string title, Dictionary<string, string> parameters)
        {
            for (var i = 0; i < _activeServices.Count; i++)
            {
                _activeServices[i].LogEvent(title, parameters);
            }
        }

        public void LogEvent(string title)
        {
            for (var i = 0; i < _activeServices.Count; i++)
            {
                _activeServices[i].LogEvent(title);
            }
        }

        public void LogTiming(string title, int time, Dictionary<string, string> parameters)
        {
            for (var i = 0; i < _activeServices.Count; i++)
            {
                _activeServices[i].LogTiming(title, time, parameters);
            }
        }

        public void LogTransaction(Dictionary<string, string> parameters)
        {
            for (var i = 0; i < _activeServices.Count; i++)
            {
                _activeServices[i].LogTransaction(parameters);
            }
        }
    }
}
