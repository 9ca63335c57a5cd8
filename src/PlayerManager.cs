/*
 * Tracks the player car. Each frame adds the km driven at the car's km/h speed, so 90 km/h for 0.1
 * s adds 0.0025 km, and each collision adds its relative speed to damage.
 */
using UnityEngine;

public class PlayerManager : MonoBehaviour
{
    public float currentKM;
    public float damage;
    public float felony;

    RCC_CarControllerV3 car;

    void Start()
    {
        car = GetComponent<RCC_CarControllerV3>();
    }

    void Update()
    {
        currentKM += car.speed * Time.deltaTime / 3600f;
    }

    void OnCollisionEnter(Collision collision)
    {
        damage += collision.relativeVelocity.magnitude;

        //A wrecked car ends the survival
        if (damage >= 100f && LevelManager.Instance.gameStarted && LevelManager.Instance.gameMode == LevelManager.GameMode.Survival)
        {
            LevelManager.Instance.GameOver(true);
        }
    }
}
