/*
 * Drives offline races through EngineLoop. The tests check that tanks start on their start dots,
 * the countdown and race clock, driving physics, shooting, bot behaviour, checkpoint order and
 * wins, and damage with respawn. Tanks 11 to 44 are placed on StartDot_1 to StartDot_4; 11 belongs
 * to the player and the rest are bots. The tests move tanks by setting their transforms and then
 * step the loop, so triggers fire exactly where a test places them.
 */
using System.Linq;
using Core.Race;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

public class RaceTests : EngineTest
{
    [Fact]
    public void OfflineRace_PlacesTheTanks_CountsDown_AndEndsWithTheFinalTime()
    {
        RaceScene scene = Race();
        scene.Socket.StartGameOffline();
        // Ids 11, 22, 33 and 44 divided by 11 give start dots 1 to 4. Only tank 11 has its Bot_Scr
        // disabled.
        for (byte id = 11; id <= 44; id += 11)
        {
            Assert.Equal(GameObject.Find("StartDot_" + id / 11).transform.position, Tank(id).transform.position);
            Assert.Equal(id != 11, Tank(id).GetComponent<Bot_Scr>().enabled);
        }
        Assert.False(scene.Statistic.activeSelf);

        // The clock stays empty through a countdown that lasts between 4.9 and 6.1 seconds, then
        // reads 1 or 1 with a single decimal.
        EngineLoop.Run(4.9f);
        Assert.Equal("", scene.TimeRace.text);
        EngineLoop.Run(1.2f);
        Assert.Matches(@"^1(\.\d)?$", scene.TimeRace.text);
        Assert.Equal("1 / 3", scene.Round.text);
        Assert.Matches("^[1-4]/4$", scene.Progress.text);

        // Runs up to 3000 steps, stopping once the final time appears. The race ends on round 3 of
        // 3, and the final text holds the place and then the time.
        for (int i = 0; i < 3000 && scene.FinalTime.text == ""; i++)
            EngineLoop.Step();
        Assert.True(scene.Statistic.activeSelf);
        Assert.Equal("3 / 3", scene.Round.text);
        Assert.Matches(@"^[1-4]/4\n\d+(\.\d)?$", scene.FinalTime.text);
    }

    [Fact]
    public void Driving_PushesTheTankForward_ScrollsTheTracks_AndSwingsTheBody()
    {
        StartedRace();
        Tank_Scr player = Tank(11);
        Material track = player.transform.FindChild("Track_R").GetComponent<MeshRenderer>().materials[0];
        float z = player.transform.position.z;

        EngineLoop.Run(1);

        // From a standing start the tank covers more than 5 units in one second.
        Assert.True(player.transform.position.z > z + 5);
        Assert.True(track.GetTextureOffset("_MainTex").y > 0.5f);
        // While the tank accelerates, the body swings back, to a negative local z.
        Assert.True(player.transform.FindChild("Body").localPosition.z < 0);
    }

    [Fact]
    public void Driving_KeepsToTheSpeedCaps_TakesTheBonus_AndHasNoForceWhileFlying()
    {
        StartedRace();
        Tank_Scr player = Tank(11);
        EngineLoop.Run(4);
        // Tank class 0: 16 forward, 2 turning.
        Assert.InRange(player.GetRigidbody().velocity.magnitude, 14, 16.5f);
        // The bonus of 25 raises the forward cap, so speed passes 18.
        player.AddMove(25, 0);
        EngineLoop.Run(3);
        Assert.True(player.GetRigidbody().velocity.magnitude > 18);
        CrossPlatformInputManager.SetAxis("Horizontal", 1);
        EngineLoop.Run(2);
        CrossPlatformInputManager.SetAxis("Horizontal", 0);
        // Full right input for 2 s settles the yaw rate near the turning cap of 2.
        Assert.InRange(player.GetRigidbody().angularVelocity.y, 1.5f, 2.1f);

        // With the tank lifted 10 units and stopped, its velocity stays at 0 to three decimals for
        // a second, so no drive force acts while it is airborne.
        player.transform.position += Vector3.up * 10;
        player.GetRigidbody().velocity = Vector3.zero;
        EngineLoop.Run(1);
        Assert.Equal(0, player.GetRigidbody().velocity.magnitude, 3);
    }

    [Fact]
    public void Shooting_FiresABullet_WithRecoil_ThatHitsAndDamagesTheTankAhead()
    {
        StartedRace();
        Tank_Scr player = Tank(11);
        player.SetMove(false);
        player.GetRigidbody().velocity = Vector3.zero;
        // The target sits 8 units straight ahead, and the two other bots are parked far down the
        // track.
        Tank_Scr target = Parked(22, player.transform.position + new Vector3(0, 0, 8));
        Parked(33, new Vector3(-15, 0.5f, 300));
        Parked(44, new Vector3(15, 0.5f, 300));
        Transform cannon = player.transform.FindChild("Body").FindChild("Tower").FindChild("Cannon");

        CrossPlatformInputManager.SetButtonDown("Fire");
        EngineLoop.Step();
        Assert.Equal(1, Count("Bullet"));
        // Firing kicks the cannon back from its rest position, about 0.5.
        Assert.True(cannon.localPosition.z < 0.45f);

        EngineLoop.Run(0.5f);
        Assert.Equal(0, Count("Bullet"));
        Assert.Equal(1, Count("Explosion"));
        // One hit takes 25 health off (100 to 75), and within 0.5 s the cannon is back at rest.
        Assert.Equal(75, Field<float>(target, "_health"));
        Assert.InRange(cannon.localPosition.z, 0.49f, 0.51f);
    }

    [Fact]
    public void Shooting_AimsWithinBorders_FiresOncePerRate_AndSparesShieldsAndBalls()
    {
        StartedRace();
        Tank_Scr player = Tank(11);
        Tank_Scr target = Parked(22, new Vector3(-30, 0.5f, 300));
        Parked(33, new Vector3(-15, 0.5f, 300));
        Parked(44, new Vector3(15, 0.5f, 300));
        Transform tower = player.transform.FindChild("Body").FindChild("Tower");
        Transform aim = player.transform.FindChild("Target");
        // An aim point to the tank's left turns the tower to a local yaw of 270.
        aim.localPosition = new Vector3(-10, 0, -1);
        EngineLoop.Run(1);
        Assert.Equal(270, tower.localEulerAngles.y, 1);
        aim.localPosition = new Vector3(0, 0, 10);
        player.SetMove(false);
        player.GetRigidbody().velocity = Vector3.zero;
        EngineLoop.Run(1);

        target.transform.position = player.transform.position + new Vector3(0, 0, 12);
        target.transform.FindChild("Shield").gameObject.SetActive(true);
        // Two presses on consecutive steps produce only one bullet, because of the fire rate.
        CrossPlatformInputManager.SetButtonDown("Fire");
        EngineLoop.Step();
        CrossPlatformInputManager.SetButtonDown("Fire");
        EngineLoop.Step();
        Assert.Equal(1, Count("Bullet"));
        EngineLoop.Run(0.5f);
        Assert.Equal(1, Count("Explosion"));
        // The bullet explodes on the shield and deals no damage.
        Assert.Equal(100, Field<float>(target, "_health"));

        EngineLoop.Run(1);
        target.transform.FindChild("Shield").gameObject.SetActive(false);
        // After a 1 s wait, so the gun can fire again, the active Ball protects the tank in the
        // same way.
        target.transform.FindChild("Ball").gameObject.SetActive(true);
        target.transform.position = player.transform.position + new Vector3(0, 0, 12);
        CrossPlatformInputManager.SetButtonDown("Fire");
        EngineLoop.Run(0.5f);
        Assert.Equal(1, Count("Explosion"));
        Assert.Equal(100, Field<float>(target, "_health"));
    }

    [Fact]
    public void Camera_LooksAtThePlayer_AndMovesToTheOffsetPoint()
    {
        RaceScene scene = Race();
        scene.Socket.StartGameOffline();
        EngineLoop.Run(2);
        Transform tank = Tank(11).transform;
        Vector3 toTank = (tank.position - scene.Camera.position).normalized;
        Assert.True(Vector3.Dot(scene.Camera.forward, toTank) > 0.99f);
        // The camera looks at the tank from a point at (0, 4, -8) in the tank's own frame,
        // converted by TransformVector.
        Assert.True(Vector3.Distance(scene.Camera.position, tank.position + tank.TransformVector(new Vector3(0, 4, -8))) < 0.1f);
    }

    [Fact]
    public void Bot_DrivesAndSteersTowardItsCheckpoint()
    {
        StartedRace();
        Transform bot = Tank(44).transform;
        bot.position = new Vector3(15, 0.5f, 0);
        EngineLoop.Run(2);
        Assert.True(bot.position.z > 10);
        // Starting at x = 15, the bot moves forward and turns to a yaw between 300 and 355, toward
        // negative x.
        Assert.InRange(bot.eulerAngles.y, 300, 355);
    }

    [Fact]
    public void Bot_AvoidsObstacles_RespawnsWhenStuck_UsesPowerUps_AndShootsTanksAhead()
    {
        StartedRace();
        Tank_Scr bot = Tank(44);
        RaceScene.Box(RaceScene.Create("Rock", bot.transform.position + new Vector3(-2.5f, 0, 2.5f)), Vector3.one);
        EngineLoop.Step();
        // A rock ahead and to the left makes the bot steer right (move x = 1).
        Assert.Equal(1, Field<Vector2>(bot.GetComponent<Bot_Scr>(), "_moveVector").x);

        bot.transform.position = new Vector3(30, 20, 100);
        bot.GetRigidbody().velocity = Vector3.zero;
        EngineLoop.Run(6.1f);
        // A bot stuck in the air with no velocity is sent back within 6.1 s. Having passed no
        // checkpoints, it lands on its own StartDot_4.
        Assert.True(Vector3.Distance(GameObject.Find("StartDot_4").transform.position, bot.transform.position) < 0.5f);

        // Held at its start dot, so that it can't finish the race before it uses the power-up.
        bot.SetPowerUp((byte)TankMain_Scr.PowerUps.Shield);
        for (int i = 0; i < 3000 && Field<byte>(bot, "_classOfPowerUp") != 0; i++)
        {
            bot.ReturnToStart();
            EngineLoop.Step();
        }
        Assert.Equal(0, Field<byte>(bot, "_classOfPowerUp"));

        // The target is parked 10 units along the bot's heading, and the remaining bot is moved
        // out of the way.
        Tank_Scr target = Parked(33, bot.transform.position + bot.transform.forward * 10);
        Parked(22, new Vector3(-15, 0.5f, 300));
        EngineLoop.Run(0.5f);
        Assert.True(Field<float>(target, "_health") < 100);
    }

    [Fact]
    public void Checkpoints_CountInOrder_SetReturnPointAndBotTarget_AndWin()
    {
        RaceScene scene = StartedRace();
        Tank_Scr player = Tank(11);
        Tank_Scr bot = Parked(22, Vector3.zero);
        // The checkpoints are the first CHECKPOINTS children of the RaceManager, in order.
        Transform[] points = Enumerable.Range(0, RaceScene.CHECKPOINTS).Select(i => scene.RaceManager.transform.GetChild(i)).ToArray();

        bot.transform.position = points[0].position;
        EngineLoop.Step();
        Assert.Equal(1, bot.GetCheckPoints());
        // After passing point 0, the bot counts 1 and aims for point 1.
        Assert.Same(points[1], bot.GetComponent<Bot_Scr>().GetCheckPoint());

        foreach (Transform point in points)
        {
            Assert.False(player.GetWin());
            player.transform.position = point.position;
            EngineLoop.Step();
        }
        Assert.Equal(RaceScene.CHECKPOINTS, player.GetCheckPoints());
        Assert.True(player.GetWin());
        player.ReturnToStart();
        // After checkpoints have been passed, ReturnToStart puts the tank at point 7 rather than
        // at its start dot.
        Assert.Equal(points[7].position, player.transform.position);
    }

    [Fact]
    public void Win_ByABot_ThrowsNothing_AndOnlyThePlayersOwnFinishShowsTheStatistic()
    {
        RaceScene scene = StartedRace();
        Tank_Scr player = Tank(11);
        Tank_Scr bot = Parked(22, Vector3.zero);
        // The bot finishes first, then the player. The statistic is checked before each step, so a
        // bot's win never shows it; it appears only after the player's own last checkpoint.
        foreach (Tank_Scr tank in new[] { bot, player })
            for (int i = 0; i < RaceScene.CHECKPOINTS; i++)
            {
                Assert.False(scene.Statistic.activeSelf);
                tank.transform.position = scene.RaceManager.GetPoint(i).position;
                EngineLoop.Step();
            }
        EngineLoop.Run(1);
        Assert.True(bot.GetWin());
        Assert.False(Logged("Exception"));
        Assert.True(scene.Statistic.activeSelf);
        Assert.Matches(@"^[1-4]/4\n\d+(\.\d)?$", scene.FinalTime.text);
    }

    [Fact]
    public void Checkpoints_IgnoreOutOfOrderPasses_AndWrapTheIndex()
    {
        RaceScene scene = StartedRace();
        Tank_Scr bot = Parked(22, Vector3.zero);
        RaceManager manager = scene.RaceManager;

        bot.transform.position = manager.GetPoint(2).position;
        EngineLoop.Step();
        // Point 2 reached before point 0 is not counted.
        Assert.Equal(0, bot.GetCheckPoints());

        // Indexes wrap around: CHECKPOINTS maps to 0, and CHECKPOINTS + 1 maps to child 1.
        Assert.Equal(0, manager.GetNum(RaceScene.CHECKPOINTS));
        Assert.Same(manager.transform.GetChild(1), manager.GetPoint(RaceScene.CHECKPOINTS + 1));
        // After AddCheckPoint(0, 7), passing point 7 brings the count to 2, and the bot's next
        // target wraps to point 0.
        bot.AddCheckPoint(0, 7);
        bot.transform.position = manager.GetPoint(7).position;
        EngineLoop.Step();
        Assert.Equal(2, bot.GetCheckPoints());
        Assert.Same(manager.GetPoint(0), bot.GetComponent<Bot_Scr>().GetCheckPoint());
    }

    [Fact]
    public void Damage_ScalesTheHealthBar_AndDeathRespawnsWithFullHealth()
    {
        RaceScene scene = StartedRace();
        Tank_Scr player = Tank(11);
        player.Damage(60);
        // The health bar's x scale is health / 100, so 40 / 100 gives 0.4.
        Assert.Equal(0.4f, scene.HealthBar.localScale.x, 3);

        player.transform.position = new Vector3(-6, 0.5f, 100);
        player.Damage(70);
        EngineLoop.Step();
        Assert.Equal(1, Count("Explosion"));
        Assert.Equal(100, Field<float>(player, "_health"));
        Assert.Equal(1, scene.HealthBar.localScale.x);
        // A fatal hit explodes the tank and restores full health and the full bar. With no
        // checkpoints passed, the tank respawns at its start near z = 0 instead of at z = 100.
        Assert.True(Vector3.Distance(new Vector3(-6, 0.5f, 0), player.transform.position) < 0.5f);
    }

    [Fact]
    public void Health_IsCappedAt100_AndTanksMovedFromTheNetworkTakeNoDamage()
    {
        StartedRace();
        Tank_Scr bot = Tank(22);
        bot.Damage(-20);
        // Negative damage heals, but health never goes above 100.
        Assert.Equal(100, Field<float>(bot, "_health"));
        bot.SetMove(false);
        // A tank with SetMove(false), as network-driven tanks are, ignores damage.
        bot.Damage(50);
        Assert.Equal(100, Field<float>(bot, "_health"));
    }
}
