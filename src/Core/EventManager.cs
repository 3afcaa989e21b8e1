using System.Collections.Generic;
using UnityEngine;
using GALMEZA.Services.Analytics;

namespace Core
{
    /// <summary>
    /// Plain class singleton. It is created on first access to Instance and lives for the rest of
    /// the session.
    /// </summary>
    public class EventManager
    {
        private static EventManager _instance;

        private EventManager() { }

        public static EventManager Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new EventManager();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Sends three separate events under the "Scene" category, all with action "Bot". Their
        /// labels carry the track, the killer and the victim, so each one can be counted on its
        /// own. The IDs are joined into the label text as given, and an empty ID leaves only the
        /// label prefix. Each call logs through the analytics singleton, which creates its host
        /// object if none exists yet.
        /// </summary>
        public void RaiseBotKillBot(string trackID, string killerID, string victimID)
        {
            string scene = "Scene";
            string bot = "Bot";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>();
            Dictionary<string, string> dictionary3 = new Dictionary<string, string>();
            dictionary.Add("action", bot);
            dictionary.Add("label", "BotKilledBotOnTrack " + trackID);
            dictionary2.Add("action", bot);
            dictionary2.Add("label", "BotInTankKilledBot " + killerID);
            dictionary3.Add("action", bot);
            dictionary3.Add("label", "BotKilledBotInTank " + victimID);
            SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent(scene, dictionary);
            SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent(scene, dictionary2);
            SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent(scene, dictionary3);
        }

        public void RaiseBotKillPlayer(string trackID, string botID, string playerID)
        {
        }

        public void RaiseBotDead(string trackID)
        {
        }

        public void RaiseBotPickPowerUp(string trackID)
        {
        }

        public void RaiseBotUsePowerUp(string trackID)
        {
        }

        public void RaisePlayerHitEnemy(string trackID)
        {
        }

        public void RaisePlayerGetHit(string trackID)
        {
        }

        public void RaisePlayerKillEnemy(string enemyPosition, string tankID)
        {
        }

        public void RaisePlayerEndOfRace(string playerRaceTime, string winnerRaceTime, string winnerMaxParamName)
        {
        }

        public void RaisePlayerDeathOnTrack(string trackID, string tankID)
        {
        }

        public void RaisePlayerActivatePowerUp(string trackID, string powerUpID, string tankID)
        {
        }

        public void RaisePlayerPickupItem(string trackID)
        {
        }

        public void RaisePlayerChangePosition(string trackID)
        {
        }

        public void RaisePlayerCompleteLap(string trackID)
        {
        }

        public void RaisePlayerLeftRace(string trackID)
        {
        }

        public void RaiseStartRace(string sessionTime, string trackID)
        {
        }

        public void RaisePlayerLeftConnections(string trackID)
        {
        }

        public void RaiseUpgraadeParam(string paramName, string tankID)
        {
        }

        public void RaiseUpgradeParamToMax(string paramName, string tankID)
        {
        }

        public void RaiseEndRaceStatistic(string position)
        {
        }

        public void RaiseStartRaceByAD(string tankID)
        {
        }
    }
}
