/*
 * Runs the game scene through text commands, then checks the text the screen shows, the lines
 * written to the console and the saved PlayerPrefs values. The constructor sends console output
 * into log, calls Game.Open, clears PlayerPrefs and calls Game.Run(1), in that order, so each test
 * starts from the same state. Do passes each command to Game.Command in turn. Reload loads scene 0
 * and waits, so values a test sets beforehand are read at start-up. Screen, Car and Level read the
 * current state after each step.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the start's own scene with typed commands and reads what the player sees.
public class GameTests
{
    /// <summary>
    /// Collects everything written to the console, so tests can look for achievement, purchase and
    /// store messages.
    /// </summary>
    readonly StringWriter log = new StringWriter();

    public GameTests()
    {
        // Redirected before the game opens, so start-up output also ends up in log.
        Console.SetOut(log);
        Game.Open();
        // Clears saved values from the previous test. Tests then set their own values before
        // calling Reload.
        PlayerPrefs.DeleteAll();
        Game.Run(1);
    }

    /// <summary>
    /// Commands run strictly in the order given, and a later command sees the effects of the
    /// earlier ones.
    /// </summary>
    static void Do(params string[] commands) => Array.ForEach(commands, Game.Command);
    /// <summary>
    /// The 0.4 wait is longer than the 0.3 after which the loading test already finds the new
    /// scene.
    /// </summary>
    static void Reload() => Do("LoadScene 0", "wait 0.4");
    static LevelManager Level => LevelManager.Instance;
    static string Car => RCC_SceneManager.Instance.activePlayerVehicle.name;
    static string Screen => Game.Screen();

    [Fact]
    public void StartUpRestoresTheSavedGame()
    {
        // These saves must be set before Reload so that start-up reads them. 60 KM unlocks TenKM
        // and FiftyKM but not TwoFiftyKM.
        PlayerPrefs.SetInt("PlayerCoins", 700);
        PlayerPrefs.SetFloat("TotalKM", 60f);
        PlayerPrefs.SetInt("Owned Car2", 1);
        PlayerPrefs.SetInt("SelectedCarIndex", 1);
        // Set on the current instance, yet the assertion expects 3 after the reload.
        Level.totalPursuits = 3;
        Reload();

        Assert.Contains("moneyText \"700\", totalKMText \"60.00\", totalPursuitsText \"3\"", Screen);
        Assert.Equal("Car2", Car);
        AudioSource soundtrack = Level.GetComponentInChildren<AudioSource>();
        Assert.True(soundtrack.isPlaying && soundtrack.loop && soundtrack.ignoreListenerPause);
        Assert.Contains("Achievement TenKM unlocked\nAchievement FiftyKM unlocked\n", log.ToString());
        Assert.DoesNotContain("TwoFiftyKM", log.ToString());
        // Every traffic car's player sensor is expected on layer 2.
        Assert.All(Object.FindObjectsOfType<TSTrafficAI>(), car => Assert.Equal(2, car.playerSensor.gameObject.layer));
    }

    [Fact]
    public void BrowsingWrapsAndShowsTheButtonsOfTheCar()
    {
        // PreviousCar from Car1 wraps round to Car3, the last car.
        Do("OpenCanvas selectCarCanvas", "PreviousCar");
        Assert.Equal("Car3", Car);
        Assert.Single(Object.FindObjectsOfType<PlayerManager>());
        // Car3 is unowned, so it offers the buy buttons: 50000 coins or 100 KM.
        Assert.Contains("selectCarCanvas: buyCarCoins \"BUY FOR 50000\", buyCarKM \"BUY FOR  100KM\"\n", Screen);

        Do("NextCar");
        Assert.Equal("Car1", Car);
        // Car1 is owned, so it shows select and customize instead.
        Assert.Contains("selectCarCanvas: selectCar \"selectCar\", customizeCar \"customizeCar\"\n", Screen);
    }

    [Fact]
    public void TheSelectedCarIsShownAtTheNextStart()
    {
        PlayerPrefs.SetInt("Owned Car3", 1);
        Reload();
        // Car3 is owned before the reload, so SelectCar can keep it for the next start.
        Do("OpenCanvas selectCarCanvas", "PreviousCar", "SelectCar");
        Reload();
        Assert.Equal("Car3", Car);
    }

    [Fact]
    public void BuyingACarWithCoinsOrKMKeepsItOwned()
    {
        PlayerPrefs.SetInt("PlayerCoins", 6000);
        PlayerPrefs.SetFloat("TotalKM", 150f);
        Reload();
        // Car2 costs 5000 coins (6000 to 1000) and Car3 costs 100 KM (150 to 50), as the next
        // assertion shows.
        Do("OpenCanvas selectCarCanvas", "NextCar", "BuyCar true", "NextCar", "BuyCar false");
        Assert.Contains("moneyText \"1000\", totalKMText \"50.00\"", Screen);
        Assert.Contains("selectCarCanvas: selectCar", Screen);

        // Ownership has to survive the reload: Car2 still shows selectCar.
        Reload();
        Do("OpenCanvas selectCarCanvas", "NextCar");
        Assert.Contains("selectCarCanvas: selectCar", Screen);
    }

    [Fact]
    public void TooFewCoinsOrKMLeaveTheCarLocked()
    {
        PlayerPrefs.SetInt("PlayerCoins", 1000);
        PlayerPrefs.SetFloat("TotalKM", 4f);
        Reload();
        Do("OpenCanvas selectCarCanvas", "NextCar", "BuyCar true");
        // With 1000 coins against Car2's 5000, the billboard asks for 4000 more.
        Assert.Contains("billboardCanvas: billboardTitle \"Vehicle Locked\", billboardText \"You need to earn 4000 money", Screen);
        Do("BuyCar false");
        // With 4 KM against Car2's 10 KM, it asks for 6 more. Neither failed purchase changes the
        // totals.
        Assert.Contains("You need to drive 6 KM more", Screen);
        Assert.Contains("moneyText \"1000\", totalKMText \"4.00\"", Screen);
    }

    [Fact]
    public void EachModeShowsItsMessageAndItsCars()
    {
        Do("SelectMode 1");
        Assert.Contains("How long you will survive?", Screen);
        Assert.NotNull(GameObject.Find("SurvivorCop2"));
        Do("SelectMode 3");
        Assert.Contains("Get rid of that cop on your tail", Screen);
        Assert.NotNull(GameObject.Find("GatewayCop"));
        Do("SelectMode 4");
        Assert.Contains("Bust him!", Screen);
        Assert.NotNull(GameObject.Find("Rival"));
        Do("SelectMode 0");
        Assert.Contains("Enjoy your free ride!", Screen);
    }

    [Fact]
    public void ATrailblazerLevelShowsOnlyItsConesAndCountsThem()
    {
        // Level 1 hides the cones of level 0 and counts 10 cones.
        Do("SelectMode 2", "SelectTrailblazerLevel 1", "StartGame", "wait 4");
        Assert.Null(GameObject.Find("trailblazerLevel0"));
        Assert.Contains("counterText \"0/10\"", Screen);
    }

    [Fact]
    public void StartingAGameGivesControlAfterTheCountDown()
    {
        Do("SelectMode 1", "StartGame");
        // During the countdown the timer is empty and the player has no control.
        Assert.StartsWith("gameplayCanvas: timerText \"\", damageSlider 0, felonySlider 0\ncountDownAndFadeCanvas: \n", Screen);
        Assert.False(Object.FindObjectOfType<CameraCarSelection>().enabled);
        Assert.False(RCC_SceneManager.Instance.activePlayerVehicle.canControl);

        // Four seconds covers the countdown, and every later test waits the same amount before
        // playing.
        Do("wait 4");
        Assert.True(RCC_SceneManager.Instance.activePlayerVehicle.canControl);
        Assert.Contains("felonySlider 1", Screen);
    }

    [Fact]
    public void TheGameplayScreenFollowsTheGame()
    {
        Do("SelectMode 3", "StartGame", "wait 4");
        Assert.True(GameObject.Find("GatewayCop").GetComponent<RCC_CarControllerV3>().canControl);
        // Timer 01:10 is 65 + 5 seconds. The hit of 40 shows as damage 0.4.
        Do("wait 65", "hit TrafficCar1 40", "drive 36", "wait 5");
        Assert.Contains("gameplayCanvas: timerText \"01:10\", damageSlider 0.4, felonySlider 0\n", Screen);
        Assert.Contains("policeLightsGradientFadeCanvas", Screen);
        Assert.Equal(0.05f, Level.currentKM, 3);
    }

    [Fact]
    public void EscapingTheGatewayCopPaysAndCountsThePursuit()
    {
        // Driving away stops the police lights. The reward and pursuit count appear only after 5
        // more seconds.
        Do("SelectMode 3", "StartGame", "wait 4", "drive 120", "wait 3");
        Assert.DoesNotContain("policeLightsGradientFadeCanvas", Screen);
        Do("wait 5");
        Assert.Contains("moneyText \"5000\"", Screen);
        Assert.Contains("totalPursuitsText \"1\"", Screen);
    }

    [Fact]
    public void BustingTheRivalPays()
    {
        Do("SelectMode 4", "StartGame", "wait 4");
        Assert.True(GameObject.Find("Rival").GetComponent<RCC_CarControllerV3>().canControl);
        // A hit of 60 shows as 0.6. The second hit of 40 brings the total to 100 and busts the
        // rival.
        Do("hit Rival 60");
        Assert.Contains("damageRivalSlider 0.6", Screen);
        Do("hit Rival 40");
        Assert.Contains("infoText \"Busted!\"", Screen);
        Do("wait 5");
        Assert.Contains("moneyText \"5000\"", Screen);
    }

    /// <summary>
    /// Mode 4 runs out within 95 seconds and mode 2 within 25, both with no reward.
    /// </summary>
    [Theory]
    [InlineData(4, 95)]
    [InlineData(2, 25)]
    public void RunningOutOfTimeLosesTheGame(int mode, int seconds)
    {
        Do("SelectMode " + mode, "StartGame", "wait " + seconds);
        Assert.Contains("infoText \"Out of time!\"", Screen);
        Do("wait 5");
        Assert.Contains("moneyText \"0\"", Screen);
    }

    /// <summary>
    /// Surviving 130 seconds pays 5000. Surviving 301 seconds pays 12500 and also unlocks Survivor.
    /// </summary>
    [Theory]
    [InlineData(130, "5000", false)]
    [InlineData(301, "12500", true)]
    public void AWreckEndsTheSurvivalWithItsReward(int seconds, string coins, bool survivor)
    {
        Do("SelectMode 1", "StartGame", "wait 4", "wait " + seconds, "hit SurvivorCop1 60");
        Assert.Contains("gameplayCanvas", Screen);
        // The first hit of 60 leaves the game running. The second hit completes the wreck.
        Do("hit SurvivorCop1 40", "wait 5");
        Assert.Contains("moneyText \"" + coins + "\"", Screen);
        Assert.Equal(survivor, log.ToString().Contains("Achievement Survivor unlocked"));
    }

    [Theory]
    [InlineData(0, 5, "2500", false)]
    [InlineData(2, 40, "7500", true)]
    public void HittingEveryConePaysByLevel(int level, int cones, string coins, bool trailblazer)
    {
        Do("SelectMode 2", "SelectTrailblazerLevel " + level, "StartGame", "wait 4");
        for (int cone = 1; cone <= cones; cone++)
            Do("hit Cone" + cone + " 10");
        Do("wait 5");
        Assert.Contains("moneyText \"" + coins + "\"", Screen);
        Assert.Equal(trailblazer, log.ToString().Contains("Achievement Trailblazer unlocked"));
    }

    [Fact]
    public void TheTrafficSliderSetsTheTrafficCars()
    {
        // The slider both adds cars (8) and removes them (2).
        Do("PauseGame", "traffic 8");
        Assert.Equal(8, Object.FindObjectsOfType<TSTrafficAI>().Length);
        Do("traffic 2");
        Assert.Equal(2, Object.FindObjectsOfType<TSTrafficAI>().Length);
    }

    [Fact]
    public void TheKMDrivenAreSavedWhenTheSceneEnds()
    {
        // After the drive, the 10-second wait ends the run, so the KM are saved before the reload.
        Do("SelectMode 0", "StartGame", "wait 4", "drive 360", "wait 10");
        Reload();
        Assert.Contains("totalKMText \"1.0", Screen);
    }

    [Fact]
    public void RateUsOpensTheStorePage()
    {
        Do("RateUs");
        Assert.Contains("Opened https://apps.example/rate", log.ToString());
    }

    [Fact]
    public void LoadingShowsTheLoadingScreenAndFindsTheNewScene()
    {
        LevelManager old = Level;
        // At 0.1 seconds the loading screen shows 0.45.
        Do("LoadScene 0", "wait 0.1");
        Assert.Contains("loadingScreenCanvas: loadingSlider 0.45", Screen);
        Do("wait 0.2");
        // Unity's overloaded == makes the destroyed old manager compare equal to null, while the
        // new one is found.
        Assert.True(old == null && Level);
        Assert.StartsWith("mainMenuCanvas: \ntopBarCanvas", Screen);
    }

    [Fact]
    public void PausingStopsTimeAndSound()
    {
        // Five paused seconds leave the timer at 00:00. After unpausing, 2 seconds give 00:02.
        Do("SelectMode 0", "StartGame", "wait 4", "PauseGame", "wait 5");
        Assert.Contains("optionsCanvas: trafficSlider 5", Screen);
        Assert.True(AudioListener.pause);
        Assert.Contains("timerText \"00:00\"", Screen);
        Do("UnPauseGame", "wait 2");
        Assert.DoesNotContain("optionsCanvas", Screen);
        Assert.Contains("timerText \"00:02\"", Screen);
    }

    [Fact]
    public void QuitGameEndsTheGame()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        // Unsubscribed right after the command so the handler doesn't stay attached to the static
        // event for later tests.
        Application.quitting += onQuit;
        Do("QuitGame");
        Application.quitting -= onQuit;
        Assert.True(quit);
    }

    [Fact]
    public void OpenCanvasShowsOneMenuScreenAndMovesThePivot()
    {
        Do("OpenCanvas storeCanvas");
        Assert.StartsWith("storeCanvas: \ntopBarCanvas: ", Screen);
        // The store moves the pivot to x 1, and the car selection moves it back to 0.
        Assert.Equal(1f, GameObject.Find("pivot").transform.localPosition.x);
        Do("OpenCanvas selectCarCanvas");
        Assert.DoesNotContain("storeCanvas", Screen);
        Assert.Equal(0f, GameObject.Find("pivot").transform.localPosition.x);
    }

    [Fact]
    public void TheStoreLoadsItsFivePacks()
    {
        Assert.True(IAPManager.isInited);
        Assert.Equal(5, AndroidInAppPurchaseManager.Client.Inventory.Products.Count);
    }

    [Fact]
    public void OnlyAPaidPackAddsCoins()
    {
        // Before MarkPaid the purchase fails and no coins are added.
        Do("Purchase 2");
        Assert.Contains("Product Purchase Failed", log.ToString());
        Assert.Contains("moneyText \"0\"", Screen);

        AndroidInAppPurchaseManager.Client.MarkPaid(IAPManager.COINS_100K);
        // After MarkPaid pack 2 gives 100000 coins, saves them, removes ads and hides the banner.
        Do("Purchase 2");
        Assert.Contains("moneyText \"100000\"", Screen);
        Assert.Equal(100000, PlayerPrefs.GetInt("PlayerCoins"));
        Assert.Equal(1, PlayerPrefs.GetInt("AdsRemoved"));
        Assert.False(Object.FindObjectOfType<AndroidAdMobBanner>().IsVisible);
    }

    [Fact]
    public void AMessageClosesAfterThreeSeconds()
    {
        Do("Display Hello driver");
        Assert.Contains("infoCanvas: infoText \"Hello driver\"", Screen);
        Do("wait 3");
        Assert.DoesNotContain("infoCanvas", Screen);
        // Close hides the message at once, without waiting the three seconds.
        Do("Display Hello", "InfoDisplayer.Close");
        Assert.DoesNotContain("infoCanvas", Screen);
    }

    [Fact]
    public void TheFlareFollowsTheLight()
    {
        Light light = Object.FindObjectOfType<Light>();
        light.intensity = 3f;
        Do("wait 0.1");
        // Intensity 3 gives brightness 6, twice the intensity, and the flare takes the light's
        // color.
        Assert.Equal(6f, light.GetComponent<LensFlare>().brightness);
        Assert.Equal(light.color, light.GetComponent<LensFlare>().color);
    }
}
