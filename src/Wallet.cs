/*
 * Keeps the player's gold in PlayerPrefs under "GOLD". Every change goes through the private
 * setter, which clamps the value at zero, calls Save and raises OnGoldChanged.
 */
using System;
using UnityEngine;

public static class Wallet
{
    private const string PREFS_NAME = "GOLD";

    public static event Action OnGoldChanged;

    #region Interface
    public static int Gold
    {
        get
        {
            return PlayerPrefs.GetInt(PREFS_NAME, 0);
        }
        private set
        {
            PlayerPrefs.SetInt(PREFS_NAME, Mathf.Clamp(value, 0, int.MaxValue));
            Save();
            RaiseOnGoldChanged();
        }
    }

    public static bool CanBuy(int cost)
    {
        return Gold >= cost;
    }
    public static void AddGold(int count)
    {
        // Negative amounts are ignored, so gold only goes down through Buy.
        if (count < 0)
            return;

        Gold += count;
    }
    public static bool Buy(int cost)
    {
        // With 100 gold, Buy(30) leaves 70 and raises the event; Buy(150) returns false and
        // changes nothing.
        var isBuyble = CanBuy(cost);
        if (isBuyble)
            Gold -= cost;

        return isBuyble;
    }
    #endregion

    #region Helpers methods
    private static void Save()
    {
        SaveToGoogleCloud();
    }

    private static void RaiseOnGoldChanged()
    {
        if (OnGoldChanged != null)
            OnGoldChanged();
    }

    private static void SaveToGoogleCloud()
    {
    }
    #endregion
}
