// Stand-in for the traffic asset (TS*): a spawner that keeps `amount` traffic cars, each with a player
// sensor, spawned and active. The cars stand still: no traffic AI.
using System.Collections.Generic;
using UnityEngine;

public class TSTrafficSpawner : MonoBehaviour
{
    public int amount = 5;
    List<TSTrafficAI> spawned = new List<TSTrafficAI>();

    public TSTrafficAI[] TrafficCars => spawned.ToArray();

    void Update()
    {
        while (spawned.Count < amount)
        {
            TSTrafficAI car = new GameObject("TrafficCar" + (spawned.Count + 1)).AddComponent<TSTrafficAI>();
            car.playerSensor = new GameObject("PlayerSensor").AddComponent<Collider>();
            car.playerSensor.transform.parent = car.transform;
            spawned.Add(car);
        }

        for (int i = 0; i < spawned.Count; i++)
            spawned[i].gameObject.SetActive(i < amount);
    }
}

public class TSTrafficAI : MonoBehaviour
{
    public Collider playerSensor;
}
