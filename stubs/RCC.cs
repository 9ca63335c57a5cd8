// Stand-in for the car-physics asset (RCC_*): spawning and registering a car, giving it control, and a
// car that drives straight on at the speed its input asks for while it has control. No physics.
using UnityEngine;

public class RCC
{
    /// <summary>
    /// The three flags are ignored here, so the copy is neither registered nor given control. The
    /// asset's SpawnRCC registers the car and sets its control and engine as asked.
    /// </summary>
    public static RCC_CarControllerV3 SpawnRCC(RCC_CarControllerV3 vehiclePrefab, Vector3 position, Quaternion rotation, bool registerAsPlayerVehicle, bool isControllable, bool isEngineRunning)
    {
        return Object.Instantiate(vehiclePrefab, position, rotation);
    }

    public static void RegisterPlayerVehicle(RCC_CarControllerV3 vehicle, bool isControllable, bool engineState)
    {
        RCC_SceneManager.Instance.activePlayerVehicle = vehicle;
        vehicle.canControl = isControllable;
    }

    public static void SetControl(RCC_CarControllerV3 vehicle, bool isControllable)
    {
        vehicle.canControl = isControllable;
    }

    public static void DeRegisterPlayerVehicle()
    {
        if (RCC_SceneManager.Instance.activePlayerVehicle)
            RCC_SceneManager.Instance.activePlayerVehicle.canControl = false;

        RCC_SceneManager.Instance.activePlayerVehicle = null;
    }
}

public class RCC_SceneManager
{
    public static readonly RCC_SceneManager Instance = new RCC_SceneManager();
    public RCC_CarControllerV3 activePlayerVehicle;
}

public class RCC_CarControllerV3 : MonoBehaviour
{
    public bool AIController;
    public bool canControl;
    public float inputSpeed;

    // km/h
    public float speed => canControl ? inputSpeed : 0f;

    void Update()
    {
        transform.position += Vector3.forward * (speed / 3.6f * Time.deltaTime);
    }
}

public class RCC_Camera : MonoBehaviour
{
    public GameObject pivot;
}

public class RCC_CreateAudioSource
{
    public static AudioSource NewAudioSource(GameObject go, string audioName, float minDistance, float maxDistance, float volume, AudioClip audioClip, bool loop, bool playNow, bool destroyAfterFinished)
    {
        GameObject child = new GameObject(audioName);
        child.transform.parent = go.transform;

        AudioSource source = child.AddComponent<AudioSource>();
        source.volume = volume;
        source.clip = audioClip;
        source.loop = loop;

        if (playNow)
            source.Play();

        return source;
    }
}
