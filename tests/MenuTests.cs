using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : EngineTest
{
    /// <summary>
    /// The smallest possible subclass, so the last test checks SingletonMonoBehaviour itself rather
    /// than any game behaviour.
    /// </summary>
    private class Probe : SingletonMonoBehaviour<Probe> { }

    /// <summary>
    /// Gives the build index of every loaded scene, so the track test can see which scenes were
    /// loaded and which were unloaded.
    /// </summary>
    private static int[] Scenes()
    {
        return Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).buildIndex).ToArray();
    }

    [Fact]
    public void Menu_ChosenTankRaces_SoundAndMusicSwitch_AndTheTrackLoads()
    {
        RaceScene scene = Race();
        // Choosing tank type 2 is expected to log an analytics event, and the tank with id 11 is
        // expected to race as class 2.
        scene.Socket.SetTypeOfTank(2);
        Assert.True(Logged("GA event: category=Interface action=UpgradeTank label=EquipTank 2 value=1"));
        bool sound = scene.Socket.isSoundOn;
        // Sound is toggled before the race starts, so the tank's AudioSource has to come up
        // already matching the new setting.
        scene.Socket.ChangeSound();
        scene.Socket.StartGameOffline();
        Assert.Equal(2, Field<byte>(Tank(11), "_classOfTank"));
        Assert.Equal(!sound, Tank(11).GetComponent<AudioSource>().enabled);
        scene.Socket.ChangeSound();
        Assert.Equal(sound, scene.Socket.isSoundOn);

        // Both sources are assumed to start enabled: one toggle turns both off and a second turns
        // both back on.
        scene.Socket.ChangeMusic();
        Assert.False(scene.Socket.audioSourceMenu.enabled || scene.Socket.audioSourceRace.enabled);
        scene.Socket.ChangeMusic();
        Assert.True(scene.Socket.audioSourceMenu.enabled && scene.Socket.audioSourceRace.enabled);

        scene.Socket.ChangeTrack(2);
        // After switching from track 2 to track 3, only scene 3 may stay loaded, so a track change
        // has to unload the previous scene.
        scene.Socket.ChangeTrack(3);
        Assert.Contains(3, Scenes());
        Assert.DoesNotContain(2, Scenes());
    }

    [Fact]
    public void Podium_ShowsTheChosenTank_TurnsIt_AndFollowsADrag()
    {
        GameObject[] tanks = Enumerable.Range(0, 3).Select(i =>
        {
            GameObject tank = RaceScene.Create("PodiumTank" + i, Vector3.zero);
            RaceScene.Create("Podium_Rot", Vector3.zero, tank.transform);
            return tank;
        }).ToArray();
        PodiumManager podium = RaceScene.Create("Podium", Vector3.zero).AddComponent<PodiumManager>();
        RaceScene.Set(podium, "_tanks", tanks);
        RaceScene.Set(podium, "_rotationSpeed", 5f);
        RaceScene.Set(podium, "_rotationSens", 10f);
        // A single frame is enough for the podium to show only the first tank.
        EngineLoop.Step();
        Assert.Equal(new[] { true, false, false }, tanks.Select(t => t.activeSelf));

        podium.ChangeTank(1);
        EngineLoop.Run(2);
        Transform rot = tanks[1].transform.FindChild("Podium_Rot");
        Assert.Equal(new[] { false, true, false }, tanks.Select(t => t.activeSelf));
        // The z angle is compared with precision 0, meaning rounded to a whole degree.
        Assert.Equal(125, rot.localEulerAngles.z, 0);

        podium.OnFingerDown();
        // Mouse X is held at 1 for half a second between finger down and up, which should turn the
        // shown tank further, into 140 to 160 degrees.
        Input.SetAxis("Mouse X", 1);
        EngineLoop.Run(0.5f);
        podium.OnFingerUp();
        Input.SetAxis("Mouse X", 0);
        Assert.InRange(rot.localEulerAngles.z, 140, 160);
    }

    [Fact]
    public void MenuMusic_PlaysOnlyWhileTheRaceHudIsHidden()
    {
        GameObject hud = RaceScene.Create("HUD", Vector3.zero);
        AudioSource music = RaceScene.Create("Music", Vector3.zero).AddComponent<AudioSource>();
        AudioListener listener = music.gameObject.AddComponent<AudioListener>();
        listener.enabled = false;
        MenuMusic menu = RaceScene.Create("Menu", Vector3.zero).AddComponent<MenuMusic>();
        RaceScene.Set(menu, "_hud", hud);
        RaceScene.Set(menu, "_audioSource", music);
        RaceScene.Set(menu, "_audioListener", listener);

        // Each change is checked one frame later, so MenuMusic has to follow the HUD's active
        // state every frame, not only at start.
        hud.SetActive(false);
        EngineLoop.Step();
        Assert.True(listener.enabled && music.isPlaying);
        hud.SetActive(true);
        EngineLoop.Step();
        Assert.False(listener.enabled || music.isPlaying);
    }

    [Fact]
    public void Wallet_KeepsGoldInPrefs_BuysWhatItCanAfford_AndRaisesChanges()
    {
        int changes = 0;
        System.Action changed = () => changes++;
        Wallet.OnGoldChanged += changed;
        // Worked case: 150 is stored under the GOLD key, and buying for 100 leaves 50, which
        // cannot cover 60.
        Wallet.AddGold(150);
        Assert.Equal(150, PlayerPrefs.GetInt("GOLD"));
        Assert.True(Wallet.Buy(100));
        Assert.Equal(50, Wallet.Gold);

        Assert.False(Wallet.CanBuy(60));
        Assert.False(Wallet.Buy(60));
        // A negative amount leaves the gold at 50. The count of 2 means only the first AddGold and
        // the successful Buy raise OnGoldChanged.
        Wallet.AddGold(-10);
        Wallet.OnGoldChanged -= changed;
        Assert.Equal(50, Wallet.Gold);
        Assert.Equal(2, changes);
    }

    [Fact]
    public void Balance_KeepsLevelsPerTank_WithDefaultsWhenUnset()
    {
        // PlayerPrefs start empty here, so these reads show the per-tank defaults.
        Assert.Equal(new[] { 0, 0, 1 }, new[] { Balance.GetSpeed(0), Balance.GetSpeed(1), Balance.GetSpeed(2) });
        Assert.Equal(2, Balance.GetDamage(2));
        Balance.SetControl(1, 2);
        Balance.SetIsActive(1, true);
        Assert.Equal(2, Balance.GetControl(1));
        Assert.Equal(0, Balance.GetControl(0));
        Assert.True(Balance.GetIsActive(1));
        Assert.False(Balance.GetIsActive(2));
    }

    [Fact]
    public void Balance_ClampsEachUpgradeToEachTanksRange()
    {
        // Setting a level of -5 and then 9 on every upgrade of each tank checks both ends of the
        // range. The low end reads back as the defaults, and the high end reads back as each
        // tank's own maximum; for example, speed on tank 1 stops at 1.
        foreach (int level in new[] { -5, 9 })
        {
            for (int tank = 0; tank < 3; tank++)
            {
                Balance.SetControl(tank, level);
                Balance.SetSpeed(tank, level);
                Balance.SetAxel(tank, level);
                Balance.SetDamage(tank, level);
                Balance.SetHealth(tank, level);
            }
            bool high = level > 0;
            Assert.Equal(high ? new[] { 2, 2, 3 } : new[] { 0, 0, 1 }, Enumerable.Range(0, 3).Select(Balance.GetControl));
            Assert.Equal(high ? new[] { 3, 1, 3 } : new[] { 0, 0, 1 }, Enumerable.Range(0, 3).Select(Balance.GetSpeed));
            Assert.Equal(high ? new[] { 2, 2, 3 } : new[] { 0, 0, 1 }, Enumerable.Range(0, 3).Select(Balance.GetAxel));
            Assert.Equal(high ? new[] { 2, 2, 4 } : new[] { 0, 0, 2 }, Enumerable.Range(0, 3).Select(Balance.GetDamage));
            Assert.Equal(high ? new[] { 1, 3, 2 } : new[] { 0, 0, 0 }, Enumerable.Range(0, 3).Select(Balance.GetHealthl));
        }
    }

    [Fact]
    public void TextureAnimation_ScrollsWithANewSpeedEachPeriod_AndStepsRightThenResets()
    {
        GameObject screen = RaceScene.Create("Screen", Vector3.zero);
        MeshRenderer renderer = screen.AddComponent<MeshRenderer>();
        TextureRotator rotator = screen.AddComponent<TextureRotator>();
        RaceScene.Set(rotator, "_changePeriod", 1f);
        RaceScene.Set(rotator, "_maxSpeed", 2f);
        EngineLoop.Run(1.1f);
        // After 1.1 s with a 1 s period, a scroll speed has been chosen.
        Vector2 speed = Field<Vector2>(rotator, "newRotation");
        Vector2 offset = renderer.material.GetTextureOffset("_MainTex");
        EngineLoop.Step();
        // One further frame moves the offset by speed.x times 0.02, so a frame is taken to last
        // 0.02 s.
        Assert.Equal(offset.x + speed.x * 0.02f, renderer.material.GetTextureOffset("_MainTex").x, 4);
        EngineLoop.Run(1);
        Assert.NotEqual(speed, Field<Vector2>(rotator, "newRotation"));

        GameObject sign = RaceScene.Create("Sign", Vector3.zero);
        sign.SetActive(false);
        Material material = sign.AddComponent<MeshRenderer>().materials[0];
        OffsetMat_Scr stepper = sign.AddComponent<OffsetMat_Scr>();
        // The fields are set while the object is inactive, so they are in place when it becomes
        // active.
        RaceScene.Set(stepper, "_timeBeiond", 0.1f);
        RaceScene.Set(stepper, "_offsetLength", 0.25f);
        sign.SetActive(true);
        List<float> steps = new List<float>();
        for (int i = 0; i < 7; i++)
        {
            EngineLoop.Run(0.1f);
            steps.Add(material.GetTextureOffset("_MainTex").x);
        }
        // Each 0.1 s step adds 0.25 to the offset, and the seventh step brings it back to 0.
        Assert.Equal(new[] { 0.25f, 0.5f, 0.75f, 1, 1.25f, 1.5f, 0 }, steps);
    }

    [Fact]
    public void Helpers_PickAndPopRandomItems_AndKeepOneSingletonPerType()
    {
        List<int> list = new List<int> { 4, 5, 6 };
        int popped = list.PopRandomItem();
        Assert.Contains(popped, new[] { 4, 5, 6 });
        Assert.Equal(2, list.Count);
        Assert.DoesNotContain(popped, list);
        Assert.Contains(list.PeekRandomItem(), list);
        // An empty list gives the element type's default: 0 for int and null for string.
        Assert.Equal(0, new List<int>().PeekRandomItem());
        Assert.Equal(0, new List<int>().PopRandomItem());
        Assert.Null(Enumerable.Empty<string>().PeekRandomItem());

        Probe first = Probe.Instance;
        Assert.Equal("~Probe", first.name);
        Assert.Same(first, Probe.Instance);
        // A second Probe added by hand is expected to compare equal to null, while Instance keeps
        // returning the first.
        Probe duplicate = RaceScene.Create("Other", Vector3.zero).AddComponent<Probe>();
        Assert.True(duplicate == null);
        Assert.Same(first, Probe.Instance);
    }
}
