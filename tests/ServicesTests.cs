/*
 * Tests the service singletons: the ads service and its reward button, the analytics controller
 * and the behaviour that writes its hits, event relays, the game-services connection indicator,
 * the shop's billing connection, and the crash-report binders. The SDK layers write each action to
 * the log, so the tests count or match log lines such as "Appodeal: showing X", "GA event: ..."
 * and Java call strings instead of checking real network traffic. Ad and gold state is shared
 * through AdvertiseService.Instance and Wallet.Gold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Advertise;
using AppodealAds.Unity.Api;
using Core;
using GALMEZA.Plugins.Splunk.Android;
using GALMEZA.Plugins.Splunk.Dummy;
using GALMEZA.Services.Analytics;
using GALMEZA.Services.Analytics.Behaviors;
using GALMEZA.Services.Analytics.Extensions;
using Services.GP;
using Shop;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServicesTests : EngineTest
{
    /// <summary>The ads service after its Start: initialized with every ad type cached.</summary>
    private static AdvertiseService Ads()
    {
        AdvertiseService ads = AdvertiseService.Instance;
        // One step lets the singleton's Start run before Initialize is called by reflection.
        EngineLoop.Step();
        Call(ads, "Initialize");
        return ads;
    }

    [Fact]
    public void Ads_RewardedVideoGives100GoldOnce_AndTheOtherAdsShow()
    {
        AdvertiseService ads = Ads();
        AdvertiseService.RewardType received = AdvertiseService.RewardType.NONE;
        Action<AdvertiseService.RewardType> onReward = r => received = r;
        // The handler is removed after the reward, so it does not remain attached to the shared
        // singleton.
        ads.OnRewardRecieved += onReward;
        ads.ShowRewardedVideo(AdvertiseService.RewardType.CoinsByAD);
        EngineLoop.Run(0.1f);
        ads.onRewardedVideoClosed();
        EngineLoop.Step();
        ads.OnRewardRecieved -= onReward;
        Assert.Equal(100, Wallet.Gold);
        Assert.Equal(AdvertiseService.RewardType.CoinsByAD, received);

        // The skippable request is served with an interstitial.
        Assert.True(ads.ShowSkipableAds());
        Assert.Equal(1, Times("Appodeal: showing INTERSTITIAL"));
        ads.ShowNonSkipableAds();
        EngineLoop.Step();
        Assert.Equal(1, Times("Appodeal: showing NON_SKIPPABLE_VIDEO"));
        Assert.Equal(1, Times("Appodeal: showing REWARDED_VIDEO"));
        // The rewarded video was shown only once, and the gold is still 100, so no second reward
        // was granted.
        Assert.Equal(100, Wallet.Gold);
    }

    [Fact]
    public void Ads_GrantNothingUnloaded_WaitToShowSkippable_AndShowAfterLongPauses()
    {
        AdvertiseService ads = Ads();
        // Initializing again leaves nothing loaded, as the asserts that follow confirm.
        Appodeal.initialize("", 0);
        ads.ShowRewardedVideo(AdvertiseService.RewardType.CoinsByAD);
        EngineLoop.Step();
        Assert.Equal(0, Wallet.Gold);
        Assert.True(Logged("reward CoinsByAD not loaded"));

        // When no skippable ad is loaded, the call returns false but keeps waiting. The skippable
        // video is shown on the first step after it is cached, not during the cache call.
        Assert.False(ads.ShowSkipableAds());
        EngineLoop.Step();
        Appodeal.cache(Appodeal.SKIPPABLE_VIDEO);
        Assert.False(Logged("Appodeal: showing"));
        EngineLoop.Step();
        Assert.Equal(1, Times("Appodeal: showing SKIPPABLE_VIDEO"));

        Appodeal.cache(Appodeal.INTERSTITIAL);
        // A simulated 10 s pause shows nothing, while a 20 s pause shows one interstitial. Moving
        // _pauseDateTime back fakes the pause length.
        foreach (int seconds in new[] { 10, 20 })
        {
            ads.gameObject.SendMessage("OnApplicationPause", true);
            RaceScene.Set(ads, "_pauseDateTime", DateTime.Now.AddSeconds(-seconds));
            ads.gameObject.SendMessage("OnApplicationPause", false);
        }
        Assert.Equal(1, Times("Appodeal: showing INTERSTITIAL"));
    }

    [Fact]
    public void Ads_AFileUnderStorageShowsAnAdAtStart()
    {
        AdvertiseService ads = Ads();
        // The storage folder is deleted whole only if this test created it; otherwise only the
        // test's own subfolder is removed.
        bool made = !Directory.Exists(AdvertiseService.STORAGE_FOLDER);
        string folder = Path.Combine(AdvertiseService.STORAGE_FOLDER, "ads-test-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, AdvertiseService.EXTRA_ADS_FILE_NAME), "");
        try
        {
            Call(ads, "OnAwake");
        }
        finally
        {
            Directory.Delete(made ? AdvertiseService.STORAGE_FOLDER : folder, true);
        }
        // The file is found even inside a subfolder of the storage folder.
        Assert.True(ads.AdsFileExist);
        Assert.True(Logged("Appodeal: showing INTERSTITIAL"));
    }

    [Fact]
    public void AdButton_IsEnabledOnlyWhileARewardedVideoIsLoaded_AndShowsIt()
    {
        Ads();
        GameObject go = RaceScene.Create("AdButton", Vector3.zero);
        Button button = go.AddComponent<Button>();
        AdButton adButton = go.AddComponent<AdButton>();
        RaceScene.Set(adButton, "_checkRewardAvailability", true);
        RaceScene.Set(adButton, "_button", button);
        Appodeal.initialize("", 0);
        EngineLoop.Step();
        Assert.False(button.interactable);

        Appodeal.cache(Appodeal.REWARDED_VIDEO);
        // The button becomes interactable within 2 s of the rewarded video being cached.
        EngineLoop.Run(2);
        Assert.True(button.interactable);
        adButton.ShowRewarded((int)AdvertiseService.RewardType.CoinsByAD);
        EngineLoop.Step();
        Assert.Equal(100, Wallet.Gold);
    }

    [Fact]
    public void Analytics_SendsEventsTimingsAndTransactionsToGoogleAnalytics()
    {
        AnalyticsController analytics = AnalyticsController.Instance;
        // The dictionary keys supply action, label and value. Missing fields default to an empty
        // action or label, value 1, nonInteraction False, and quantity 1 for items.
        analytics.LogEvent("Shop", new Dictionary<string, string> { { "action", "Buy" }, { "label", "Tank2" }, { "value", "3" } });
        analytics.LogTiming("Load", 12, new Dictionary<string, string> { { "action", "Scene" }, { "label", "Menu" } });
        analytics.LogTransaction(new Dictionary<string, string> { { "transaction_id", "T1" }, { "name", "Gold" }, { "sku", "g100" },
            { "price", "2" }, { "category", "IAP" }, { "currency", "USD" } });
        Assert.True(Logged("GA event: category=Shop action=Buy label=Tank2 value=3 nonInteraction=False"));
        Assert.True(Logged("GA timing: category=Load variable=Scene time=12 label=Menu"));
        Assert.True(Logged("GA item: transaction=T1 name=Gold sku=g100 price=2 quantity=1 category=IAP currency=USD"));

        UISendAnalytic button = RaceScene.Create("Button", Vector3.zero).AddComponent<UISendAnalytic>();
        RaceScene.Set(button, "_categoryName", "UI");
        RaceScene.Set(button, "_actionName", "Click");
        // The label is a format string filled with whole elapsed seconds. The first Send logs only
        // an event; after _trackAppTime is set, Send also logs a timing whose variable is the
        // action name.
        RaceScene.Set(button, "_labelName", "Play after {0:F0}s");
        RaceScene.Set(button, "_useLabelAsFormatedString", true);
        button.Send();
        RaceScene.Set(button, "_trackAppTime", true);
        button.Send();
        Assert.True(Logs.Exists(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^GA event: category=UI action=Click label=Play after \d+s value=1 ")));
        Assert.True(Logs.Exists(l => System.Text.RegularExpressions.Regex.IsMatch(l, @"^GA timing: category=UI variable=Click time=\d+ label=Play after \d+s$")));

        // Each raised event logs three Scene events, one for each of its three arguments, with a
        // matching label and value 1.
        EventManager.Instance.RaiseBotKillBot("3", "22", "33");
        Assert.True(Logged("category=Scene action=Bot label=BotKilledBotOnTrack 3 value=1"));
        Assert.True(Logged("category=Scene action=Bot label=BotInTankKilledBot 22 value=1"));
        Assert.True(Logged("category=Scene action=Bot label=BotKilledBotInTank 33 value=1"));
        EventManager.Instance.RaisePlayerActivatePowerUp("2", "3", "11");
        Assert.True(Logged("category=Scene action=Player label=PlayerActivatedPowerUpOnTrack 2 value=1"));
        Assert.True(Logged("category=Scene action=Player label=PlayerActivatedPowerUp 3 value=1"));
        Assert.True(Logged("category=Scene action=Player label=PlayerActivatedPowerUpInTank 11 value=1"));
        analytics.LogEvent("Menu");
        Assert.True(Logged("GA event: category=Menu action= label= value=1 "));
    }

    [Fact]
    public void GoogleAnalytics_FillsMissingParameters_AndRejectsANonNumberValue()
    {
        GoogleAnalyticBehavior behavior = new GoogleAnalyticBehavior();
        // Null or empty parameter dictionaries are accepted and produce empty strings, with a
        // price of 0. A value that is not a number throws FormatException.
        behavior.LogEvent("Bare", null);
        behavior.LogTiming("Wait", 5, new Dictionary<string, string>());
        behavior.LogTransaction(null);
        Assert.True(Logged("GA event: category=Bare action= label= value=1 "));
        Assert.True(Logged("GA timing: category=Wait variable= time=5 label="));
        Assert.True(Logged("GA item: transaction= name= sku= price=0 quantity=1 category= currency="));
        Assert.Throws<FormatException>(() => behavior.LogEvent("Bad", new Dictionary<string, string> { { "value", "many" } }));
    }

    [Fact]
    public void GooglePlay_ConnectsOnStart_AndTheIndicatorShowsTheIconOnlyWhileConnected()
    {
        // The state is reset first because it is static and shared with other tests.
        GooglePlayConnection.State = GPConnectionState.STATE_DISCONNECTED;
        RaceScene.Create("GP", Vector3.zero).AddComponent<ConnectToGP>();
        GPConnectionIndicator indicator = RaceScene.Create("Indicator", Vector3.zero).AddComponent<GPConnectionIndicator>();
        indicator.icon = indicator.gameObject.AddComponent<Image>();
        EngineLoop.Step();
        Assert.Equal(GPConnectionState.STATE_CONNECTED, GooglePlayConnection.State);
        // While connected, the indicator shows the PlayerIcon sprite. One step after a disconnect
        // its sprite is cleared.
        Assert.Equal("PlayerIcon", indicator.icon.sprite.name);

        GooglePlayConnection.State = GPConnectionState.STATE_DISCONNECTED;
        EngineLoop.Step();
        Assert.Null(indicator.icon.sprite);
    }

    [Fact]
    public void Shop_ConnectsToBillingOnAwake()
    {
        // Reaching Instance is enough for the controller to connect to billing.
        Assert.True(ShopController.Instance.IsConnected);
    }

    [Fact]
    public void CrashReports_DummyLogsItsStart_AndAndroidCallsMintThroughJava()
    {
        new DummySplunkBehavior().InitAndStartSession("KEY", true);
        Assert.True(Logged("Dummy start session."));

        SplunkBinderAndroid android = new SplunkBinderAndroid();
        // The asserts expect a flush call among these. Two-argument LogException wraps the reason
        // as the cause of the Java exception; one argument wraps only the message. StopSession
        // maps to closeSession.
        android.InitAndStartSession("KEY", false);
        android.LogException("boom", "because");
        android.SetUserID("player1");
        android.LogException("trace");
        android.StartSession();
        android.StopSession();
        Assert.True(Logged("com.splunk.mint.Mint.initAndStartSession(com.unity3d.player.UnityPlayer.currentActivity.getApplicationContext(), \"KEY\")"));
        Assert.True(Logged("com.splunk.mint.Mint.flush()"));
        Assert.True(Logged("com.splunk.mint.Mint.logException(new java.lang.Exception(\"boom\", new java.lang.Throwable(\"because\")))"));
        Assert.True(Logged("com.splunk.mint.Mint.setUserIdentifier(\"player1\")"));
        Assert.True(Logged("com.splunk.mint.Mint.logException(new java.lang.Exception(\"trace\"))"));
        Assert.True(Logged("com.splunk.mint.Mint.startSession(com.unity3d.player.UnityPlayer.currentActivity.getApplicationContext())"));
        Assert.True(Logged("com.splunk.mint.Mint.closeSession(com.unity3d.player.UnityPlayer.currentActivity.getApplicationContext())"));
    }
}
