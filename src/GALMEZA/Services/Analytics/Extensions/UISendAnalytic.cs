/*
 * Lets a UI object report an analytics entry through AnalyticsController when Send is called, for
 * example from a button event. The inspector fields become the action, label and value parameters.
 * _trackAppTime chooses between a timing entry carrying whole seconds since startup and a plain
 * event.
 */
using GALMEZA.Services.Analytics;

using System.Collections.Generic;

using UnityEngine;

namespace GALMEZA.Services.Analytics.Extensions
{
    public class UISendAnalytic : MonoBehaviour
    {
        [SerializeField]
        private string _categoryName;   // reported category name
        [SerializeField]
        private string _actionName;     // reported action name
        [SerializeField]
        private string _labelName;      // reported label name

        [SerializeField]
        [Tooltip("Create log time event with Time.realtimeSinceStartup")]
        private bool _trackAppTime;

        [SerializeField]
        [Tooltip("place in label text Time.realtimeSinceStartup")]
        private bool _useLabelAsFormatedString;

        [SerializeField]
        private int _value = 1;

        public void Send()
        {
            if (_trackAppTime)
            {
                TrackTimedEvent();
            }
            else
            {
                AnalyticsController.Instance.LogEvent(_categoryName,GetParameters());
            }
            
        }

        private void TrackTimedEvent()
        {
            // The time sent is the seconds since startup rounded to an int, so 12.6 becomes 13.
            AnalyticsController.Instance.LogTiming(_categoryName, Mathf.RoundToInt(Time.realtimeSinceStartup), GetParameters());
        }



        private Dictionary<string, string> GetParameters()
        {
            var result = new Dictionary<string, string>();

            result.Add("action", _actionName);

            var label = _labelName;

            if (_useLabelAsFormatedString)
            {
                // _labelName is used as a format string, so a label such as "t={0}" gets the
                // current time since startup in place of {0}.
                label = string.Format(_labelName,Time.realtimeSinceStartup);
            }

            result.Add("label", label);

            result.Add("value", _value.ToString());

            return result;
        }
    }
}
