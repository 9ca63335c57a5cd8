/*
 * Runs the game scene: car selection, mode setup, the in-game timer and HUD, rewards, and the
 * reload after a round. Start loads saved coins, distance and car index, spawns one hidden
 * instance of every vehicle and shows the selected one. StartGame hides the menus; after the
 * countdown StartGameDelayed gives the player control and sets gameStarted, which Update uses to
 * run the mode timer. GameOver pays out by mode and reloads the scene four seconds later, and
 * OnDestroy adds the session's distance to the saved total. Other scripts reach it through the
 * static Instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour
{    
    public static LevelManager instance;
    public PlayerManager player;
    public RivalManager rival;

    public RCC_Camera camera;

    /// <summary>
    /// The order matches SelectMode's index, from 0 FreeRoam to 4 Pursuit.
    /// </summary>
    public enum GameMode
    {
        FreeRoam,
        Survival,
        Trailblazer,
        Gateway,
        Pursuit
    }

    public GameMode gameMode;
    /// <summary>
    /// False during menus and the countdown, true from StartGameDelayed until GameOver; it gates
    /// the mode timer and the rival bust check in Update.
    /// </summary>
    internal bool gameStarted = false;

    /// <summary>
    /// Counts up in FreeRoam, Gateway and Survival, but counts remaining time down in Pursuit (from
    /// 90) and Trailblazer (from 20); Update clamps it at zero.
    /// </summary>
    public float timeSinceGameStarted = 0f;

    /// <summary>
    /// Mirrors the PlayerCoins pref; each change in this class is written back at once, and
    /// IAPManager also writes it.
    /// </summary>
    public int playerCoins;
    public int carIndex;

    public Transform spawnPoint;

    public int totalCheckout = 0;

    /// <summary>
    /// Session distance copied from the player each frame. It is added to the saved total only in
    /// OnDestroy, so totalKM does not include it until the scene unloads.
    /// </summary>
    public float currentKM;
    public float totalKM;

    public int totalPursuits;

    [Header("UI Canvases")]
    public GameObject mainMenuCanvas;
    public GameObject selectModCanvas;
    public GameObject selectCarCanvas;
    public GameObject selectTrailblazerLevelCanvas;
    public GameObject customizationCanvas;
    public GameObject storeCanvas;
    public GameObject gameplayCanvas;
    public GameObject topBarCanvas;
    public GameObject optionsCanvas;
    public GameObject dragCanvas;
    public GameObject colorPickerCanvas;
    public GameObject countDownAndFadeCanvas;
    public GameObject policeLightsGradientFadeCanvas;
    public GameObject loadingScreenCanvas;

    AsyncOperation async;

    [Header("UI Texts")]
    public Text moneyText;
    public Text totalKMText;
    public Text totalPursuitsText;
    public Text counterText;

    public Slider damageSlider;
    public Slider felonySlider;
    public Slider damageRivalSlider;

    [Header("UI Buttons")]
    public Button buyCarCoins;
    public Button buyCarKM;
    public Button selectCar;
    public Button customizeCar;

    [Header("Trailblazer Levels")]
    public GameObject[] trailblazerLevels;
    int selectedTrailblazerLevel;

    public int totalTrailblazerDestroyed;
    public int totalTrailblazers;

    [Header("Soundtracks")]
    public AudioClip[] sountracks;
    AudioSource soundtrackAudioSource;

    public GameObject pursuitCar;
    public GameObject gatewayCar;
    public GameObject[] survivorCars;    

    /// <summary>
    /// Holds one inactive instance per VehicleData entry, in the same order, so carIndex indexes
    /// both.
    /// </summary>
    internal List<RCC_CarControllerV3> playerCars = new List<RCC_CarControllerV3>();
    public float countDownTime = 4f;
    internal List<CopCarSwitcher> copCars = new List<CopCarSwitcher>();

    public static LevelManager Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<LevelManager>();

            return instance;
        }
    }

    void Start()
    {
        // Time scale and audio pause are engine-wide settings that survive a scene load, so they
        // are reset here in case the scene was reloaded while paused.
        Time.timeScale = 1f;
        AudioListener.pause = false;

        camera = FindObjectOfType<RCC_Camera>();
        carIndex = PlayerPrefs.GetInt("SelectedCarIndex");
        playerCoins = PlayerPrefs.GetInt("PlayerCoins", 0);
        totalKM = PlayerPrefs.GetFloat("TotalKM");
        totalPursuits = PlayerPrefs.GetInt("TotalPursuits");

        // Picks a random soundtrack. ignoreListenerPause keeps the music playing while PauseGame
        // pauses the listener. With an empty clip array, index 0 would be out of range.
        soundtrackAudioSource = RCC_CreateAudioSource.NewAudioSource(gameObject, "Soundtrack AudioSource", 0f, 0f, 1, sountracks[Random.Range(0, sountracks.Length)], true, true, false);
        soundtrackAudioSource.ignoreListenerPause = true;

        // CreateCars must run before SpawnCar, which indexes playerCars by carIndex.
        CreateCars();
        SpawnCar();
        CheckAchivements();
        StartCoroutine("FixTrafficCars");
    }
    void CreateCars()
    {
        // Every vehicle spawns at the same spawn point and stays inactive, so switching cars only
        // toggles objects.
        for (int i = 0; i < VehicleData.Instance.vehicles.Length; i++)
        {
            RCC_CarControllerV3 veh = RCC.SpawnRCC(VehicleData.Instance.vehicles[i].vehicle, spawnPoint.transform.position, spawnPoint.transform.rotation, false, false, false);
            veh.gameObject.SetActive(false);

            playerCars.Add(veh);
        }
    }

    //If we have success on achivements - unlock them
    void CheckAchivements()
    {
        // These checks use the saved total at scene start and are independent, so a total of 260
        // requests all three unlocks on every start.
        if (totalKM >= 10)
        {            
            GPManager.Instance.UnlockAchievement(GPManager.AchievementType.TenKM);
        }
        if (totalKM >= 50)
        {
            GPManager.Instance.UnlockAchievement(GPManager.AchievementType.FiftyKM);
        }
        if (totalKM >= 250)
        {
            GPManager.Instance.UnlockAchievement(GPManager.AchievementType.TwoFiftyKM);
        }
    }

    void Update()
    {
        if (player)
        {
            currentKM = player.currentKM;

            // Lerp from 0 to 1 just clamps damage/100; damage 40 gives 0.4, and 150 gives 1.
            damageSlider.value = Mathf.Lerp(0f, 1f, player.damage / 100f);
            felonySlider.value = Mathf.Lerp(0f, 1f, player.felony / 100f);
        }

        if(rival)
        {
            damageRivalSlider.value = Mathf.Lerp(0f, 1f, rival.damage / 100f);

            // Busting the rival ends the round as a success. GameOver clears gameStarted, so this
            // fires once even though the damage stays at 100.
            if (rival.damage >= 100f)
            {
                if (gameStarted == true)
                {
                    GameOver(true);

                    InfoDisplayer.Instance.Display("Busted!");
                }
            }
        }        

        if(gameStarted == true)
        {
            switch(gameMode)
            {
                case GameMode.FreeRoam:

                    timeSinceGameStarted += Time.deltaTime;

                    break;
                case GameMode.Gateway:

                    timeSinceGameStarted += Time.deltaTime;


                    break;

                case GameMode.Pursuit:

                    // The subtraction may overshoot below zero; the clamp then sets it to 0, and
                    // on the next frame the else branch calls GameOver(false), which stops the
                    // switch by clearing gameStarted.
                    if(timeSinceGameStarted > 0f)
                        timeSinceGameStarted -= Time.deltaTime;
                    else
                    {
                        GameOver(false);

                        InfoDisplayer.Instance.Display("Out of time!");
                    }

                    break;
                case GameMode.Survival:

                    timeSinceGameStarted += Time.deltaTime;

                    break;
                case GameMode.Trailblazer:

                    if (timeSinceGameStarted > 0f)
                        timeSinceGameStarted -= Time.deltaTime;
                    else
                    {
                        GameOver(false);

                        InfoDisplayer.Instance.Display("Out of time!");
                    }

                    counterText.text = totalTrailblazerDestroyed.ToString() + "/" + totalTrailblazers.ToString();

                    break;
            }

            // Keeps countdowns from showing negative time; e.g. 0.01 minus a 0.02 frame becomes 0.
            timeSinceGameStarted = Mathf.Clamp(timeSinceGameStarted, 0f, Mathf.Infinity);
            CountDownTimer.Instance.DisplayTimer(timeSinceGameStarted);
        }

        moneyText.text = playerCoins.ToString();
        totalKMText.text = totalKM.ToString("F2");
        totalPursuitsText.text = totalPursuits.ToString();

        // The police-lights overlay is shown while any entry in copCars is pursuing.
        bool anyCopChasing = false;
        for (int i = 0; i < copCars.Count; i++)
        {
            if (copCars[i].inPursue)
            {
                anyCopChasing = true;
                break;
            }
        }

        policeLightsGradientFadeCanvas.SetActive(anyCopChasing);

        // Drives the loading bar only while a LoadScene operation is still running.
        if ((async != null) && (!async.isDone))
            loadingScreenCanvas.GetComponentInChildren<Slider>().value = async.progress;
    }
    
    public void NextCar()
    {
        // Wraps around from the last car back to index 0.
        if(carIndex < VehicleData.Instance.vehicles.Length - 1)
            carIndex++;
        else
            carIndex = 0;

        SpawnCar();
    }

    public void PreviousCar()
    {
        // Wraps around from index 0 to the last car.
        if(carIndex > 0)
            carIndex--;
        else
            carIndex = VehicleData.Instance.vehicles.Length - 1;

        SpawnCar();
    }

    /// <summary>
    /// Hides every non-AI car and shows the one at carIndex as the active vehicle. If VehicleData
    /// marks it locked, the buy buttons appear with its price and distance; otherwise the select
    /// and customize buttons do.
    /// </summary>
    public void SpawnCar()
    {
        foreach (RCC_CarControllerV3 veh in playerCars)
        {
            if (!veh.AIController)
                veh.gameObject.SetActive(false);
        }

        RCC_CarControllerV3 currentCar = playerCars[carIndex];
        currentCar.gameObject.SetActive(true);
        player = currentCar.GetComponent<PlayerManager>();

        RCC_SceneManager.Instance.activePlayerVehicle = currentCar;

        if(!VehicleData.Instance.vehicles[carIndex].unlocked)
        {
            buyCarCoins.gameObject.SetActive(true);
            buyCarKM.gameObject.SetActive(true);

            buyCarCoins.GetComponentInChildren<Text>().text = "BUY FOR\n" + VehicleData.Instance.vehicles[carIndex].price.ToString();
            buyCarKM.GetComponentInChildren<Text>().text = "BUY FOR\n " + VehicleData.Instance.vehicles[carIndex].KMToUnlock.ToString() + "KM";

            selectCar.gameObject.SetActive(false);
            customizeCar.gameObject.SetActive(false);
        }
        else
        {
            buyCarCoins.gameObject.SetActive(false);
            buyCarKM.gameObject.SetActive(false);

            selectCar.gameObject.SetActive(true);
            customizeCar.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Only this saves the choice; NextCar and PreviousCar change carIndex without saving it.
    /// </summary>
    public void SelectCar()
    {
        PlayerPrefs.SetInt("SelectedCarIndex", carIndex);
    }

    /// <summary>
    /// Coins or distance are spent only when there are enough; otherwise a billboard shows the
    /// shortfall, e.g. a 30000 price with 12000 coins reports 18000. Buying with distance lowers
    /// totalKM and saves it. Ownership is stored under "Owned " plus the prefab name.
    /// </summary>
    public void BuyCar(bool buyWithCoins)
    {
        if(buyWithCoins)
        {
            if(playerCoins < VehicleData.Instance.vehicles[carIndex].price)
            {
                BillboardDisplayer.Instance.Display("Vehicle Locked", "You need to earn " + (VehicleData.Instance.vehicles[carIndex].price - playerCoins).ToString() + " money for unlocking this vehicle");
            }
            else
            {
                playerCoins -= VehicleData.Instance.vehicles[carIndex].price;
                PlayerPrefs.SetInt("PlayerCoins", playerCoins);
                PlayerPrefs.SetInt("Owned " + VehicleData.Instance.vehicles[carIndex].vehicle.name, 1);
                VehicleData.Instance.vehicles[carIndex].unlocked = true;

                buyCarCoins.gameObject.SetActive(false);
                buyCarKM.gameObject.SetActive(false);

                selectCar.gameObject.SetActive(true);
                customizeCar.gameObject.SetActive(true);
            }
        }
        else
        {
            if(totalKM < VehicleData.Instance.vehicles[carIndex].KMToUnlock)
            {
                BillboardDisplayer.Instance.Display("Vehicle Locked", "You need to drive " + (VehicleData.Instance.vehicles[carIndex].KMToUnlock - totalKM).ToString("F0") + " KM more for unlocking this vehicle");
            }
            else
            {
                totalKM -= VehicleData.Instance.vehicles[carIndex].KMToUnlock;
                PlayerPrefs.SetFloat("TotalKM", totalKM);
                PlayerPrefs.SetInt("Owned " + VehicleData.Instance.vehicles[carIndex].vehicle.name, 1);
                VehicleData.Instance.vehicles[carIndex].unlocked = true;

                buyCarCoins.gameObject.SetActive(false);
                buyCarKM.gameObject.SetActive(false);

                selectCar.gameObject.SetActive(true);
                customizeCar.gameObject.SetActive(true);
            }
        }
    }


    /// <summary>
    /// The index follows the GameMode order. Trailblazer and Pursuit preload timeSinceGameStarted
    /// as their time limit. Pursuit also activates the rival and sets rival, so Update begins
    /// tracking its damage.
    /// </summary>
    public void SelectMode(int modeIndex)
    {
        switch (modeIndex)
        {
            case 0:
                gameMode = GameMode.FreeRoam;
                InfoDisplayer.Instance.Display("Enjoy your free ride!");
                break;
            case 1:
                gameMode = GameMode.Survival;

                foreach (GameObject survivorCar in survivorCars)
                {
                    survivorCar.SetActive(true);
                }

                InfoDisplayer.Instance.Display("How long you will survive?");

                break;
            case 2:
                gameMode = GameMode.Trailblazer;
                timeSinceGameStarted = 20f;
                break;
            case 3:
                gameMode = GameMode.Gateway;
                gatewayCar.SetActive(true);

                InfoDisplayer.Instance.Display("Get rid of that cop on your tail as fast as you can!");

                break;
            case 4:
                gameMode = GameMode.Pursuit;

                timeSinceGameStarted = 90f;
                pursuitCar.SetActive(true);
                rival = pursuitCar.GetComponent<RivalManager>();
                damageRivalSlider.gameObject.SetActive(true);

                InfoDisplayer.Instance.Display("Bust him!");

                break;
        }
    }

    /// <summary>
    /// Activates only the chosen level, then counts its Trailblazer children as the target total
    /// for the counter. The level has to be active first, since GetComponentsInChildren skips
    /// inactive objects by default.
    /// </summary>
    public void SelectTrailblazerLevel(int levelIndex)
    {
        camera.pivot.transform.localPosition = new Vector3(-1f, 0f, 0f);

        for (int i = 0; i < trailblazerLevels.Length; i++)
        {
            trailblazerLevels[i].SetActive(false);
        }

        selectedTrailblazerLevel = levelIndex;
        trailblazerLevels[selectedTrailblazerLevel].SetActive(true);

        totalTrailblazers = trailblazerLevels[selectedTrailblazerLevel].GetComponentsInChildren<Trailblazer>().Length;
        counterText.gameObject.SetActive(true);

        InfoDisplayer.Instance.Display("Hit all traffic cones before the time runs out!");
    }

    /// <summary>
    /// Hides the menus, shows the countdown canvas and starts the delayed start; input control is
    /// granted only in StartGameDelayed, after countDownTime.
    /// </summary>
    public void StartGame()
    {
        RCC_CarControllerV3 currentCar = playerCars[carIndex];
        RCC.RegisterPlayerVehicle(currentCar, false, true);
        
        FindObjectOfType<CameraCarSelection>().enabled = false;

        mainMenuCanvas.SetActive(false);
        selectModCanvas.SetActive(false);
        selectCarCanvas.SetActive(false);
        selectTrailblazerLevelCanvas.SetActive(false);
        customizationCanvas.SetActive(false);

        gameplayCanvas.SetActive(true);
        topBarCanvas.SetActive(false);
        dragCanvas.SetActive(false);
        countDownAndFadeCanvas.SetActive(true);

        StartCoroutine("StartGameDelayed");
    }

    /// <summary>
    /// After the countdown it enables the player car and, depending on the mode, the AI opponent;
    /// Survival starts with felony at 100.
    /// </summary>
    IEnumerator StartGameDelayed()
    {
        yield return new WaitForSeconds(countDownTime);

        RCC_CarControllerV3 currentCar = playerCars[carIndex];
        RCC.SetControl(currentCar, true);
        gameStarted = true;

        if (gameMode == GameMode.Survival)
        {
            player.felony = 100f;
        }

        if (gameMode == GameMode.Pursuit)
        {
            RCC.SetControl(pursuitCar.GetComponent<RCC_CarControllerV3>(), true);
        }

        if (gameMode == GameMode.Gateway)
        {
            RCC.SetControl(gatewayCar.GetComponent<RCC_CarControllerV3>(), true);
        }
    }

    /// <summary>
    /// Stops the timer and releases the player vehicle. Rewards are paid only on success: 5000 for
    /// Gateway or Pursuit, 2500 per full minute survived (185 s gives 3 × 2500 = 7500), and 2500 ×
    /// (level index + 1) for Trailblazer. Every path reloads the scene after four seconds.
    /// </summary>
    public void GameOver(bool success)
    {
        gameStarted = false;

        RCC.DeRegisterPlayerVehicle();

        if (success == true)
        {
            switch (gameMode)
            {
                case GameMode.FreeRoam:
                    break;
                case GameMode.Gateway:
                    playerCoins += 5000;
                    PlayerPrefs.SetInt("PlayerCoins", playerCoins);
                    break;
                case GameMode.Pursuit:
                    playerCoins += 5000;
                    PlayerPrefs.SetInt("PlayerCoins", playerCoins);
                    break;
                case GameMode.Survival:

                    playerCoins += 2500 * Mathf.FloorToInt(timeSinceGameStarted / 60f);
                    PlayerPrefs.SetInt("PlayerCoins", playerCoins);

                    if(timeSinceGameStarted >= 300f)
                    {
                        GPManager.Instance.UnlockAchievement(GPManager.AchievementType.Survivor);
                    }

                    break;
                case GameMode.Trailblazer:
                    playerCoins += 2500 * (selectedTrailblazerLevel + 1);
                    PlayerPrefs.SetInt("PlayerCoins", playerCoins);

                    if (totalTrailblazerDestroyed >= 40)
                    {
                        GPManager.Instance.UnlockAchievement(GPManager.AchievementType.Trailblazer);
                    }

                    break;
            }
        }


        StartCoroutine("GameOverDelayed");
    }

    /// <summary>
    /// Reloading the active scene resets the round and destroys this object, which runs OnDestroy
    /// to save the session's distance.
    /// </summary>
    public IEnumerator GameOverDelayed ()
    {
        yield return new WaitForSeconds(4f);

        LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// Waits one fixed update before reading the spawner's TrafficCars. It then moves each car's
    /// player sensor to the Ignore Raycast layer and sets the camera pivot offset used by the
    /// menus.
    /// </summary>
    IEnumerator FixTrafficCars ()
    {
        yield return new WaitForFixedUpdate();

        TSTrafficAI[] allTrafficCars = FindObjectOfType<TSTrafficSpawner>().TrafficCars;

        foreach (TSTrafficAI trafficCar in allTrafficCars)
        {
            trafficCar.playerSensor.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        }

        camera.pivot.transform.localPosition = new Vector3(1f, 0f, 0f);
    }

    public void TrafficCarsAmout(Slider slider)
    {
        TSTrafficSpawner spawner = FindObjectOfType<TSTrafficSpawner>();

        // The cast truncates the slider value, so 12.7 becomes 12.
        spawner.amount = (int)slider.value;
    }

    void OnDestroy()
    {
        // Adds the session distance to the saved value instead of writing totalKM, so a deduction
        // BuyCar saved this session is kept, not overwritten.
        PlayerPrefs.SetFloat("TotalKM", PlayerPrefs.GetFloat("TotalKM") + currentKM);
        PlayerPrefs.SetInt("TotalPursuits", totalPursuits);
    }

    public void RateUs()
    {
        string URL = "https://apps.example/rate";

        Application.OpenURL(URL);
    }

    #region UI SCENE ANIM
    /// <summary>
    /// Keeps the operation so Update can drive the loading bar from its progress.
    /// </summary>
    public void LoadScene (int buildIndex)
    {
        loadingScreenCanvas.SetActive(true);
        async = SceneManager.LoadSceneAsync(buildIndex);
    }
    public void PauseGame()
    {
        optionsCanvas.SetActive(true);

        // A time scale of 0 stops the deltaTime-based timer in Update and delays WaitForSeconds
        // coroutines; the soundtrack keeps playing because it ignores listener pause.
        Time.timeScale = 0f;
        AudioListener.pause = true;
    }

    public void UnPauseGame()
    {
        optionsCanvas.SetActive(false);

        Time.timeScale = 1f;
        AudioListener.pause = false;
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    /// <summary>
    /// Hides the listed canvases, then shows the one requested; passing null hides them all. Menu
    /// canvases move the camera pivot to x = 1, and all others put it back at 0.
    /// </summary>
    public void OpenCanvas(GameObject activeCanvas)
    {
        mainMenuCanvas.SetActive(false);
        selectModCanvas.SetActive(false);
        selectCarCanvas.SetActive(false);
        selectTrailblazerLevelCanvas.SetActive(false);
        customizationCanvas.SetActive(false);
        gameplayCanvas.SetActive(false);
        storeCanvas.SetActive(false);
        countDownAndFadeCanvas.SetActive(false);
        colorPickerCanvas.SetActive(false);
        loadingScreenCanvas.SetActive(false);

        if (activeCanvas)
            activeCanvas.SetActive(true);

        if (activeCanvas == mainMenuCanvas || activeCanvas == selectModCanvas || activeCanvas == selectTrailblazerLevelCanvas || activeCanvas == storeCanvas)
        {
            camera.pivot.transform.localPosition = new Vector3(1f, 0f, 0f);
        }
        else
        {
            camera.pivot.transform.localPosition = new Vector3(0f, 0f, 0f);
        }
    }
    #endregion
}
