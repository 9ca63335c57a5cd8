/*
 * Holds each car's controller, price, km to unlock and unlocked flag. Awake sets unlocked for any
 * car whose "Owned <name>" pref is 1 and never clears the flag. Instance finds the data on first
 * use.
 */
using UnityEngine;

public class VehicleData : MonoBehaviour
{
    public static VehicleData instance;

    [System.Serializable]
    public class Vehicle
    {
        public RCC_CarControllerV3 vehicle;
        public int price;
        public float KMToUnlock;
        public bool unlocked;
    }

    public Vehicle[] vehicles;

    public static VehicleData Instance
    {
        get
        {
            if (instance == null)
                instance = FindObjectOfType<VehicleData>();

            return instance;
        }
    }

    //A vehicle bought in an earlier game stays unlocked
    void Awake()
    {
        foreach (Vehicle veh in vehicles)
        {
            if (PlayerPrefs.GetInt("Owned " + veh.vehicle.name) == 1)
                veh.unlocked = true;
        }
    }
}
