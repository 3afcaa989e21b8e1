/*
 * Maps the project's title-plus-dictionary analytics calls onto Google Analytics hits sent through
 * Manager.Client. Each method pulls named keys from the dictionary with GetValue and falls back to
 * defaults when a key or the whole dictionary is missing. Numeric fields are parsed from their
 * string form before sending.
 */
using GALMEZA.Services.Analytics;

using SA.Analytics.Google;

using System.Collections.Generic;
namespace GALMEZA.Services.Analytics.Behaviors
{
    public class GoogleAnalyticBehavior : IAnalyticService
    {
        public GoogleAnalyticBehavior()
        {
            // The session is started as soon as the behavior is built, before any hit is sent.
            Manager.Client.StartSession();
        }
        // more is https://developers.google.com/analytics/devguides/collection/android/v4/events
        public   void LogEvent(string title)
        {
            LogEvent(title, null);
        }   
        
        public  void LogEvent(string title, Dictionary<string, string> parameters)
        {
            var category = title;
            var action = GetValue("action", parameters, string.Empty);
            var label = GetValue("label", parameters, string.Empty);
            // The value defaults to "1"; a present but non-numeric value makes int.Parse throw,
            // and no hit is sent.
            var value =  int.Parse(GetValue("value", parameters, "1"));

            Manager.Client.SendEventHit(category, action, label, value, false);
        }
        public void LogTiming(string title, int time, Dictionary<string, string> parameters)
        {
            var action = GetValue("action", parameters, string.Empty);
            var label = GetValue("label", parameters, string.Empty);
            //  Sends the user timing hit to the Google Analytics server. Every user timing created will also automatically send app version and your OS version

            Manager.Client.SendUserTimingHit(title, action, time, label);
        }

        public  void LogTransaction(Dictionary<string, string> parameters)
        {
            var transactionId = GetValue("transaction_id", parameters, string.Empty);
            var name = GetValue("name", parameters, string.Empty);
            var sku = GetValue("sku", parameters, string.Empty);
            // Price defaults to "0", and the hit is always sent with a quantity of 1.
            var price = float.Parse(GetValue("price", parameters, "0"));
            var category = GetValue("category", parameters, string.Empty);
            var currency = GetValue("currency", parameters, string.Empty);

            Manager.Client.SendItemHit(transactionId, name, sku, price, 1, category, currency);
        }

        private  string GetValue(string key, Dictionary<string, string> parameters, string defaultValue = "")
        {
            var result = defaultValue;

            // A null dictionary or an absent key yields defaultValue; a present key returns its
            // stored value, even when that value is null.
            if (parameters != null && parameters.ContainsKey(key))
            {
                result = parameters[key];
            }

            return result;
        }
    }
}
