/*
 * Covers power-ups in a started race, advancing time with EngineLoop. The trackside getter hands
 * out power-up classes 1 to 4 and lights the matching button. Activating a power-up triggers its
 * effect: speed, jump, bomb or shield. Speed and jump pads apply their effect directly, and the
 * healer restores health. Every pickup hides its object and brings it back after about 5 seconds,
 * and a tank with SetMove(false) hides a pickup without gaining anything.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

public class PowerUpTests : EngineTest
{
    private static float ExtraMaxSpeed(Tank_Scr tank)
    {
        // Reads the extra top speed through the tank's private mover object. Active speed bonuses
        // in these tests show up here as 25.
        return Field<float>(Field<object>(tank, "_mover"), "_speedMoveMaxAdd");
    }

    private static bool[] Shown(RaceScene scene)
    {
        // One entry per button, in index order. After a power-up is used only index 0 stays shown,
        // and a held power-up shows the button whose index equals its class.
        return scene.PowerUpButtons.Select(b => b.activeSelf).ToArray();
    }

    private static GameObject Pad(Vector3 position, PowerUp_Scr.PowerUps type)
    {
        GameObject pad = RaceScene.Create("Pad", position);
        // The box is built with its extra flag set to true, so a tank driving into it reaches
        // PowerUp_Scr. Both sub-objects are filled in before the type is set.
        RaceScene.Box(pad, new Vector3(2, 2, 2), true);
        PowerUp_Scr scr = pad.AddComponent<PowerUp_Scr>();
        RaceScene.Set(scr, "_speedPU", new PowerUp_Scr.SpeedPU());
        RaceScene.Set(scr, "_jumpPU", new PowerUp_Scr.JumpPU());
        RaceScene.Set(scr, "_powerUpsEnum", type);
        return pad;
    }

    [Fact]
    public void Pickup_GivesThePlayerAPowerUp_ShowsItsButtonAlone_AndComesBack()
    {
        RaceScene scene = StartedRace();
        Tank_Scr player = Tank(11);
        player.transform.position = scene.PowerUpGetter.transform.position;
        EngineLoop.Step();

        byte powerUp = Field<byte>(player, "_classOfPowerUp");
        // The class drawn is random, so only its range is fixed.
        Assert.InRange(powerUp, (byte)1, (byte)4);
        Assert.Equal(Enumerable.Range(0, 5).Select(i => i == powerUp), Shown(scene));
        Assert.False(scene.PowerUpGetter.gameObject.activeSelf);
        Button button = scene.PowerUpButtons[powerUp].GetComponent<Button>();
        Image image = scene.PowerUpButtons[powerUp].GetComponent<Image>();
        Assert.False(button.interactable);
        // The button starts locked, with its fill near 0, while it refills.
        Assert.True(image.fillAmount < 0.01f);

        // It stays locked after 4.5 s and unlocks by 5.1 s, with the fill complete and the getter
        // back at the same time.
        EngineLoop.Run(4.5f);
        Assert.False(button.interactable);
        EngineLoop.Run(0.6f);
        Assert.True(button.interactable);
        Assert.Equal(1, image.fillAmount);
        Assert.True(scene.PowerUpGetter.gameObject.activeSelf);
    }

    [Fact]
    public void Pickup_GivesNothingToAStillTank_AndLeavesTheButtonsToThePlayer()
    {
        RaceScene scene = StartedRace();
        Tank(11).transform.position = new Vector3(-6, 0.5f, 300);
        // The player is moved far away so that only the still tank touches the getter.
        Tank_Scr still = Parked(22, scene.PowerUpGetter.transform.position);
        still.SetMove(false);
        EngineLoop.Step();
        Assert.Equal(0, Field<byte>(still, "_classOfPowerUp"));
        Assert.False(scene.PowerUpGetter.gameObject.activeSelf);

        still.transform.position = new Vector3(20, 0.5f, 0);
        EngineLoop.Run(5.1f);
        Tank_Scr bot = Parked(33, scene.PowerUpGetter.transform.position);
        EngineLoop.Step();
        // After the getter returns, a moving bot does get a class, but the buttons keep showing
        // only the player's empty slot.
        Assert.NotEqual(0, Field<byte>(bot, "_classOfPowerUp"));
        Assert.Equal(new[] { true, false, false, false, false }, Shown(scene));
    }

    [Fact]
    public void Use_Speed_LightsTheThrustersAndAddsSpeedFor5s_ThenEmptiesTheSlot()
    {
        RaceScene scene = StartedRace();
        Tank_Scr player = Tank(11);
        GameObject thruster = player.transform.FindChild("Body").FindChild("ThrusterA").gameObject;
        // Sets the held class and its button by hand, as a pickup would, before pressing the
        // input.
        player.SetPowerUp((byte)TankMain_Scr.PowerUps.Speed);
        scene.PowerUpButtons[0].SetActive(false);
        scene.PowerUpButtons[1].SetActive(true);

        CrossPlatformInputManager.SetButtonDown("PowerUp");
        EngineLoop.Step();
        Assert.True(thruster.activeSelf);
        Assert.Equal(25, ExtraMaxSpeed(player));
        Assert.Equal(0, Field<byte>(player, "_classOfPowerUp"));
        // Using the power-up empties the slot, and the display falls back to button 0 alone.
        Assert.Equal(new[] { true, false, false, false, false }, Shown(scene));

        EngineLoop.Run(5);
        Assert.False(thruster.activeSelf);
        Assert.Equal(0, ExtraMaxSpeed(player));
    }

    [Fact]
    public void Use_Jump_Bomb_AndShield_EachDoItsOwnThing()
    {
        StartedRace();
        Tank_Scr player = Tank(11);
        Tank_Scr bot = Parked(22, new Vector3(20, 0.5f, 0));

        player.SetPowerUp((byte)TankMain_Scr.PowerUps.Jump);
        player.ActivatePowerUp();
        EngineLoop.Step();
        // Jump gives an upward velocity in the very next step.
        Assert.True(player.GetRigidbody().velocity.y > 0.5f);
        EngineLoop.Run(0.5f);

        player.SetPowerUp((byte)TankMain_Scr.PowerUps.Bomb);
        Vector3 plantPoint = player.transform.FindChild("PlantPoint").position;
        player.ActivatePowerUp();
        GameObject bomb = GameObject.Find("Bomb(Clone)");
        Assert.Equal(plantPoint, bomb.transform.position);
        GameObject crate = RaceScene.Create("Crate", plantPoint);
        RaceScene.Box(crate, Vector3.one);
        crate.AddComponent<Rigidbody>().isKinematic = true;
        // A kinematic body overlapping the bomb must neither raise an exception nor set the bomb
        // off.
        EngineLoop.Step();
        Assert.False(Logged("Exception"));
        Assert.True(bomb != null);
        bot.transform.position = bomb.transform.position;
        EngineLoop.Step();
        // A tank touching the bomb loses 20 health (100 to 80). A single explosion follows, and
        // the bomb is destroyed; Unity's == null holds for destroyed objects.
        Assert.Equal(80, Field<float>(bot, "_health"));
        Assert.Equal(1, Count("Explosion"));
        Assert.True(bomb == null);
        EngineLoop.Run(0.5f);

        GameObject shield = player.transform.FindChild("Shield").gameObject;
        player.SetPowerUp((byte)TankMain_Scr.PowerUps.Shield);
        player.ActivatePowerUp();
        Assert.True(shield.activeSelf);
        EngineLoop.Run(5);
        Assert.False(shield.activeSelf);
    }

    [Fact]
    public void SpeedPad_GivesTheBonusFor5s_HidesAndComesBackAsSpeedOrJump()
    {
        StartedRace();
        Tank_Scr bot = Parked(22, new Vector3(20, 0.5f, 50));
        // The pad is placed right on the bot, so one step is enough to trigger it.
        GameObject pad = Pad(bot.transform.position, PowerUp_Scr.PowerUps.Speed);
        EngineLoop.Step();
        Assert.Equal(25, ExtraMaxSpeed(bot));
        Assert.False(pad.activeSelf);

        EngineLoop.Run(5);
        Assert.Equal(0, ExtraMaxSpeed(bot));
        Assert.True(pad.activeSelf);
        // When the pad returns, its type is drawn again and is either Speed or Jump.
        Assert.Contains(Field<PowerUp_Scr.PowerUps>(pad.GetComponent<PowerUp_Scr>(), "_powerUpsEnum"),
            new[] { PowerUp_Scr.PowerUps.Speed, PowerUp_Scr.PowerUps.Jump });
    }

    [Fact]
    public void JumpPad_Jumps_AndAStillTankOnlyHidesThePad()
    {
        StartedRace();
        Tank_Scr bot = Parked(22, new Vector3(20, 0.5f, 50));
        Pad(bot.transform.position, PowerUp_Scr.PowerUps.Jump);
        // A short run of 0.04 s is already enough for the jump to show.
        EngineLoop.Run(0.04f);
        Assert.True(bot.GetRigidbody().velocity.y > 0.5f);

        Tank_Scr still = Parked(33, new Vector3(-20, 0.5f, 50));
        still.SetMove(false);
        // A Speed pad under a still tank is hidden, but the tank gets no bonus.
        GameObject pad = Pad(still.transform.position, PowerUp_Scr.PowerUps.Speed);
        EngineLoop.Step();
        Assert.Equal(0, ExtraMaxSpeed(still));
        Assert.False(pad.activeSelf);
    }

    [Fact]
    public void Healer_Heals20_PlaysItsSound_HidesAndComesBack()
    {
        RaceScene scene = StartedRace();
        Tank_Scr player = Tank(11);
        player.Damage(50);
        player.transform.position = scene.Healer.transform.position;
        EngineLoop.Step();

        // A tank at 50 health is healed by 20, to 70.
        Assert.Equal(70, Field<float>(player, "_health"));
        AudioSource sound = player.GetComponent<AudioSource>();
        // The tank's own AudioSource plays the healer's clip.
        Assert.Same(scene.Healer.GetComponent<AudioSource>().clip, sound.clip);
        Assert.True(sound.isPlaying);
        Assert.False(scene.Healer.gameObject.activeSelf);
        EngineLoop.Run(5.1f);
        Assert.True(scene.Healer.gameObject.activeSelf);
    }

    [Fact]
    public void Healer_GivesAStillTankNoHealth()
    {
        RaceScene scene = StartedRace();
        Tank_Scr still = Parked(22, scene.Healer.transform.position);
        still.Damage(50);
        still.SetMove(false);
        EngineLoop.Step();
        // The still tank keeps its 50 health, yet the healer is hidden anyway.
        Assert.Equal(50, Field<float>(still, "_health"));
        Assert.False(scene.Healer.gameObject.activeSelf);
    }
}
