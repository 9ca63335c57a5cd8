// The start: builds the game's scene in code, runs the engine stand-in's player loop and passes the
// player's typed commands to the scripts, as Unity and the touch screen would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Game
{
    /// <summary>
    /// Seconds of game time per simulated frame. For example, "wait 1" runs 10 frames, and a car at
    /// 36 km/h moves 1 m in each frame.
    /// </summary>
    public const float FrameLength = 0.1f;
    /// <summary>
    /// Every object New made since the last Build. Screen and Press search only this list, so a
    /// listed canvas or a GameObject argument must be one of these objects.
    /// </summary>
    static List<GameObject> built = new List<GameObject>();

    static GameObject New(string name, GameObject parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent?.transform;
        // An object made inactive gets no Awake or Start until something activates it.
        go.SetActive(active);
        built.Add(go);
        return go;
    }

    static T Add<T>(string name, GameObject parent = null, bool active = true) where T : Component, new() => New(name, parent, active).AddComponent<T>();

    /// <summary>
    /// Cars are made inactive, each with a car controller holding the AI flag and a solid collider.
    /// They wake only once a script activates them, and Hit sends them collisions rather than
    /// trigger entries.
    /// </summary>
    static T Car<T>(string name, float z, bool AIController) where T : Component, new()
    {
        T car = Add<T>(name, null, false);
        car.transform.position = new Vector3(0f, 0f, z);
        car.gameObject.AddComponent<RCC_CarControllerV3>().AIController = AIController;
        car.gameObject.AddComponent<Collider>();
        return car;
    }

    // The game's scene, build index 0: the objects that the scripts look up or are bound to.
    public static void Build()
    {
        built.Clear();
        LevelManager level = Add<LevelManager>("LevelManager");
        // Every public LevelManager field whose name ends in "Canvas" gets a root object of that
        // name. Only the main menu and the top bar start shown; the rest wait for a script to
        // activate them.
        foreach (FieldInfo field in typeof(LevelManager).GetFields().Where(f => f.Name.EndsWith("Canvas")))
            field.SetValue(level, New(field.Name, null, field.Name == "mainMenuCanvas" || field.Name == "topBarCanvas"));

        level.moneyText = Add<Text>("moneyText", level.topBarCanvas);
        level.totalKMText = Add<Text>("totalKMText", level.topBarCanvas);
        level.totalPursuitsText = Add<Text>("totalPursuitsText", level.topBarCanvas);
        // This text starts hidden, as does damageRivalSlider, so Screen leaves them out until a
        // script activates them.
        level.counterText = Add<Text>("counterText", level.gameplayCanvas, false);
        level.damageSlider = Add<Slider>("damageSlider", level.gameplayCanvas);
        level.felonySlider = Add<Slider>("felonySlider", level.gameplayCanvas);
        level.damageRivalSlider = Add<Slider>("damageRivalSlider", level.gameplayCanvas, false);
        Add<Slider>("loadingSlider", level.loadingScreenCanvas);
        // The traffic slider starts at 5, the same as the traffic spawner's default amount.
        Add<Slider>("trafficSlider", level.optionsCanvas).value = 5f;
        Add<CountDownTimer>("countDownTimer", level.gameplayCanvas).timerText = Add<Text>("timerText", level.gameplayCanvas);

        // Each button gets a child Text with its own name and is stored in the LevelManager field
        // of that name.
        foreach (string name in new[] { "buyCarCoins", "buyCarKM", "selectCar", "customizeCar" })
        {
            Button button = Add<Button>(name, level.selectCarCanvas);
            Add<Text>(name, button.gameObject).text = name;
            typeof(LevelManager).GetField(name).SetValue(level, button);
        }

        level.spawnPoint = New("spawnPoint").transform;
        // These are three hidden levels of 5, 10 and 40 trigger cones. Cone names repeat across
        // levels, so while one level is shown, Find by name reaches only that level's cones.
        level.trailblazerLevels = new[] { 5, 10, 40 }.Select((cones, i) =>
        {
            GameObject trailblazerLevel = New("trailblazerLevel" + i, null, false);
            for (int cone = 1; cone <= cones; cone++)
                Add<Trailblazer>("Cone" + cone, trailblazerLevel).gameObject.AddComponent<Collider>().isTrigger = true;
            return trailblazerLevel;
        }).ToArray();
        level.sountracks = new[] { new AudioClip { name = "Soundtrack1" }, new AudioClip { name = "Soundtrack2" } };
        // The rival and the cops are placed behind the spawn point, at z = -10, -10, -20 and -30.
        level.pursuitCar = Car<RivalManager>("Rival", -10f, true).gameObject;
        level.gatewayCar = Car<CopCarSwitcher>("GatewayCop", -10f, true).gameObject;
        level.survivorCars = new[] { Car<CopCarSwitcher>("SurvivorCop1", -20f, true).gameObject, Car<CopCarSwitcher>("SurvivorCop2", -30f, true).gameObject };

        VehicleData vehicleData = Add<VehicleData>("VehicleData");
        // Three player cars cost 0, 5000 and 50000 and unlock at 0, 10 and 100 km. Only the free
        // one starts unlocked; VehicleData's Awake later adds the ones recorded as owned.
        vehicleData.vehicles = new[] { ("Car1", 0, 0f), ("Car2", 5000, 10f), ("Car3", 50000, 100f) }.Select(car => new VehicleData.Vehicle
        {
            vehicle = Car<PlayerManager>(car.Item1, 0f, false).GetComponent<RCC_CarControllerV3>(),
            price = car.Item2,
            KMToUnlock = car.Item3,
            unlocked = car.Item2 == 0
        }).ToArray();

        // The RCCCamera object is created before the right side runs, so Find returns it and the
        // pivot becomes its child.
        Add<RCC_Camera>("RCCCamera").pivot = New("pivot", GameObject.Find("RCCCamera"));
        Add<CameraCarSelection>("CameraCarSelection");
        Add<TSTrafficSpawner>("TSTrafficSpawner");
        Add<IAPManager>("IAPManager");
        Add<GPManager>("GPManager");
        Add<AndroidAdMobBanner>("AndroidAdMobBanner");

        // The info and billboard panels are hidden root objects whose names end in "Canvas", so
        // Screen lists them once a script activates them.
        InfoDisplayer info = Add<InfoDisplayer>("InfoDisplayer");
        info.content = New("infoCanvas", null, false);
        info.descriptionUI = Add<Text>("infoText", info.content);
        BillboardDisplayer billboard = Add<BillboardDisplayer>("BillboardDisplayer");
        billboard.content = New("billboardCanvas", null, false);
        billboard.titleUI = Add<Text>("billboardTitle", billboard.content);
        billboard.descriptionUI = Add<Text>("billboardText", billboard.content);

        GameObject lamp = New("Lamp");
        lamp.AddComponent<Light>().color = new Color { r = 1f, g = 0.8f, b = 0.5f };
        lamp.AddComponent<LensFlare>();
        lamp.AddComponent<LensFlareBrightness>();
    }

    // Registers the scene and loads it: its objects wake on the next frame.
    public static void Open()
    {
        SceneManager.scenes = new List<Action> { Build };
        SceneManager.LoadSceneAsync(0);
        // The load ends, and Build runs, only on the third frame, because each frame moves its
        // progress 0.45 further.
        Run(3);
    }

    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
            PlayerLoop.Frame(FrameLength);
    }

    // What the screen shows: each active canvas with its active texts and sliders.
    public static string Screen()
    {
        // Only active root objects named "...Canvas" are listed, in build order. Inactive children
        // drop out because GetComponentsInChildren returns nothing for them. Newlines in texts
        // become spaces to keep one line per canvas, and slider values show at most two decimals,
        // so 0.456 shows as 0.46 and 5 as 5.
        return string.Join("\n", built.Where(g => g.activeInHierarchy && g.transform.parent == null && g.name.EndsWith("Canvas")).Select(canvas =>
            canvas.name + ": " + string.Join(", ",
                canvas.GetComponentsInChildren<Text>().Select(t => t.name + " \"" + t.text.Replace("\n", " ") + "\"").Concat(
                canvas.GetComponentsInChildren<Slider>().Select(s => s.name + " " + s.value.ToString("0.##", CultureInfo.InvariantCulture))))));
    }

    // One typed command: a handler of a scene component with its argument, "traffic <value>",
    // "drive <km/h>", "hit <object> <m/s>" or "wait <seconds>". It runs at least one frame.
    public static void Command(string line)
    {
        // The line splits into at most two parts: the command word and the rest. For example, "hit
        // Cone3 20" gives "hit" and "Cone3 20". A blank line gives no words and only runs a frame.
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string arg = words.Length > 1 ? words[1] : null;
        int frames = 1;
        try
        {
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "wait":
                    // Seconds become frames, so "wait 2.5" runs 25 frames. A time of zero or less
                    // still runs one frame.
                    frames = Math.Max(1, (int)Math.Round(Number(arg) / FrameLength));
                    break;
                case "traffic":
                    // Find sees only active objects, so this works only while the options canvas
                    // is shown; otherwise the null reference is reported below. The LevelManager
                    // handler is then called as the slider's UI event would call it.
                    Slider slider = GameObject.Find("trafficSlider").GetComponent<Slider>();
                    slider.value = Number(arg);
                    LevelManager.Instance.TrafficCarsAmout(slider);
                    break;
                case "drive":
                    // This needs a registered player vehicle; the speed is in km/h.
                    RCC_SceneManager.Instance.activePlayerVehicle.inputSpeed = Number(arg);
                    break;
                case "hit":
                    // A missing speed throws on hit[1], and the error is reported below.
                    string[] hit = arg.Split(' ');
                    Hit(hit[0], Number(hit[1]));
                    break;
                default:
                    Press(words[0], arg);
                    break;
            }
        }
        catch (Exception e)
        {
            // Handlers called by reflection throw TargetInvocationException, whose inner exception
            // holds the real message. The frames still run after a failure.
            Console.WriteLine("Can't do \"" + line + "\": " + (e.InnerException ?? e).Message);
        }
        Run(frames);
    }

    /// <summary>
    /// Invariant culture makes "2.5" parse the same in every locale. Null or malformed text throws,
    /// and Command reports the error.
    /// </summary>
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// A trigger object, such as a cone, is entered with the player car's collider. Anything else
    /// exchanges one collision whose relative velocity has the speed as its magnitude, so "hit
    /// Rival 30" adds 30 damage to both the player and the rival.
    /// </summary>
    static void Hit(string name, float speed)
    {
        GameObject car = RCC_SceneManager.Instance.activePlayerVehicle.gameObject;
        GameObject other = GameObject.Find(name) ?? throw new Exception("no object " + name);

        // An object without a Collider counts as solid.
        if (other.GetComponent<Collider>()?.isTrigger == true)
            other.SendMessage("OnTriggerEnter", car.GetComponent<Collider>());
        else
        {
            Collision collision = new Collision { relativeVelocity = new Vector3(0f, 0f, speed) };
            car.SendMessage("OnCollisionEnter", collision);
            other.SendMessage("OnCollisionEnter", collision);
        }
    }

    // "Handler arg", or "Component.Handler arg" where two components have that handler.
    static void Press(string handler, string arg)
    {
        string[] names = handler.Split('.');
        // A plain name tries every active behaviour, and the first with a fitting public method
        // wins. A dotted name keeps only behaviours of that type name. DeclaredOnly leaves out
        // inherited methods such as StartCoroutine.
        foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>().Where(b => names.Length == 1 || b.GetType().Name == names[0]))
        {
            MethodInfo method = behaviour.GetType().GetMethod(names.Last(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            // A handler with two or more parameters can't take the single typed argument, so it is
            // skipped.
            if (method == null || method.GetParameters().Length > 1)
                continue;

            Type type = method.GetParameters().FirstOrDefault()?.ParameterType;
            // With no parameter, arg is ignored. A GameObject parameter takes a built object by
            // name, inactive ones included, unlike Find. Any other type goes through
            // Convert.ChangeType, so "3" becomes an int.
            object value = type == null ? null : type == typeof(GameObject)
                ? built.FirstOrDefault(g => g.name == arg) ?? throw new Exception("no object " + arg)
                : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
            method.Invoke(behaviour, type == null ? null : new[] { value });
            return;
        }
        // This is also reached when the named component lacks that handler or sits on an inactive
        // object.
        throw new Exception("no handler " + handler);
    }
}

public static class Program
{
    public static void Main()
    {
        // Application.quitting sets this, so a handler that quits ends the loop once its frames
        // and screen have run.
        bool quit = false;
        Application.quitting += () => quit = true;
        Game.Open();
        // This is the frame in which the new scene's objects get Awake and Start, so the first
        // screen shows their started state.
        Game.Run(1);
        Console.WriteLine(Game.Screen());

        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            Game.Command(line);
            Console.WriteLine(Game.Screen());
        }
    }
}
