/*
 * Stores per-tank status and upgrade levels in PlayerPrefs, keying each value by a fixed prefix
 * plus the tank number, so tank 2's speed lives under "speed2". Each setter clamps the level into
 * a range that depends on the tank number before storing it. Each getter falls back to a default
 * equal to the lower end of that range when nothing has been stored yet.
 */
using UnityEngine;

public static class Balance
{
    private const string ISACTIVE_NAME = "isActive";
    private const string CONTROL_NAME = "control";
    private const string SPEED_NAME = "speed";
    private const string AXEL_NAME = "axel";
    private const string DAMAGE_NAME = "damage";
    private const string HEALTH_NAME = "health";

    //Status.
    public static void SetIsActive(int tankNum, bool isAcive)
    {
        // Stored as 1 or 0; GetIsActive treats any value of 1 or more as true and a missing key as
        // false.
        PlayerPrefs.SetInt(ISACTIVE_NAME + tankNum, (isAcive) ? 1 : 0);
    }
    public static bool GetIsActive(int tankNum)
    {
        return PlayerPrefs.GetInt(ISACTIVE_NAME + tankNum, 0) >= 1;
    }

    //Upgrades.
    public static void SetControl(int tankNum, int level)
    {
        // Tanks 0 and 1 allow levels 0 to 2 and every other tank number allows 1 to 3, so
        // SetControl(3, 0) stores 1.
        if (tankNum == 0)
            level = Mathf.Clamp(level, 0, 2);
        else if(tankNum == 1)
            level = Mathf.Clamp(level, 0, 2);
        else
            level = Mathf.Clamp(level, 1, 3);
        PlayerPrefs.SetInt(CONTROL_NAME + tankNum, level);
    }
    public static int GetControl(int tankNum)
    {
        // The default matches the lower clamp bound in SetControl, so a tank with nothing saved
        // reports its minimum level.
        int start = 0;
        if (tankNum == 0)
            start = 0;
        else if (tankNum == 1)
            start = 0;
        else
            start = 1;

        return PlayerPrefs.GetInt(CONTROL_NAME + tankNum, start);
    }

    public static void SetSpeed(int tankNum, int level)
    {
        // Speed ranges differ for each tank: 0 to 3 for tank 0, 0 to 1 for tank 1 and 1 to 3 for
        // the others, so SetSpeed(1, 5) stores 1 under "speed1".
        if (tankNum == 0)
            level = Mathf.Clamp(level, 0, 3);
        else if (tankNum == 1)
            level = Mathf.Clamp(level, 0, 1);
        else
            level = Mathf.Clamp(level, 1, 3);
        PlayerPrefs.SetInt(SPEED_NAME + tankNum, level);
    }

    public static int GetSpeed(int tankNum)
    {
        int start = 0;
        if (tankNum == 0)
            start = 0;
        else if (tankNum == 1)
            start = 0;
        else
            start = 1;

        return PlayerPrefs.GetInt(SPEED_NAME + tankNum, start);
    }

    public static void SetAxel(int tankNum, int level)
    {
        if (tankNum == 0)
            level = Mathf.Clamp(level, 0, 2);
        else if (tankNum == 1)
            level = Mathf.Clamp(level, 0, 2);
        else
            level = Mathf.Clamp(level, 1, 3);
        PlayerPrefs.SetInt(AXEL_NAME + tankNum, level);
    }
    public static int GetAxel(int tankNum)
    {
        int start = 0;
        if (tankNum == 0)
            start = 0;
        else if (tankNum == 1)
            start = 0;
        else
            start = 1;

        return PlayerPrefs.GetInt(AXEL_NAME + tankNum, start);
    }

    public static void SetDamage(int tankNum, int level)
    {
        // Tanks other than 0 and 1 start damage at level 2, which is also the default that
        // GetDamage returns for them.
        if (tankNum == 0)
            level = Mathf.Clamp(level, 0, 2);
        else if(tankNum == 1)
            level = Mathf.Clamp(level, 0, 2);
        else
            level = Mathf.Clamp(level, 2, 4);
        PlayerPrefs.SetInt(DAMAGE_NAME + tankNum, level);
    }
    public static int GetDamage(int tankNum)
    {
        int start = 0;
        if (tankNum == 0)
            start = 0;
        else if (tankNum == 1)
            start = 0;
        else
            start = 2;

        return PlayerPrefs.GetInt(DAMAGE_NAME + tankNum, start);
    }

    public static void SetHealth(int tankNum, int level)
    {
        // Health ranges are 0 to 1 for tank 0, 0 to 3 for tank 1 and 0 to 2 for the others, and
        // every tank defaults to 0.
        if (tankNum == 0)
            level = Mathf.Clamp(level, 0, 1);
        else if(tankNum == 1)
            level = Mathf.Clamp(level, 0, 3);
        else
            level = Mathf.Clamp(level, 0, 2);
        PlayerPrefs.SetInt(HEALTH_NAME + tankNum, level);
    }
    public static int GetHealthl(int tankNum)
    {
        int start = 0;
        if (tankNum == 0)
            start = 0;
        else if (tankNum == 1)
            start = 0;
        else
            start = 0;

        return PlayerPrefs.GetInt(HEALTH_NAME + tankNum, start);
    }
}
