/*
 * Turns gameplay events into analytics calls through a lazily created singleton. Each Raise method
 * appends a track, tank, position, time or parameter string to fixed label prefixes. It sends each
 * label as a separate "Scene" event whose action is Bot, Player, Race or Upgrade, through the
 * AnalyticsController singleton's LogEvent. Apart from the instance nothing is stored, so calls
 * can come in any order, and a method with three labels produces three events.
 */
using System.Collections.Generic;
using UnityEngine;
using GALMEZA.Services.Analytics;

namespace Core
{
    public class EventManager
    {
        /// <summary>
        /// Created on first read of Instance; the private constructor leaves that property as the
        /// only way to get one.
        /// </summary>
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
        /// Builds the three parameter sets by hand instead of through LogScene, with the same
        /// result: three "Scene" events with action "Bot", in the order track, killer, victim.
        /// </summary>
        public void RaiseBotKillBot(string trackID, string killerID, string victimID)
        {
            Dictionary<string, string> trackParams = new Dictionary<string, string>();
            Dictionary<string, string> killerParams = new Dictionary<string, string>();
            Dictionary<string, string> victimParams = new Dictionary<string, string>();
            trackParams.Add("action", "Bot");
            trackParams.Add("label", "BotKilledBotOnTrack " + trackID);
            killerParams.Add("action", "Bot");
            killerParams.Add("label", "BotInTankKilledBot " + killerID);
            victimParams.Add("action", "Bot");
            victimParams.Add("label", "BotKilledBotInTank " + victimID);
            // Each call reads the AnalyticsController singleton, which SingletonMonoBehaviour
            // creates on demand unless one of that type was already destroyed.
            SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent("Scene", trackParams);
            SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent("Scene", killerParams);
            SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent("Scene", victimParams);
        }

        public void RaiseBotKillPlayer(string trackID, string botID, string playerID)
        {
            // Example: RaiseBotKillPlayer("3", "7", "p1") logs three events labelled
            // "BotKilledPlayerOnTrack 3", "BotInTankKilledPlayer 7" and "BotKilledPlayerInTank
            // p1".
            LogScene("Bot", "BotKilledPlayerOnTrack " + trackID, "BotInTankKilledPlayer " + botID, "BotKilledPlayerInTank " + playerID);
        }

        public void RaiseBotDead(string trackID)
        {
            LogScene("Bot", "BotDeadOnTrack " + trackID);
        }

        public void RaiseBotPickPowerUp(string trackID)
        {
            LogScene("Bot", "BotPickedPowerUpOnTrack " + trackID);
        }

        public void RaiseBotUsePowerUp(string trackID)
        {
            LogScene("Bot", "BotUsedPowerUpOnTrack " + trackID);
        }

        public void RaisePlayerHitEnemy(string trackID)
        {
            LogScene("Player", "PlayerHitEnemyOnTrack " + trackID);
        }

        public void RaisePlayerGetHit(string trackID)
        {
            LogScene("Player", "PlayerGotHitOnTrack " + trackID);
        }

        public void RaisePlayerKillEnemy(string enemyPosition, string tankID)
        {
            // Position and tank ID go out as two separate events rather than one event with two
            // fields.
            LogScene("Player", "PlayerKilledEnemyInPosition " + enemyPosition, "PlayerInTankKilledEnemy " + tankID);
        }

        public void RaisePlayerEndOfRace(string playerRaceTime, string winnerRaceTime, string winnerMaxParamName)
        {
            // Race times arrive already formatted as strings and are appended to the labels
            // unchanged.
            LogScene("Player", "PlayerEndedRaceInTime " + playerRaceTime, "WinnerEndedRaceInTime " + winnerRaceTime, "WinnerMaxParam " + winnerMaxParamName);
        }

        public void RaisePlayerDeathOnTrack(string trackID, string tankID)
        {
            LogScene("Player", "PlayerDiedOnTrack " + trackID, "PlayerDiedInTank " + tankID);
        }

        public void RaisePlayerActivatePowerUp(string trackID, string powerUpID, string tankID)
        {
            LogScene("Player", "PlayerActivatedPowerUpOnTrack " + trackID, "PlayerActivatedPowerUp " + powerUpID, "PlayerActivatedPowerUpInTank " + tankID);
        }

        public void RaisePlayerPickupItem(string trackID)
        {
            LogScene("Player", "PlayerPickedUpItemOnTrack " + trackID);
        }

        public void RaisePlayerChangePosition(string trackID)
        {
            LogScene("Player", "PlayerChangedPositionOnTrack " + trackID);
        }

        public void RaisePlayerCompleteLap(string trackID)
        {
            LogScene("Player", "PlayerCompletedLapOnTrack " + trackID);
        }

        public void RaisePlayerLeftRace(string trackID)
        {
            LogScene("Player", "PlayerLeftRaceOnTrack " + trackID);
        }

        public void RaiseStartRace(string sessionTime, string trackID)
        {
            // The session time is whatever string the caller passes; no clock is read here.
            LogScene("Race", "RaceStartedAtSessionTime " + sessionTime, "RaceStartedOnTrack " + trackID);
        }

        public void RaisePlayerLeftConnections(string trackID)
        {
            LogScene("Player", "PlayerLeftConnectionsOnTrack " + trackID);
        }

        public void RaiseUpgraadeParam(string paramName, string tankID)
        {
            // Upgrade events carry the parameter name and the tank ID as two separate labels.
            LogScene("Upgrade", "UpgradedParam " + paramName, "UpgradedParamInTank " + tankID);
        }

        public void RaiseUpgradeParamToMax(string paramName, string tankID)
        {
            LogScene("Upgrade", "UpgradedParamToMax " + paramName, "UpgradedParamToMaxInTank " + tankID);
        }

        public void RaiseEndRaceStatistic(string position)
        {
            LogScene("Race", "RaceEndedInPosition " + position);
        }

        public void RaiseStartRaceByAD(string tankID)
        {
            LogScene("Race", "RaceStartedByADInTank " + tankID);
        }

        /// <summary>Sends one "Scene" event with the given action for each label.</summary>
        private void LogScene(string action, params string[] labels)
        {
            // Each label becomes its own event; an empty label list sends nothing.
            foreach (string label in labels)
            {
                // A new dictionary per label gives each event its own parameter object.
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("action", action);
                dictionary.Add("label", label);
                SingletonMonoBehaviour<AnalyticsController>.Instance.LogEvent("Scene", dictionary);
            }
        }
    }
}
